/*
 * Acts as one draggable, selectable vertex handle of a line shape whose direct parent carries a
 * LineDrawController. A single click selects the point and sends the parent shape to the shape
 * editor. A second click within 0.6 seconds selects every point of the shape, and the Delete key
 * then removes either this point or the whole shape. Drag and Drop bracket a move in which Update
 * copies the grid cursor position each frame, hiding the line segments until the drop. Hover, drag
 * and delete share panScript.InteractingObj with other components, and Deselect and DeselectAll
 * run on every pen canvas left click until the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LinePointScript : MonoBehaviour
{
    private GridManager grid;
    private PenCanvas penCanvas;
    private DimensionTool dimensiontool;
    private ShapeEditorScript shapeEditor;
    private HelperTextScript helperTextScript;
    private ShapeTool shapetool;
    private LineDrawController linedrawscript;
    private PanScript panScript;

    public bool isSelected = false;
    private bool isdragging = false;

    public Color selected;

    private bool isClicking = false;
    /// <summary>
    /// Seconds a first click stays pending; a second Select inside this window counts as a double
    /// click.
    /// </summary>
    private float doubleClickTimeThreshold = 0.6f;

    /// <summary>
    /// Set only on the point whose double click selected the whole shape, so only that instance
    /// resets colors in DeselectAll and deletes the shape in Update.
    /// </summary>
    private bool allselected = false;

    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        penCanvas = FindFirstObjectByType<PenCanvas>();
        dimensiontool = FindFirstObjectByType<DimensionTool>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        helperTextScript = FindFirstObjectByType<HelperTextScript>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        panScript = FindFirstObjectByType<PanScript>();
        // The controller comes from the direct parent only; later uses check it for null.
        linedrawscript = transform.parent.GetComponent<LineDrawController>();

        if (this.gameObject != null){
            penCanvas.OnPenCanvasLeftClickEvent += Deselect;
            penCanvas.OnPenCanvasLeftClickEvent += DeselectAll;
        }
    }

    public void Select()
    {
        isSelected = true;

        // Hands the whole parent shape to the editor, not this single point.
        shapeEditor.SendShape(gameObject.transform.parent.gameObject);

        // Example: a click at 0 s sets isClicking and starts the reset; a click at 0.4 s finds it
        // true and runs the double click. A click at 0.7 s comes after the reset and counts as a
        // new first click.
        if (isClicking)
        {
            DoubleClickAction();
            isClicking = false;
            // Stops the pending reset, so it cannot clear the flag of the next first click early.
            StopAllCoroutines();
        }
        else
        {
            isClicking = true;
            // Each first click starts its own reset coroutine; a double click stops it.
            StartCoroutine(ResetClickState());
        }

        // In dimension mode the point turns green at 0.8 alpha for both normal and selected states
        // before being passed to the dimension tool.
        if (dimensiontool.isDimensionTool)
        {
            Color dimcolor = Color.green;
            dimcolor.a = 0.8f;

            // ColorBlock is a struct, so it is copied, changed and assigned back; changing the
            // copy alone would not affect the button.
            var colorblock = gameObject.GetComponent<Button>().colors;
            colorblock.normalColor = dimcolor;
            gameObject.GetComponent<Button>().colors = colorblock;

            colorblock = gameObject.GetComponent<Button>().colors;
            colorblock.selectedColor = dimcolor;
            gameObject.GetComponent<Button>().colors = colorblock;

            dimensiontool.AddDimension(gameObject);
        }

        //SHOW HELPER TEXT
        if (helperTextScript != null && isSelected){
            helperTextScript.AddHelpText(
                new KeyValuePair<Sprite, string>(helperTextScript.DeleteKey, "[Delete Point]")
            );
        }
    }

    public void Deselect()
    {
        //HIDE HELPTEXT
        if (helperTextScript != null && isSelected){
            helperTextScript.ClearHelpTexts();
        }

        isSelected = false;
        if (linedrawscript != null)
        {
            linedrawscript.SetAllPoints(false);
        }
    }

    public void DeselectAll()
    {
        // Only the instance that ran the double click clears the group: every point becomes
        // transparent black and unselected.
        if (this.gameObject != null && allselected){
            LineDrawController linedraw_script = this.gameObject.GetComponentInParent<LineDrawController>();
            if (linedraw_script != null){
                foreach (var point in linedraw_script.Points){
                    if (point != null){
                        Color deselectcolor = Color.black;
                        deselectcolor.a = 0f;
                        var colorblock = point.GetComponent<Button>().colors;
                        colorblock.normalColor = deselectcolor;
                        point.GetComponent<Button>().colors = colorblock;
                        point.GetComponent<LinePointScript>().isSelected = false; 
                    }
                }
                allselected = false;
            }
        }
    }

    public void Hover()
    {
        panScript.InteractingObj = this.gameObject;

        //SHOW HELPER TEXT
        if (helperTextScript != null && !isSelected){
            helperTextScript.AddHelpText(
                new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "[Select Point] / [Hold] Move")
            );
        }
    }
    public void Exit()
    {
        // Leaving the handle during a drag keeps the pan claim; Drop releases it instead.
        if (panScript.InteractingObj == this.gameObject && isdragging == false){
            panScript.InteractingObj = null;
        }

        //HIDE HELPER TEXT
        if (helperTextScript != null && !isSelected){
            helperTextScript.ClearHelpTexts();
        }
    }

    public void Drag()
    {
        panScript.InteractingObj = this.gameObject;
        isdragging = true;
        if (linedrawscript != null)
        {
            // Segments stay hidden while the point moves and are rebuilt in Drop.
            linedrawscript.SetLineSegments(false);
            linedrawscript.SetAllPoints(true);
        }
    }

    public void Drop()
    {
        if (panScript.InteractingObj == this.gameObject){
            panScript.InteractingObj = null;
        }
        isdragging = false;
        if (linedrawscript != null)
        {
            linedrawscript.SetLineSegments(true);
            linedrawscript.UpdateLineSegments();
        }
    }

    public void Update()
    {
        //CHANGING POSITION
        if (isdragging)
        {
            // The point takes the grid cursor's position rather than the raw mouse position.
            gameObject.transform.localPosition = grid.cursor.transform.localPosition;
        }

        //DELETE THIS POINT
        if (Input.GetKeyDown(KeyCode.Delete) && isSelected && !allselected)
        {
            DeletePoint();
        }

        //DELETE ENTIRE SHAPE
        if (allselected && Input.GetKeyDown(KeyCode.Delete)){
            //Unsubscribe
            foreach (var linepoint in gameObject.GetComponentInParent<LineDrawController>().Points)
            {
                linepoint.GetComponentInParent<LinePointScript>().UnsubscribeFromPenCanvasEvent();
            }

            if (panScript.InteractingObj == gameObject){
                panScript.InteractingObj = null;
            }
            Destroy(gameObject.transform.parent.gameObject);
        }
    }

    public void DeletePoint()
    {
        if (panScript.InteractingObj == gameObject){
            panScript.InteractingObj = null;
        }

        LineDrawController LDC = gameObject.GetComponentInParent<LineDrawController>();
        Debug.Log("Destoryed Point");

        // Example: with 4 points, this one is removed and the renderer shrinks to 3 positions
        // before the redraw. With 2 points, removing one would leave a single point, so the point
        // and the whole shape are destroyed.
        if (LDC.Points.Count > 2)
        {
            LDC.Points.Remove(gameObject);
            LDC.lr.positionCount = LDC.Points.Count;
            LDC.UpdateLineSegments();
            Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
            Destroy(LDC.gameObject);
        }


    }


    /// <summary>
    /// Clears the pending first click once the double-click window has passed.
    /// </summary>
    private IEnumerator ResetClickState()
    {
        yield return new WaitForSeconds(doubleClickTimeThreshold);
        isClicking = false;
    }

    private void DoubleClickAction()
    {
        Debug.Log("DoubleClick");

        LineDrawController ldc = gameObject.GetComponentInParent<LineDrawController>();
        if (ldc != null)
        {
            // Colors every point with the selected color and marks each one selected.
            foreach (var point in ldc.Points)
            {
                ColorBlock colorblock = point.GetComponent<Button>().colors;
                colorblock.normalColor = selected;
                point.GetComponent<Button>().colors = colorblock;
                point.GetComponent<LinePointScript>().isSelected = true;
            }
            allselected = true;
        }
    }

    private void OnDestroy()
    {
        // Unsubscribe from the event when this object is destroyed to prevent memory leaks
        UnsubscribeFromPenCanvasEvent();
    }

    private void UnsubscribeFromPenCanvasEvent()
    {
        // penCanvas is null if Start never ran. Removing a handler that is not subscribed does
        // nothing, so calling this twice is harmless.
        if (penCanvas != null)
        {
            penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
            penCanvas.OnPenCanvasLeftClickEvent -= DeselectAll;
        }
    }
}
