using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The legend block of the title block. Its entries are the children of entryParent;
/// ConfigureLegend shows them and lists them in LegendList.
/// </summary>
public class LegendScript : MonoBehaviour
{
    [Header("Entries")]
    [SerializeField] private Transform entryParent;

    private readonly List<GameObject> legendList = new List<GameObject>();

    public List<GameObject> LegendList => legendList;

    public void ConfigureLegend()
    {
        legendList.Clear();
        foreach (Transform entry in entryParent)
        {
            entry.gameObject.SetActive(true);
            legendList.Add(entry.gameObject);
        }
    }
}
