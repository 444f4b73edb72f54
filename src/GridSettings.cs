/*
 * Drives the grid options panel. It keeps its own on/off flags for grid, snap and guide, pushes
 * each change into the scene's GridManager, and relabels and recolours the matching toggle button.
 * It also switches the grid between fine (200) and normal (100) size, updating the ShapeTool
 * anchor distance to match. It switches between square and dot styles too, which also sets the
 * overlay's grid opacity slider. Start runs SetFineGrid, which looks up the GridManager that the
 * three toggle methods then use through the grid field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GridSettings : MonoBehaviour
{
    public GridManager grid;
    [Header("Status")]
    public bool GridStatus;
    public bool GridSnap;
    public bool GridGuide;
    [Header("Toggles")]
    public GameObject GridsnapToggle;
    public GameObject GridShowToggle;
    public GameObject GridGuideToggle;

    [Header("Buttons")]
    public GameObject Normalsize;
    public GameObject FineSize;
    public GameObject SquareType;
    public GameObject DotType;

    [Header("Colors")]
    public Color Selected;
    public Color Disabled;

    private ShapeTool shapeTool;

    /// <summary>
    /// Value written to GridManager.SquaresY: 200 is the fine setting and 100 the normal one.
    /// </summary>
    private float size = 200;
    
    [Header("")]


    public TMP_InputField Height;
    public TMP_InputField Width;

    [Header("Materials")]
    public Material SquareGridMat;
    public Material DotGridMat;

    [Header("")]
    public Color Toggleselected;
    public Color ToggleDeselected;

    [Header("")]
    public Button NormalButton;
    public Button FineButton;

    public Button SquareGridButton;
    public Button DotGridButton;

    void Start()
    {
        SetFineGrid();
        
        // These flags are set without calling the grid, so they match it only if the grid starts
        // shown, with snap and guide on.
        GridStatus = true;//always on at first
        GridSnap = true;
        GridGuide = true;
    }

    /// <summary>
    /// Each toggle flips its flag, updates the grid, and writes the new state into the label. It
    /// sets both the normal and the selected button colours, so the button keeps its colour while
    /// it stays selected after a click.
    /// </summary>
    public void SnapToggle()
    {
        if(GridSnap)
        {
            grid.SnapOFF();
            GridSnap = false;
            GridsnapToggle.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = "Snap Off";

            Button Toggle = GridsnapToggle.gameObject.GetComponent<Button>();
            var colors = Toggle.colors;
            colors.normalColor = ToggleDeselected;
            colors.selectedColor = ToggleDeselected;
            Toggle.colors = colors;
        }
        else
        {
            grid.SnapOn();
            GridSnap = true;
            GridsnapToggle.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = "Snap On";

            Button Toggle = GridsnapToggle.gameObject.GetComponent<Button>();
            var colors = Toggle.colors;
            colors.normalColor = Toggleselected;
            colors.selectedColor = Toggleselected;
            Toggle.colors = colors;
        }
    }

    public void ToggleGrid()
    {
        if(GridStatus)
        {
            grid.GridState = false;
            GridStatus = false;
            grid.ToggleGrid();
            GridShowToggle.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = "Grid Off";

            Button Toggle = GridShowToggle.gameObject.GetComponent<Button>();
            var colors = Toggle.colors;
            colors.normalColor = ToggleDeselected;
            colors.selectedColor = ToggleDeselected;
            Toggle.colors = colors;
        }
        else
        {
            grid.GridState = true;
            GridStatus = true;
            grid.ToggleGrid();
            GridShowToggle.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = "Grid On";

            Button Toggle = GridShowToggle.gameObject.GetComponent<Button>();
            var colors = Toggle.colors;
            colors.normalColor = Toggleselected;
            colors.selectedColor = Toggleselected;
            Toggle.colors = colors;
        }
    }

    public void ToggleGuide()
    {
        if(GridGuide)
        {
            grid.GridGuide = false;
            GridGuide = false;
            grid.ToggleGuide();
            GridGuideToggle.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = "Guide Off";

            Button Toggle = GridGuideToggle.gameObject.GetComponent<Button>();
            var colors = Toggle.colors;
            colors.normalColor = ToggleDeselected;
            colors.selectedColor = ToggleDeselected;
            Toggle.colors = colors;
        }
        else
        {
            grid.GridGuide = true;
            GridGuide = true;
            grid.ToggleGuide();
            GridGuideToggle.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = "Guide On";

            Button Toggle = GridGuideToggle.gameObject.GetComponent<Button>();
            var colors = Toggle.colors;
            colors.normalColor = Toggleselected;
            colors.selectedColor = Toggleselected;
            Toggle.colors = colors;
        }
    }

    public void SetNormalGrid()
    {
        size = 100f;
        ChangeGridsize();

        // The button for the size now in use is disabled, so only the other size can be picked.
        NormalButton.interactable = false;
        FineButton.interactable = true;
    }

    public void SetFineGrid()
    {
        size = 200f;
        ChangeGridsize();

        NormalButton.interactable = true;
        FineButton.interactable = false;
    }

    public void ChangeGridsize()
    {
        
        // The grid is looked up again on every call. When the scene has no GridManager, grid
        // becomes null and the size change is skipped.
        grid = FindFirstObjectByType<GridManager>();

        if (grid != null)
        {
            grid.SquaresY = size;
            grid.SetGridSquares();
            grid.UpdateGrid();
            grid.AddGridPoints();
            
            shapeTool = FindFirstObjectByType<ShapeTool>();
            // The anchor distance scales with the grid size: 0.04 × 200 gives 8 for the fine grid,
            // and 0.04 × 100 gives 4 for the normal one.
            shapeTool.AnchorFloat = 0.04f * size;
        }
    }

    public void SetSquareGrid()
    {
        SquareGridButton.interactable = false;
        DotGridButton.interactable = true;

        grid = FindFirstObjectByType<GridManager>();
        // Dot style hides this line object and square style shows it again, so switching back to
        // square restores the lines.
        grid.GridLines.gameObject.SetActive(true);
        grid.mshrenderer.material = SquareGridMat;

        OverlayManager overlaymngr = FindFirstObjectByType<OverlayManager>();

        if(overlaymngr != null)
        {
            // Dot style zeroes this slider, while square style sets it to 0.92. If there is no
            // OverlayManager, only the grid itself changes.
            overlaymngr.GridSlider.value = 0.92f;
            overlaymngr.UpdateGridOpacity();

            overlaymngr.gridType = "Square";
        }
        
        
        grid.UpdateGrid();
        grid.isSqaure = true;
        grid.isDot = false;
        
    }

    public void SetDotGrid()
    {
        SquareGridButton.interactable = true;
        DotGridButton.interactable = false;

        grid = FindFirstObjectByType<GridManager>();
        grid.GridLines.gameObject.SetActive(false);
        grid.mshrenderer.material = DotGridMat;

        OverlayManager overlaymngr = FindFirstObjectByType<OverlayManager>();

        if(overlaymngr != null)
        {
            overlaymngr.GridSlider.value = 0;
            overlaymngr.UpdateGridOpacity();

            overlaymngr.gridType = "Dot";
        }
        
        grid.UpdateGrid();
        grid.isSqaure = false;
        grid.isDot = true;
    }

    /// <summary>
    /// Re-applies the style stored on the grid. isSqaure true gives square; anything else,
    /// including both flags false, gives dot. Nothing happens without a GridManager.
    /// </summary>
    public void RetreiveGridData()
    {
        grid = FindFirstObjectByType<GridManager>();

        if(grid != null)
        {
            if (grid.isSqaure) SetSquareGrid();
            else SetDotGrid();
        }
    }

}
