/*
 * Lets a user pick, drag and delete single points of a plotted line on a UI grid, and select or
 * delete a whole line by double-clicking one of its points. Pointer handlers (Hover, Selected,
 * Drag, Drop, HoverExit) set flags and claim or release the shared PanScript.InteractingObj.
 * Update does the per-frame work: it follows the grid cursor while dragging, rebuilds the parent
 * LineGenerator mesh when the point moves, and reacts to the Delete key. A left click on the pen
 * canvas clears a whole-line selection through an event subscription made in Awake and removed on
 * delete or destroy. A point's look comes from its Button's ColorBlock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoveWithGridScript : MonoBehaviour
{
    private GridManager grid;
    private CursorManager cursorManager;
    private DimensionTool dimensiontool;
    private PlotTool plottool;
    private PanScript panScript;
    public bool isDragging = false;
    private Vector3 DragPoint;
    private RectTransform recttransform;
    private Vector2 OriginalPivot;
    private Vector3 previousPosition;
    public bool isSelected = false;
    /// <summary>
    /// Set only on the point that was double-clicked, so only that point's Update treats Delete as
    /// deleting the whole line.
    /// </summary>
    public bool allselected = false;
    /// <summary>
    /// Normal colour given to every point of a line when the whole line is selected.
    /// </summary>
    public Color selected = new Color();
    private PenCanvas pencanvas;
    private MeshClickHandler meshhandler;
    private Toolbar tb;
    private HelperTextScript HelperText;
    private bool isClicking = false;
    private Vector3 initialLocalPosition;
    /// <summary>
    /// Grab spot in this object's local space, re-derived each frame in Update so the grabbed spot
    /// stays under the cursor.
    /// </summary>
    private Vector3 initialDragPoint;
    /// <summary>
    /// Seconds after a first click during which a second Selected call counts as a double click.
    /// </summary>
    private float doubleClickTimeThreshold = 0.5f;

    void Awake()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        grid = FindFirstObjectByType<GridManager>();
        dimensiontool = FindFirstObjectByType<DimensionTool>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        plottool = FindFirstObjectByType<PlotTool>();
        HelperText = FindAnyObjectByType<HelperTextScript>();
        panScript = FindFirstObjectByType<PanScript>();
        // Undone in DeletePoint and UnsubscribeFromPenCanvasEvent, so removed points stop getting
        // canvas clicks.
        if (gameObject !=null)
            pencanvas.OnPenCanvasLeftClickEvent += DeselectAll;


        recttransform = gameObject.GetComponent<RectTransform>();
        // Saved so Drop can put the pivot back after a drag.
        OriginalPivot = recttransform.pivot;
        // Assumes a parent exists; the MeshClickHandler on it may be absent and is null-checked
        // before use.
        meshhandler = transform.parent.gameObject.GetComponent<MeshClickHandler>();
        tb = FindFirstObjectByType<Toolbar>();
    }
    public void Drag()
    {
        if (panScript != null)
        {
            panScript.InteractingObj = gameObject;
        }
        isDragging = true;
        cursorManager.Move();
        initialLocalPosition = transform.localPosition;
        // Storing the grab spot rather than the origin lets the object move by cursor motion
        // instead of snapping its origin to the cursor.
        initialDragPoint = transform.InverseTransformPoint(grid.cursor.transform.position);
        previousPosition = transform.localPosition;
        // Clears the parent mesh's own selection and drag state, so dragging one point does not
        // also move the whole shape.
        if (meshhandler != null)
        {
            meshhandler.Deselect();
            meshhandler.isDragging = false;
        }
        // Raised for the length of the drag and lowered again in Drop.
        plottool.isPlotInteract = true;
        HelperText.ClearHelpTexts();
    }

    public void Drop()
    {
        isDragging = false;
        if (panScript != null)
        {
            if (panScript.InteractingObj == gameObject)
            {
                panScript.InteractingObj = null;
            }
        }
        recttransform.pivot = OriginalPivot;
        cursorManager.Default();
        if (meshhandler != null)
        {
            meshhandler.Deselect();
            meshhandler.isDragging = false;
        }
        plottool.isPlotInteract = false;
    }


    public void Selected()
    {
        if (panScript != null)
        {
            panScript.InteractingObj = gameObject;
        }
        isSelected = true;
        if (!plottool.isPlotToolActive)
        {
            HelperText.AddHelpText(
                new KeyValuePair<Sprite, string>(HelperText.DeleteKey, "[Delete]")
            );
        }
        // Clears the line-level selection so that picking one point does not leave the whole line
        // marked as selected.
        MeshClickHandler meshClickHandler = gameObject.GetComponentInParent<MeshClickHandler>();
        if (meshClickHandler != null)
        {
            meshClickHandler.IsSelected = false;
        }
        // The first call arms isClicking and starts ResetClickState. A second call within 0.5 s
        // still finds it true and runs DoubleClickAction. For example, clicks at 0.0 s and 0.3 s
        // select the whole line, while clicks at 0.0 s and 0.6 s are two single clicks.
        if (isClicking)
        {
            DoubleClickAction();
            isClicking = false;
        }
        else
        {
            isClicking = true;
            StartCoroutine(ResetClickState());
        }
        
        // With the dimension tool on, every Button state is set to opaque red so the point stays
        // red whether it is hovered or pressed, and the point is then handed to the dimension
        // tool.
        if (dimensiontool.isDimensionTool){
            Color newcolor= Color.red;
            newcolor.a = 1f;
            ColorBlock colors =gameObject.GetComponent<Button>().colors;
            colors.normalColor = newcolor;
            colors.selectedColor = newcolor;
            colors.pressedColor = newcolor;
            colors.highlightedColor = newcolor;
            colors.disabledColor = newcolor;
            gameObject.GetComponent<Button>().colors = colors;
            dimensiontool.AddDimension(gameObject);
        }
        
    }

    IEnumerator ResetClickState()
    {
        yield return new WaitForSeconds(doubleClickTimeThreshold);
        isClicking = false;
    }

    private void DoubleClickAction()
    {
        Debug.Log("DoubleClick");
        HelperText.AddHelpText(
        new KeyValuePair<Sprite, string>(HelperText.DeleteKey, "[Delete Plot]")
        );
        LineGenerator lineGenerator = gameObject.GetComponentInParent<LineGenerator>();
        MeshClickHandler meshClickHandler = gameObject.GetComponentInParent<MeshClickHandler>();
        // Marks every point of the parent line selected and tints it with the selected colour.
        // Nothing happens unless both a LineGenerator and a MeshClickHandler are found above this
        // point.
        if (lineGenerator != null && meshClickHandler != null)
        {
            foreach (GameObject point in lineGenerator.Points)
            {
                ColorBlock colors = point.GetComponent<Button>().colors;

                colors.normalColor = selected;

                point.GetComponent<Button>().colors = colors;
                point.GetComponent<MoveWithGridScript>().isSelected = true;
            }
            allselected = true;
            meshClickHandler.IsSelected = true;
        }
    }

    /// <summary>
    /// Handler for pen-canvas left clicks. It acts only when this point holds a whole-line
    /// selection; it then sets all points to a transparent normal colour and clears the line's
    /// selected state.
    /// </summary>
    public void DeselectAll()
    {
        if (gameObject != null)
        {
            if (allselected)
            {
                if (panScript != null)
                {
                    if (panScript.InteractingObj == gameObject)
                    {
                        panScript.InteractingObj = null;
                    }
                }
                MeshClickHandler meshClickHandler = gameObject.GetComponentInParent<MeshClickHandler>();
                foreach (GameObject point in gameObject.GetComponentInParent<LineGenerator>().Points)
                {

                    ColorBlock colors = point.GetComponent<Button>().colors;
                    Color colour = Color.black;
                    colour.a = 0f;
                    colors.normalColor = colour;

                    point.GetComponent<Button>().colors = colors;
                    point.GetComponent<MoveWithGridScript>().isSelected = false;
                }
                allselected = false;
                meshClickHandler.IsSelected = false;
            }
        }
    }

    /// <summary>
    /// Clears this point's selection and resets every sibling point to a transparent normal colour,
    /// hiding the line's rotation button, the toolbar lock option and all help texts.
    /// </summary>
    public void Deselect()
    {
        if (panScript!=null){
            if (panScript.InteractingObj == gameObject){
                panScript.InteractingObj = null;
            }
        }
        isSelected = false;
        LineGenerator lineGenerator = gameObject.transform.parent.gameObject.GetComponent<LineGenerator>();
        if (lineGenerator != null)
        {
            foreach (GameObject point in lineGenerator.Points)
            {
                Button pointButton = point.gameObject.GetComponent<Button>();
                Color colour = Color.black;
                colour.a = 0f;
                ColorBlock colors = pointButton.colors;
                colors.normalColor = colour;
                pointButton.colors = colors;
            }
            lineGenerator.RotationButton.SetActive(false);
        }
        tb.LockPlotOption.SetActive(false);
        HelperText.ClearHelpTexts();
        
    }



    public void Hover()
    {
        if (panScript != null)
        { 
            panScript.InteractingObj = gameObject; 
        }
        if (plottool != null)
        {
            plottool.isPlotInteract = true;
        }
        if (!isDragging)
        {
            if (!plottool.isPlotToolActive)
            {
                HelperText.AddHelpText(
                    new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Select / Move]")
                );
            }

        }


        
    }

    public void HoverExit()
    {
        // Skipped during a drag, so the cursor leaving the point mid-drag does not drop the pan
        // claim or the plot-interaction flag.
        if (!isDragging)
        {
            if (plottool != null)
            {
                plottool.isPlotInteract = false;
            }
            if (panScript != null)
            {
                if (panScript.InteractingObj == gameObject)
                {
                    panScript.InteractingObj = null;
                }
            }
        }
        // A selected point keeps its help text after the cursor leaves it.
        if (!isSelected)
        {
            if (!plottool.isPlotToolActive)
            {
                HelperText.ClearHelpTexts();
            }
        }
        
    }
    public void Update()
        {
            if (isDragging)
            {
                // If the cursor is at (10,0,0) and the grabbed spot is now at (8,0,0) in world
                // space, delta is (2,0,0) and the object shifts by that; then the grab spot is
                // re-sampled at the cursor.
                Vector3 currentCursorPosition = grid.cursor.transform.position;
                Vector3 currentDragPointWorldPosition = transform.TransformPoint(initialDragPoint);
                Vector3 delta = currentCursorPosition - currentDragPointWorldPosition;
                transform.position += delta;
                initialDragPoint = transform.InverseTransformPoint(currentCursorPosition);
                // The mesh is rebuilt only when the local position actually changed, not on every
                // frame the drag is held.
                if (transform.parent.gameObject.GetComponent<LineGenerator>() != null)
                {
                    if (transform.localPosition != previousPosition)
                    {
                        transform.parent.gameObject.GetComponent<LineGenerator>().GenerateMesh();
                        previousPosition = transform.localPosition;
                    }
                }
            }
            if (isSelected)
            {
                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    // Single-point delete applies only when this point is not the holder of a
                    // whole-line selection.
                    if (!allselected)
                    {
                        DeletePoint();
                    }
                }
            }
            if (allselected)
            {
                if (Input.GetKeyDown(KeyCode.Delete))
                {
                    // Each point unsubscribes before the parent line and all its points are
                    // destroyed.
                    foreach (GameObject point in transform.parent.gameObject.GetComponent<LineGenerator>().Points)
                    {
                        point.GetComponent<MoveWithGridScript>().UnsubscribeFromPenCanvasEvent();
                    }
                    Destroy(transform.parent.gameObject);
                } 
            }
        }



    private void DeletePoint()
    {
        if (panScript != null)
        {
            if (panScript.InteractingObj == gameObject)
            {
                panScript.InteractingObj = null;
            }
        }
        if (transform.parent.gameObject.GetComponent<LineGenerator>() != null)
        {
            LineGenerator line = transform.parent.gameObject.GetComponent<LineGenerator>();
            // When four points exist before removal, the old mesh object is destroyed before
            // GenerateMesh runs on the remaining three.
            if (line.Points.Count == 4)
            {
                Destroy(line.mesh);
            }
            line.Points.Remove(gameObject);
            // Keeps the line renderer's vertex count equal to the point list after the removal.
            line.LR.positionCount--;
            line.GenerateMesh();
            // A line left with fewer than two points is removed entirely.
            if (line.Points.Count < 2)
            {
                Destroy(line.gameObject);
            }
            pencanvas.OnPenCanvasLeftClickEvent -= DeselectAll;
            isSelected = false;
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        UnsubscribeFromPenCanvasEvent();
    }

    private void UnsubscribeFromPenCanvasEvent()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= DeselectAll;
        }
    }
}
