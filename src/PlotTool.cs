using UnityEngine;

/// <summary>
/// The plot tool's state. PlotCreate is on while the tool is in use (Toolbar.Plottool);
/// isPlotInteract is set while a plot or one of its points is being dragged, and
/// PlotInteractOverride while a label or dimension is being edited, so plots ignore clicks.
/// Plots are made under ParentPlots.
/// </summary>
public class PlotTool : MonoBehaviour
{
    [Header("Plots")]
    [SerializeField] private Transform parentPlots;

    [Header("State")]
    public bool PlotCreate;
    public bool PlotInteractOverride;
    public bool isPlotInteract;

    public Transform ParentPlots => parentPlots;

    public bool isPlotToolActive => PlotCreate;
}
