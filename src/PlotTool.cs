using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The plot tool. PlotCreate is on while the tool is in use (Toolbar.Plottool): each left click on
/// the canvas puts a point at the snapped cursor, a right click takes the last point away, and
/// Enter finishes the plot and leaves the tool. isPlotInteract is set while a plot or one of its
/// points is hovered or dragged, so that click is not taken as a new point; PlotInteractOverride
/// is set while a label or dimension is being edited, so plots ignore clicks.
/// Plots are made under ParentPlots from the same prefabs that SaveManager loads them with.
/// </summary>
public class PlotTool : MonoBehaviour
{
    [Header("Plots")]
    public Transform ParentPlots;
    public GameObject plotBasePrefab;
    public GameObject pointPrefab;

    [Header("State")]
    public bool PlotCreate;
    public bool PlotInteractOverride;
    public bool isPlotInteract;

    private LineGenerator currentPlot;
    private GridManager grid;
    private PenCanvas pencanvas;
    private Toolbar toolbar;
    private HelperTextScript helperText;

    public bool isPlotToolActive => PlotCreate;

    void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        toolbar = FindFirstObjectByType<Toolbar>();
        helperText = FindFirstObjectByType<HelperTextScript>();
    }

    void Update()
    {
        if (PlotCreate && pencanvas.ishovering && !isPlotInteract)
        {
            if (Input.GetMouseButtonDown(0))
            {
                helperText.HighlightPrompt(helperText.LeftMouseButton, true);
                AddPoint();
            }
            if (Input.GetMouseButtonDown(1) && currentPlot != null)
            {
                helperText.HighlightPrompt(helperText.RightMouseButton, true);
                RemoveLastPoint();
            }
        }

        if (PlotCreate && Input.GetKeyDown(KeyCode.Return))
        {
            PlotCreate = false;
            helperText.ClearHelpTexts();
            toolbar.EditFocusExit();
        }

        // Enter, or the toolbar button turning the tool off, ends the plot being drawn.
        if (!PlotCreate && currentPlot != null)
        {
            EndPlot();
        }
    }

    /// <summary>
    /// The first point of a plot makes the plot. Points are set up as SaveManager sets up loaded
    /// ones: one outline position each, 1.5 times the prefab size, a clear resting colour.
    /// </summary>
    private void AddPoint()
    {
        if (currentPlot == null)
        {
            GameObject plot = Instantiate(plotBasePrefab, new Vector3(0, 0, 0), Quaternion.identity, ParentPlots.transform);
            plot.name = "Plot";
            currentPlot = plot.GetComponent<LineGenerator>();
        }

        GameObject point = Instantiate(pointPrefab, grid.cursor.transform.position, Quaternion.identity, currentPlot.transform);
        point.name = "Point";
        // The cursor lies in the drawing's depth; the point keeps to the plot's plane.
        Vector3 position = point.transform.localPosition;
        position.z = 0;
        point.transform.localPosition = position;

        currentPlot.Points.Add(point);
        point.GetComponent<RectTransform>().sizeDelta = point.GetComponent<RectTransform>().sizeDelta * 1.5f;

        ColorBlock colours = point.GetComponent<Button>().colors;
        colours.normalColor = Color.clear;
        point.GetComponent<Button>().colors = colours;

        currentPlot.GenerateMesh();
    }

    private void RemoveLastPoint()
    {
        List<GameObject> points = currentPlot.Points;
        if (points.Count > 0)
        {
            GameObject last = points[points.Count - 1];
            points.Remove(last);
            Destroy(last);
            currentPlot.GenerateMesh();
        }
    }

    /// <summary>
    /// As when points are deleted (MoveWithGridScript), a plot needs two points to remain: with
    /// fewer it is removed. Two points stay as an outline without fill.
    /// </summary>
    private void EndPlot()
    {
        if (currentPlot.Points.Count < 2)
        {
            Destroy(currentPlot.gameObject);
        }
        else
        {
            currentPlot.GenerateMesh();
        }
        currentPlot = null;
    }
}
