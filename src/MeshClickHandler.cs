/*
 * Handles selecting and moving a plot whose outline comes from the LineGenerator on the same
 * object, with hit tests done by a PlotManager on a parent. Update polls the left mouse button
 * each frame. A press calls MeshClick, which selects the plot when the click falls inside its mesh
 * and nothing else is selected. Holding the button for 0.2 seconds calls MeshDrag, which starts a
 * move if the press began inside the mesh and the plot is unlocked. While the move lasts, Update
 * offsets the plot by the cursor's travel, and releasing the button ends it. Pen canvas left
 * clicks outside the mesh deselect the plot. This class shares panScript.InteractingObj,
 * objectSelectManager.Selected, toolbar.currentplot and plottool.isPlotInteract with other
 * components.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;

public class MeshClickHandler : MonoBehaviour
{
    //GRID
    public LineGenerator lineGenerator;
    private GridManager grid;

    //CURSOR
    private CursorManager cursorManager;

    //PEN CANVAS
    private PenCanvas penCanvas;

    //TOOLS
    private DrainageTool draintool;
    private ShapeTool shapeTool;

    //TOOLBAR
    private Toolbar toolbar;

    //SHAPE EDITOR
    private ShapeEditorScript shape_editor;

    //SELECTION MANAGER
    private SelectionManager selectionManager;

    //OBJECT SELECT
    private ObjectSelectManager objectSelectManager;

    //PLOT
    private PlotTool plottool;
    private PanScript panScript;

    //SHAPE MOVING
    private Vector3 initialCursorPos;
    private Vector2 initialSizeDelta;
    private Vector2 originalPivot;
    private Vector3 previousPosition; // Store previous position
    public bool isDragging = false;
    /// <summary>
    /// Seconds the button has been held; reset on every mouse release.
    /// </summary>
    private float dragTimer = 0f;

    // Mesh Selecting
    public bool IsSelected = false;
    /// <summary>
    /// When set, a click does not select the plot and MeshDrag does not move it.
    /// </summary>
    public bool islocked;
    /// <summary>
    /// True only between a press inside the mesh and the next release; MeshDrag requires it, so a
    /// drag that starts outside the plot never moves it.
    /// </summary>
    private bool initialClickInsideMesh = false;

    //PLOT MANAGER
    private PlotManager plotmanager;

    //HELPER TEXT
    private HelperTextScript HelperText;

    //OTHER
    private Vector3 closestPointOnLine;

    void Start()
    {
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
        grid = FindFirstObjectByType<GridManager>();   
        cursorManager = FindFirstObjectByType<CursorManager>();
        penCanvas = FindFirstObjectByType<PenCanvas>();
        draintool = FindFirstObjectByType<DrainageTool>(); 
        shapeTool = FindFirstObjectByType<ShapeTool>();
        toolbar = FindFirstObjectByType<Toolbar>();
        shape_editor = FindFirstObjectByType<ShapeEditorScript>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        plottool = FindFirstObjectByType<PlotTool>();
        panScript = FindFirstObjectByType<PanScript>();

        originalPivot = GetComponent<RectTransform>().pivot;

        // Deselect runs on every pen canvas left click and decides for itself whether the click
        // was outside the mesh.
        penCanvas.OnPenCanvasLeftClickEvent += Deselect;

        plotmanager = GetComponentInParent<PlotManager>();

        lineGenerator = GetComponent<LineGenerator>();

        // Helper Text
        HelperText = FindFirstObjectByType<HelperTextScript>();
    }

    void MeshClick()
    {
        //OPEN EDIT PROMPT PROTECT
        if (toolbar.EditPrompt.activeSelf){
            return;
        }

        // Clicks count only while the pen canvas reports the pointer over it.
        if (!penCanvas.ishovering){
            return;
        }

        // Selection requires the select tool, with the plot tool neither active nor overriding.
        if (selectionManager.is_selecttool == true && !plottool.isPlotToolActive && !plottool.PlotInteractOverride)
        {
            Vector3 worldMousePos = GetWorldMousePosition();

            // A click inside a plot that is already selected only marks the press for dragging.
            // Deselect ignores clicks inside the mesh, so the selection stays.
            if (IsSelected && plotmanager.IsPointInMesh(worldMousePos, lineGenerator)){
                initialClickInsideMesh = true;
            }
            if (plotmanager.IsPointInMesh(worldMousePos, lineGenerator) && !IsSelected)
            {
                // A plot can be selected only when no other object already holds the selection.
                if (objectSelectManager.Selected == null || objectSelectManager.Selected == this.gameObject){
                    //SHOW LOCK PLOT SWITCH
                    if (!toolbar.LockPlotOption.gameObject.activeSelf){
                        ShowLockPlot();
                    }

                    //IMPORTANT FOR STOPPING DRAGGING
                    initialClickInsideMesh = true;  // Remember that the first click was inside the mesh

                    if (!islocked){
                        // The click is inside the mesh and the mesh wasn't selected before
                        foreach (var point in lineGenerator.Points)
                        {
                            // Shows each vertex image and tints it with the highlighted color at
                            // 0.65 alpha. The ColorBlock copy is reassigned because it is a
                            // struct.
                            point.GetComponent<Image>().enabled = true;
                            Button pointbutton = point.gameObject.GetComponent<Button>();
                            Color col = pointbutton.colors.highlightedColor;
                            col.a = 0.65f; 
                            ColorBlock colors = pointbutton.colors;
                            colors.normalColor = col;
                            pointbutton.colors = colors;
                        }

                        panScript.InteractingObj = this.gameObject;

                        objectSelectManager.Selected = this.gameObject;
                        IsSelected = true;

                        //Send points to Edit shapes after second mouseclick (Not First because highlighted color bug)
                        this.StartCoroutine(SendShapeAfterDelay());
                        toolbar.SetUnlock();

                        // Rotation is offered only for outlines with at least three points.
                        if (lineGenerator.Points.Count >= 3){
                            lineGenerator.RotationButton.SetActive(true);
                        }

                        //SHOW HELPER TEXT - DUPLICATE, DELETE
                        if (HelperText != null && !isDragging){
                            HelperText.AddHelpText(
                                new KeyValuePair<Sprite, string>(HelperText.DeleteKey, "[Delete]"),
                                new KeyValuePair<Sprite, string>(HelperText.Duplicate, "[Duplicate]")
                            );
                        }
                    }
                    else
                    {
                        //Protecting BUG
                        toolbar.SetLock();
                        if (panScript.InteractingObj == this.gameObject){
                            panScript.InteractingObj = null;
                        }
                    }
                    //Current plot selected
                    toolbar.currentplot = this;
                }
            }

        }

    }

    void ShowLockPlot()
    {
        if (!toolbar.LockPlotOption.activeSelf)
        {
            // The lock switch is placed at the screen position of the outline point nearest the
            // mouse; z is zeroed before projection.
            Vector3 closestWorldPoint = gameObject.GetComponent<LineGenerator>().FindClosestPointToWorldMousePos();
            closestWorldPoint.z = 0f; 
            toolbar.LockPlotOption.SetActive(true);
            toolbar.LockPlotOption.gameObject.transform.position = Camera.main.WorldToScreenPoint(closestWorldPoint);
        }
    }

    void HideLockPlot()
    {
        toolbar.LockPlotOption.SetActive(false);
    }

    private IEnumerator SendShapeAfterDelay()
    {
        yield return new WaitForSeconds(0.2f);
        shape_editor.SendShape(this.gameObject);
    }

    /// <summary>
    /// Clicks inside the mesh are ignored, so a press that starts a drag keeps the selection.
    /// Clicks outside release the pan and selection claims, make the vertices transparent black,
    /// and hide the lock switch, rotation controls and help texts.
    /// </summary>
    public void Deselect()
    {
        if (IsSelected)
        {
            Vector3 worldMousePos = GetWorldMousePosition();
            if (!plotmanager.IsPointInMesh(worldMousePos, lineGenerator))
            {
                if (panScript.InteractingObj == this.gameObject){
                    panScript.InteractingObj = null;
                }
                if (objectSelectManager.Selected == this.gameObject){
                    objectSelectManager.Selected = null;
                }
                foreach (var point in lineGenerator.Points)
                {
                    Button pointbutton = point.gameObject.GetComponent<Button>();
                    Color col = Color.black;
                    col.a = 0;
                    ColorBlock colors = pointbutton.colors;
                    colors.normalColor = col;
                    pointbutton.colors = colors;
                }

                IsSelected = false;
                HideLockPlot();
                lineGenerator.RotationButton.SetActive(false);
                lineGenerator.RotationOrbit.gameObject.SetActive(false);
                //Remove Helper texts
                if (HelperText != null){
                    HelperText.ClearHelpTexts();
                }
            }
        }
    }

    void MeshDrag()
    {
        //OPEN EDIT PROMPT PROTECT
        if (toolbar.EditPrompt.activeSelf){
            return;
        }

        if (!penCanvas.ishovering){
            return;
        }

        // Locked plots never drag. initialClickInsideMesh ties the drag to a press that began
        // inside this mesh.
        if (selectionManager.is_selecttool == true && !plottool.isPlotToolActive && !islocked && initialClickInsideMesh)
        {
            bool noPointDragging = true;
            // Check if points are dragging to prevent shape movement while points are
            foreach (var linepoint in lineGenerator.Points)
            {
                // While any vertex is being dragged on its own, the whole plot does not move and
                // makes no pan claim.
                if (linepoint.GetComponent<MoveWithGridScript>().isDragging){
                    noPointDragging = false;
                }
            }

            if (noPointDragging){
                Vector3 worldMousePos = GetWorldMousePosition();
                if (plotmanager.IsPointInMesh(worldMousePos, lineGenerator))
                {

                    // Records the vertex nearest the mouse at the moment the drag starts.
                    closestPointOnLine = FindClosestPointToMouse(worldMousePos, lineGenerator.Points);

                    initialCursorPos = grid.cursor.transform.localPosition;
                    previousPosition = transform.localPosition;
                    // isPlotInteract is shared, so the hold check in Update of every plot handler
                    // skips MeshDrag until this drag ends.
                    plottool.isPlotInteract = true;
                    isDragging = true;
                    //PAN SCRIPT INFO: released with the drag on mouse up
                    panScript.InteractingObj = this.gameObject;
                    cursorManager.Move();

                    HelperText.ClearHelpTexts();
                }
            }

            // Runs whenever the drag conditions hold, even if no drag started this frame.
            HideLockPlot();
        }
    }

    /// <summary>
    /// Linear scan; the strict comparison keeps the first of equally close points, and an empty
    /// list yields Vector3.zero.
    /// </summary>
    Vector3 FindClosestPointToMouse(Vector3 worldMousePos, List<GameObject> points)
    {
        Vector3 closestPoint = Vector3.zero;
        float closestDistance = float.MaxValue;

        foreach (var point in points)
        {
            Vector3 pointPos = point.transform.position;
            float dist = Vector3.Distance(worldMousePos, pointPos);
            if (dist < closestDistance)
            {
                closestDistance = dist;
                closestPoint = pointPos;
            }
        }
        return closestPoint;
    }

    private Vector3 GetWorldMousePosition()
    {
        Vector3 mousePosition = Input.mousePosition;
        // Sets the depth to the camera's distance from the z = 0 plane. Example: a camera at z =
        // -10 gives depth 10, so the returned point lies on that plane.
        mousePosition.z = -Camera.main.transform.position.z;
        return Camera.main.ScreenToWorldPoint(mousePosition);
    }


    public void Update()
    {
        // Example: the plot starts at (5, 2) and the cursor moves from (0, 0) to (3, 1), so the
        // plot goes to (8, 3). Movement pauses while a drainage chamber or the shape tool is busy.
        if (isDragging && !draintool.ChamberMoving && !draintool.ChamberHovering && !shapeTool.DrawMode && !shapeTool.ishovering && !shapeTool.isdragging)
        {
            // Calculate the delta movement of the cursor
            Vector3 cursorDelta = grid.cursor.transform.localPosition - initialCursorPos;

            // Update the transform's local position
            transform.localPosition = previousPosition + cursorDelta;
        }

        // A press also happens each time a drag begins, so MeshClick runs first and can select the
        // plot before the hold timer reaches MeshDrag.
        if (Input.GetMouseButtonDown(0) && !draintool.Drawing && !draintool.ChamberMoving && !draintool.ChamberHovering && !shapeTool.DrawMode && !shapeTool.ishovering && !shapeTool.isdragging)
        {
            MeshClick();
        }

        if (Input.GetMouseButton(0) && !isDragging && !draintool.ChamberMoving && !draintool.ChamberHovering && !shapeTool.DrawMode && !shapeTool.ishovering && !shapeTool.isdragging)
        {

            // At 60 frames per second the 0.2 s delay takes about 12 frames of holding, so short
            // clicks never start a drag.
            dragTimer += Time.deltaTime;
            if (dragTimer >= 0.2f && !plottool.isPlotInteract){ //DRAG DETECTION DELAY
                MeshDrag();
            }


        }

        // Every release clears the timer and the inside-mesh flag, whether or not a drag happened.
        if (Input.GetMouseButtonUp(0))
        {
            if (isDragging){
                isDragging = false;
                cursorManager.Default();
                plottool.isPlotInteract = false;
                if (panScript.InteractingObj == this.gameObject){
                    panScript.InteractingObj = null;
                }

            }
            dragTimer = 0f;
            initialClickInsideMesh = false; // Reset this flag on mouse up
        }

        // DELETE PLOT
        if (Input.GetKeyDown(KeyCode.Delete) && IsSelected)
        {
            toolbar.ExitMenu();
            // Pan Script Interact
            if (panScript.InteractingObj == this.gameObject){
                panScript.InteractingObj = null;
            }
            toolbar.PlotDeletePrompt();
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
        // nothing.
        if (penCanvas != null)
        {
            penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }
}
