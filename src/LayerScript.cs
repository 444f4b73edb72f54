using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The layer toggles: each shows or hides one layer of the drawing, the parent objects that the
/// tools put their objects under. The parents are looked up from the tools each time, as
/// PanScript.FocusDrawing does. The drainage layer is the chambers with their lines and defects.
/// A switched toggle is applied on the next frame; ToggleLines applies the drainage toggle to the
/// lines at once.
/// </summary>
public class LayerScript : MonoBehaviour
{
    [Header("Layer Toggles")]
    public Toggle drainageToggle;
    public Toggle shapesToggle;
    public Toggle textToggle;
    public Toggle plotsToggle;
    public Toggle dimensionsToggle;
    public Toggle environmentToggle;

    /// <summary>
    /// The toggle states last applied, in the order of Toggles(); null until the first apply.
    /// </summary>
    private bool[] applied;

    void Update()
    {
        Toggle[] toggles = Toggles();
        for (int i = 0; i < toggles.Length; i++)
        {
            if (applied == null || toggles[i].isOn != applied[i])
            {
                ApplyAll();
                return;
            }
        }
    }

    /// <summary>
    /// Turns every toggle on and shows every layer.
    /// </summary>
    public void ResetLayerToggles()
    {
        foreach (Toggle toggle in Toggles())
        {
            toggle.isOn = true;
        }
        ApplyAll();
    }

    /// <summary>
    /// Shows the drainage layer again, for a drainage tool.
    /// </summary>
    public void ResetDrainageToggle()
    {
        drainageToggle.isOn = true;
        ApplyAll();
    }

    public void ToggleLines()
    {
        DrainageTool drainageTool = FindFirstObjectByType<DrainageTool>();
        Show(drainageToggle, drainageTool.lineparent, drainageTool.DefectParent);
    }

    private Toggle[] Toggles()
    {
        return new Toggle[]
        {
            drainageToggle, shapesToggle, textToggle, plotsToggle, dimensionsToggle, environmentToggle
        };
    }

    private void ApplyAll()
    {
        DrainageTool drainageTool = FindFirstObjectByType<DrainageTool>();
        ShapeTool shapeTool = FindFirstObjectByType<ShapeTool>();
        Show(drainageToggle, drainageTool.dotparent, drainageTool.lineparent, drainageTool.DefectParent);
        Show(shapesToggle, shapeTool.SquareParent, shapeTool.CircleParent, shapeTool.LineParent);
        Show(textToggle, shapeTool.TextParent);
        Show(plotsToggle, FindFirstObjectByType<PlotTool>().ParentPlots);
        Show(dimensionsToggle, FindFirstObjectByType<DimensionTool>().DimensionParent);
        Show(environmentToggle, FindFirstObjectByType<AssetTool>().BushParent, FindFirstObjectByType<RoadTool>().RoadParent);

        Toggle[] toggles = Toggles();
        applied = new bool[toggles.Length];
        for (int i = 0; i < toggles.Length; i++)
        {
            applied[i] = toggles[i].isOn;
        }
    }

    private void Show(Toggle toggle, params Transform[] layers)
    {
        foreach (Transform layer in layers)
        {
            layer.gameObject.SetActive(toggle.isOn);
        }
    }
}
