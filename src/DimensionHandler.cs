/*
 * Sits on a child of a dimension and forwards select, deselect and hover to the DimensionScript on
 * its parent. Selecting also registers this object as PanScript's interacting object and sets
 * PlotTool's interaction override. Deselect clears the interacting object only if it is still this
 * one, but always clears the override. Start must run first, since it finds all three
 * collaborators.
 */
using UnityEngine;

public class DimensionHandler : MonoBehaviour
{
    DimensionScript dimensionScript;
    PanScript panScript;
    PlotTool plotTool;
    public void Start()
    {
        dimensionScript = transform.parent.GetComponent<DimensionScript>();
        panScript = FindFirstObjectByType<PanScript>();
        plotTool = FindFirstObjectByType<PlotTool>();
    }
    public void Select()
    {
        panScript.InteractingObj = this.gameObject;
        plotTool.PlotInteractOverride = true;
        dimensionScript.Select();
    }
    public void Deselect()
    {
        if (panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }
        plotTool.PlotInteractOverride = false;
        dimensionScript.Deselect();
    }
    public void Hover()
    {
        dimensionScript.Hover();
    }
    public void HoverExit()
    {
        dimensionScript.HoverExit();
    }

}
