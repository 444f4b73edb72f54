/*
 * Sorts the direct children of this object that carry ChamberProperties by their code. FindCopies
 * keeps the first child of each code in ChamberIndex and gathers every later child with the same
 * code as a copy. FindCores then matches each copy to the first-seen child it repeats. FindCores
 * only reads the lists that FindCopies fills, so FindCopies must run first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChambersManager : MonoBehaviour
{
    
    public List<GameObject> ChamberIndex = new List<GameObject>();
    public List<GameObject> SelectedChambers = new List<GameObject>();
    [Header("")]
    public List<GameObject> CopiesData = new List<GameObject>();
    public List<GameObject> CoresData = new List<GameObject>();
    public List<GameObject> Copies = new List<GameObject>();
    public List<GameObject> Cores = new List<GameObject>();
    /// <summary>
    /// Children are scanned in hierarchy order. For codes A, B, A, A the result is ChamberIndex
    /// [A1, B] and copies [A2, A3], and both copies are renamed "Copy A".
    /// </summary>
    public List<GameObject> FindCopies()
    {
        
        ChamberIndex.Clear();
        CopiesData.Clear();

        List<string> seenCodes = new List<string>();
        int childcount = transform.childCount;
        for (int i = 0; i < childcount; i++)
        {
            var child = transform.GetChild(i).gameObject;
            var chamberData = child.GetComponent<ChamberProperties>();

            if (chamberData == null) continue;

            if(seenCodes.Contains(chamberData.code)==true)
            {
                if(CopiesData.Contains(child)==false) CopiesData.Add(child);
                child.name = "Copy " +chamberData.code;
            }
            else
            {
                seenCodes.Add(chamberData.code);
                if(CopiesData.Contains(child) == false) ChamberIndex.Add(child);
                
            }
            
        }
        return CopiesData;


    }

    /// <summary>
    /// ChamberIndex holds one child per code, so each copy matches exactly one core. With the lists
    /// above, CoresData becomes [A1], renamed "Core A", and it is added once even though two copies
    /// point at it.
    /// </summary>
    public List<GameObject> FindCores()
    {
        

        CoresData.Clear();

        foreach (var item in CopiesData)
        {
            var dupChamber = item.GetComponent<ChamberProperties>(); 
            if(dupChamber == null)continue;

            foreach (var otherItem in ChamberIndex)
            {
                if (otherItem == item) continue;

                var originalChamber = otherItem.GetComponent<ChamberProperties>();
                if (originalChamber == null)continue;


                if(originalChamber.code == dupChamber.code)
                {
                    if(CoresData.Contains(otherItem)==false) CoresData.Add(otherItem);
                    otherItem.name = "Core " +originalChamber.code;
                }
                
            }
            
            
        }
    
        return CoresData;

       
        
        
        
    }

    /// <summary>
    /// Calls Deselect on every other chamber in SelectedChambers, leaving the given chamber and any
    /// null entries untouched.
    /// </summary>
    public void RemoveOtherSelected(GameObject chamber)
    {
        foreach (var ch in SelectedChambers)
        {
            if(ch != null && chamber.gameObject != ch ) ch.GetComponent<ChamberProperties>().Deselect();
        }
    }



}
