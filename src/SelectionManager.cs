/*
 * Drives three editor tools from a toolbar: select, box selection and zoom box. StartUpSequence
 * finds the shared scene components and switches to the select tool; each tool method sets one
 * mode flag and clears the other two, and Update acts on whichever is set. In box selection a
 * mouse drag draws the panScript zoomSelect rectangle, and on release GetAllObjectsWithinBounds
 * collects objects from the drainage, shape, dimension and asset tools into Selected and
 * highlights them; in zoom mode the same drag recentres and rezooms the pan view. Delete removes
 * everything in Selected, and a later left click on the pen canvas clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectionManager : MonoBehaviour
{
    CursorManager cursorManager;
    PanScript panScript;
    Grid grid;
    MessagePromptScript messagePromptScript;
    HelperTextScript helptext;
    [Header("Icons")]
    public Image SelectIcon;
    public Image SelectionModeIcon;
    public Image ZoomIcon;
    [SerializeField]
    public Color SelectedColor;
    public Color DisabledColor;
    [Header("")]
    public bool is_selecttool = false;
    public bool isSelectionMode = false;
    public bool is_zoomtool = false;
    [Header("")]
    public Sprite SelectSprite;
    /// <summary>
    /// Put on SelectIcon by SetMoving while panning; SelectTool puts SelectSprite back.
    /// </summary>
    public Sprite moveSprite;
    PenCanvas pencanvas;
    /// <summary>
    /// Width-to-height ratio used to turn a zoom box's width into a CurrentZoom value.
    /// </summary>
    float desiredAspectRatio = 16.0f / 9.0f;
    ShapeTool shapetool;
    DrainageTool drainTools;
    DimensionTool DimensionTool;
    AssetTool assetTool;
    /// <summary>
    /// Drag state shared by the selection box and the zoom box branches of Update.
    /// </summary>
    bool isDrawingSquare = false;
    Vector2 squareStartPosition;
    Vector2 squareSize;


    #region Select Objects
    [Header("Selected Objects")]
    public List<GameObject> Selected;
    #endregion

    /// <summary>
    /// Update reads panScript every frame, so this has to run before the first Update; it ends by
    /// switching to the select tool.
    /// </summary>
    public void StartUpSequence()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        panScript = FindFirstObjectByType<PanScript>();
        grid = FindFirstObjectByType<Grid>();
        messagePromptScript = FindFirstObjectByType<MessagePromptScript>();
        helptext = FindFirstObjectByType<HelperTextScript>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        SelectTool();
    }

    public void SelectTool()
    {
        // Puts the cursor back to its default look and turns panning off.
        cursorManager.Default();
        SelectIcon.color = SelectedColor;
        SelectionModeIcon.color = DisabledColor;
        ZoomIcon.color = DisabledColor;
        SelectIcon.sprite = SelectSprite;
        panScript.isPanning = false;
        is_selecttool = true;
        isSelectionMode = false;
        is_zoomtool = false;
    }

    /// <summary>
    /// Switches Update into box selection; the prompt and help text are sent only when those
    /// components were found.
    /// </summary>
    public void SelectionMode()
    {
        SelectIcon.color = DisabledColor;
        SelectionModeIcon.color = SelectedColor;
        ZoomIcon.color = DisabledColor;
        is_selecttool = false;
        isSelectionMode = true;
        is_zoomtool = false;
        cursorManager.AddMode();

        if (messagePromptScript != null)
        {
            messagePromptScript.SendPrompt("Selection Tool \n Drag an area to select multiple objects.", false);
        }

        if (helptext != null)
        {
            helptext.AddHelpText(new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Hold] Select Area"));
        }
    }
    public void ZoomTool()
    {
        // Looks the cursor manager up again here instead of relying on StartUpSequence having set
        // it.
        cursorManager = FindFirstObjectByType<CursorManager>();
        cursorManager.Zoom();
        SelectIcon.color = DisabledColor;
        SelectionModeIcon.color = DisabledColor;
        ZoomIcon.color = SelectedColor;
        panScript.isPanning = false;
        is_selecttool = false;
        isSelectionMode = false;
        is_zoomtool = true;

        if (messagePromptScript != null)
        {
            messagePromptScript.SendPrompt("Zoom Select \n Drag an area to focus on.", false);
        }

        if (helptext != null)
        {
            helptext.AddHelpText(new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Hold] Select Area"),
                new KeyValuePair<Sprite, string>(helptext.RightMouseButton, "[Reset Zoom]"));
        }
    }

    public void Update()
    {
        #region Select Area to Select objects
        // Press, hold and release form an else-if chain, so each frame takes at most one of the
        // three steps, and only while the pointer is over the pen canvas.
        if (isSelectionMode && pencanvas.ishovering)
        {
            // Start drawing square when pressed down
            if (Input.GetMouseButtonDown(0))
            {
                // Get touch world position
                Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                // Check if within panels
                if (panScript.panelBounds.Contains(mouseWorldPosition))
                {
                    isDrawingSquare = true;
                    squareStartPosition = mouseWorldPosition;
                    squareSize = Vector2.zero;

                    // Show square
                    panScript.zoomSelect.SetActive(true);
                    panScript.zoomSelect.transform.position = squareStartPosition;

                    // Setting the world position can leave the box at a depth off its parent's
                    // plane; resetting local z to 0 keeps it on the canvas.
                    Vector3 newPosition = panScript.zoomSelect.transform.localPosition;
                    newPosition.z = 0;
                    panScript.zoomSelect.transform.localPosition = newPosition;
                }

            }
            // While dragging, update square size
            else if (Input.GetMouseButton(0))
            {
                if (isDrawingSquare)
                {
                    Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    // Size keeps its sign so the centre is right for any drag direction, while
                    // width and height use absolute values. Example: start (10,10) and mouse
                    // (4,16) give size (-6,6), a 6 by 6 box centred at (7,13).
                    squareSize = mouseWorldPosition - squareStartPosition;

                    float width = Mathf.Abs(squareSize.x);
                    float height = Mathf.Abs(squareSize.y);

                    Vector2 squareCenter = squareStartPosition + (0.5f * squareSize);

                    // Update square size
                    var rectTransform = panScript.zoomSelect.GetComponent<RectTransform>();
                    rectTransform.sizeDelta = new Vector2(width, height);
                    rectTransform.position = squareCenter;

                    Vector3 newPosition = panScript.zoomSelect.transform.localPosition;
                    newPosition.z = 0;
                    panScript.zoomSelect.transform.localPosition = newPosition;
                }
            }
            // When drag is released, finalize square
            else if (Input.GetMouseButtonUp(0))
            {
                if (isDrawingSquare)
                {
                    // Tests the size from the last held frame, so a click with no drag runs no
                    // selection; the box is hidden below either way.
                    if (squareSize.x != 0 && squareSize.y != 0)
                    {
                        isDrawingSquare = false;

                        // Recalculate square size based on drag end position
                        Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                        squareSize = mouseWorldPosition - squareStartPosition;

                        // Handle min and max positions for zoom area
                        Vector2 selectStart = new Vector2(squareStartPosition.x, squareStartPosition.y);
                        // selectEnd is the release point; the corners may be in any order because
                        // GetAllObjectsWithinBounds sorts them into min and max.
                        Vector2 selectEnd = new Vector2(squareStartPosition.x + squareSize.x, squareStartPosition.y + squareSize.y);

                        GetAllObjectsWithinBounds(selectStart, selectEnd);
                    }

                    // Clean up square after zooming
                    panScript.zoomSelect.SetActive(false);	
                    // Clearing the size stops the box reappearing at its old size when the next
                    // press shows it.
                    panScript.zoomSelect.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
                }
            }


        }
        #endregion

        #region Delete Selected Objects
        // Delete works in any tool mode as long as something is selected.
        if (Input.GetKeyDown(KeyCode.Delete) && Selected.Count > 0)
        {
            DeleteSelected();
        }
        #endregion

        // Shows the move sprite on the select icon while panning.
        if (panScript.isPanning)
        {
            SetMoving();
        }

        #region Zoom Select Tool
        // Same press, drag and release handling as the selection box, but the release changes the
        // view instead of selecting.
        if (is_zoomtool && pencanvas.ishovering)
        {
            // Start drawing square when pressed down
            if (Input.GetMouseButtonDown(0))
            {
                // Get touch world position
                Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                // Check if within panels
                if (panScript.panelBounds.Contains(mouseWorldPosition))
                {
                    isDrawingSquare = true;
                    // Unlike selection mode, squareSize is not cleared here; the release step
                    // recomputes it.
                    squareStartPosition = mouseWorldPosition;

                    // Show square
                    panScript.zoomSelect.SetActive(true);
                    panScript.zoomSelect.transform.position = squareStartPosition;

                    Vector3 newPosition = panScript.zoomSelect.transform.localPosition;
                    newPosition.z = 0;
                    panScript.zoomSelect.transform.localPosition = newPosition;
                }

            }
            // While dragging, update square size
            else if (Input.GetMouseButton(0))
            {
                if (isDrawingSquare)
                {
                    Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    squareSize = mouseWorldPosition - squareStartPosition;

                    float width = Mathf.Abs(squareSize.x);
                    float height = Mathf.Abs(squareSize.y);

                    Vector2 squareCenter = squareStartPosition + (0.5f * squareSize);

                    // Update square size
                    var rectTransform = panScript.zoomSelect.GetComponent<RectTransform>();
                    rectTransform.sizeDelta = new Vector2(width, height);
                    rectTransform.position = squareCenter;

                    Vector3 newPosition = panScript.zoomSelect.transform.localPosition;
                    newPosition.z = 0;
                    panScript.zoomSelect.transform.localPosition = newPosition;
                }
            }
            // When drag is released, finalize square
            else if (Input.GetMouseButtonUp(0) && isDrawingSquare)
            {
                // Recalculate square size based on drag end position
                Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // The size is recomputed from the release point before the test, unlike selection
                // mode.
                squareSize = mouseWorldPosition - squareStartPosition;

                if (Mathf.Abs(squareSize.x) > 0 && Mathf.Abs(squareSize.y) > 0)
                {
                    isDrawingSquare = false;

                    // Handle min and max positions for zoom area
                    Vector2 squareCenter = squareStartPosition + (squareSize * 0.5f);

                    // Calculate target zoom and pan position
                    float targetExtentX = Mathf.Abs(squareSize.x) / desiredAspectRatio;
                    Vector2 targetPan = squareCenter;

                    // Get the current and target zoom/pan positions
                    Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                    // World point at the screen centre, where the view is focused now.
                    Vector2 currentCameraPosition = Camera.main.ScreenToWorldPoint(screenCenter);


                    // Calculate how the value is shifting and increment with it
                    Vector2 cameraDelta = targetPan - currentCameraPosition;
                    // Shifting the panned content by minus the offset brings the box centre to the
                    // screen centre. Example: box centre (50,20) with the screen centre at (0,0)
                    // moves the content by (-50,-20).
                    panScript.gameObject.transform.position = (Vector2)panScript.gameObject.transform.position - cameraDelta;
                    panScript.CurrentZoom = targetExtentX;

                    // Clean up square after zooming
                    panScript.zoomSelect.SetActive(false);
                    panScript.zoomSelect.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
                }
            }

            // Right click in zoom mode resets the zoom to 1000 and recentres the view.
            if (Input.GetMouseButtonDown(1))
            {
                panScript.CurrentZoom = 1000.0f;
                panScript.Center();
            }
        }
        #endregion
    }

    /// <summary>
    /// Only replaces the select sprite, so a different sprite already on the icon stays.
    /// </summary>
    void SetMoving()
    {
        if (SelectIcon.sprite == SelectSprite)
        {
            SelectIcon.sprite = moveSprite;
        }
    }

    /// <summary>
    /// Clears the old selection, then for each tool found in the scene tests object positions
    /// against the box and adds hits to Selected, switching on each hit's highlight or scale
    /// handles. Only an object's own position is tested, not its extent.
    /// </summary>
    private void GetAllObjectsWithinBounds(Vector2 cornerA, Vector2 cornerB)
    {
        pencanvas = FindFirstObjectByType<PenCanvas>();
        if (pencanvas != null)
        {
            // Subscribed on every box selection, so a later left click on the canvas deselects;
            // removed first, so repeated boxes keep one handler.
            pencanvas.OnPenCanvasLeftClickEvent -= Deselect;
            pencanvas.OnPenCanvasLeftClickEvent += Deselect;
        }
        Deselect();
        drainTools = FindFirstObjectByType<DrainageTool>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        DimensionTool = FindFirstObjectByType<DimensionTool>();
        assetTool = FindFirstObjectByType<AssetTool>();


        if (drainTools != null)
        {
            // Example: cornerA (5,2) and cornerB (1,8) give min (1,2) and max (5,8); both edges
            // count as inside.
            Vector2 min = new Vector2(Mathf.Min(cornerA.x, cornerB.x), Mathf.Min(cornerA.y, cornerB.y));
            Vector2 max = new Vector2(Mathf.Max(cornerA.x, cornerB.x), Mathf.Max(cornerA.y, cornerB.y));

            foreach (ChamberProperties chamber in drainTools.dotparent.GetComponentsInChildren<ChamberProperties>())
            {
                // Both the chamber and the chamber parent must be active to be selected.
                if (chamber.gameObject.activeSelf && drainTools.dotparent.gameObject.activeSelf)
                {
                    Vector3 chamberPosition = chamber.transform.position;
                    if (chamberPosition.x >= min.x && chamberPosition.x <= max.x &&
                        chamberPosition.y >= min.y && chamberPosition.y <= max.y)
                    {
                        // Aco chambers show their drain's scale points instead of a chamber
                        // highlight; Deselect undoes each case by tag.
                        if (chamber.gameObject.tag == "Aco")
                        {
                            chamber.transform.parent.gameObject.GetComponent<DrainScript>().ScalePoints.SetActive(true);
                        }
                        else
                        {
                            chamber.ShowSelected();
                        }
                        if (!Selected.Contains(chamber.gameObject))
                        {
                            Selected.Add(chamber.gameObject);                    
                        }
                    }
                }
            }

            // Defects are added without any highlight, and only while shown.
            foreach (Transform defect in drainTools.DefectParent.transform)
            {
                Vector3 defectPosition = defect.transform.position;
                if (defect.gameObject.activeInHierarchy && defectPosition.x >= min.x && defectPosition.x <= max.x &&
                    defectPosition.y >= min.y && defectPosition.y <= max.y)
                {
                    if (!Selected.Contains(defect.gameObject))
                    {
                        Selected.Add(defect.gameObject);
                    }
                }
            }
        }

        if (shapetool != null)
        {
            Vector2 min = new Vector2(Mathf.Min(cornerA.x, cornerB.x), Mathf.Min(cornerA.y, cornerB.y));
            Vector2 max = new Vector2(Mathf.Max(cornerA.x, cornerB.x), Mathf.Max(cornerA.y, cornerB.y));

            // Direct children only; a hidden parent skips its whole group.
            foreach (Transform Shapes in shapetool.SquareParent.transform)
            {
                if (shapetool.SquareParent.gameObject.activeSelf)
                {
                    Vector3 shapePosition = Shapes.transform.position;
                    if (shapePosition.x >= min.x && shapePosition.x <= max.x &&
                        shapePosition.y >= min.y && shapePosition.y <= max.y)
                    {
                        Shapes.gameObject.GetComponent<ShapeScript>().ScalePoints.SetActive(true);
                        if (!Selected.Contains(Shapes.gameObject))
                        {
                            Selected.Add(Shapes.gameObject);
                        }
                    }
                }
            }

            foreach (Transform Shapes in shapetool.CircleParent.transform)
            {
                if (shapetool.CircleParent.gameObject.activeSelf)
                {
                    Vector3 shapePosition = Shapes.transform.position;
                    if (shapePosition.x >= min.x && shapePosition.x <= max.x &&
                        shapePosition.y >= min.y && shapePosition.y <= max.y)
                    {
                        Shapes.gameObject.GetComponent<ShapeScript>().ScalePoints.SetActive(true);
                        if (!Selected.Contains(Shapes.gameObject))
                        {
                            Selected.Add(Shapes.gameObject);
                        }
                    }
                }
            }

            foreach (Transform Shapes in shapetool.LineParent.transform)
            {
                if (shapetool.LineParent.gameObject.activeSelf)
                {
                    // Lines are tested point by point, so a line can be partly selected; selected
                    // points get their Button disabled, and Deselect re-enables it for objects
                    // tagged LineShape.
                    foreach (GameObject linepoint in Shapes.gameObject.GetComponent<LineDrawController>().Points)
                    {
                        
                        Vector3 shapePosition = linepoint.transform.position;
                        if (shapePosition.x >= min.x && shapePosition.x <= max.x &&
                            shapePosition.y >= min.y && shapePosition.y <= max.y)
                        {
                            linepoint.gameObject.GetComponent<LinePointScript>().gameObject.GetComponent<Button>().interactable = false;
                            if (!Selected.Contains(linepoint.gameObject))
                            {
                                Selected.Add(linepoint.gameObject);
                            }
                        }
                    }
                }
            }

            foreach (Transform Shapes in shapetool.TextParent.transform)
            {
                if (shapetool.TextParent.gameObject.activeSelf)
                {
                    Vector3 shapePosition = Shapes.transform.position;
                    if (shapePosition.x >= min.x && shapePosition.x <= max.x &&
                        shapePosition.y >= min.y && shapePosition.y <= max.y)
                    {
                        Shapes.GetComponent<TextBoxScript>().ScalePoints.SetActive(true);
                        if (!Selected.Contains(Shapes.gameObject))
                        {
                            Selected.Add(Shapes.gameObject);
                        }
                    }
                }
            }
        }

        if (DimensionTool != null)
        {
            Vector2 min = new Vector2(Mathf.Min(cornerA.x, cornerB.x), Mathf.Min(cornerA.y, cornerB.y));
            Vector2 max = new Vector2(Mathf.Max(cornerA.x, cornerB.x), Mathf.Max(cornerA.y, cornerB.y));

            foreach (Transform Dimension in DimensionTool.DimensionParent.transform)
            {
                // A dimension is added whole as soon as any one of its shown child points is inside
                // the box.
                foreach (Transform DimensionPoints in Dimension.transform)
                {
                    Vector3 shapePosition = DimensionPoints.transform.position;
                    if (DimensionPoints.gameObject.activeInHierarchy && shapePosition.x >= min.x && shapePosition.x <= max.x &&
                        shapePosition.y >= min.y && shapePosition.y <= max.y)
                    {
                        // Keeps a dimension listed once even when several of its points are
                        // inside.
                        if (!Selected.Contains(Dimension.gameObject))
                        {
                            Selected.Add(Dimension.gameObject);
                        }
                    }
                }
            }
        }

        if (assetTool != null)
        {
            Vector2 min = new Vector2(Mathf.Min(cornerA.x, cornerB.x), Mathf.Min(cornerA.y, cornerB.y));
            Vector2 max = new Vector2(Mathf.Max(cornerA.x, cornerB.x), Mathf.Max(cornerA.y, cornerB.y));

            foreach (Transform Shapes in assetTool.BushParent.transform)
            {
                Vector3 shapePosition = Shapes.transform.position;
                if (Shapes.gameObject.activeInHierarchy && shapePosition.x >= min.x && shapePosition.x <= max.x &&
                    shapePosition.y >= min.y && shapePosition.y <= max.y)
                {
                    // Bushes use ShapeScript scale points, matching Deselect's Asset case.
                    Shapes.gameObject.GetComponent<ShapeScript>().ScalePoints.SetActive(true);
                    if (!Selected.Contains(Shapes.gameObject))
                    {
                        Selected.Add(Shapes.gameObject);
                    }
                }
            }
        }

        // No prompt when nothing was hit, but the help text below is set either way.
        if (messagePromptScript != null && Selected.Count > 0)
        {
            messagePromptScript.SendPrompt("[" + Selected.Count + "] Selected", true);
        }

        helptext.AddHelpText(
            new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Deselect All]"),
            new KeyValuePair<Sprite, string>(helptext.DeleteKey, "[Delete All]"));
    }

    /// <summary>
    /// Turns off each selected object's highlight according to its tag and removes it from the
    /// list.
    /// </summary>
    private void Deselect()
    {
        if (Selected.Count > 0)
        {
            // Taken first so the prompt reports the count from before removal.
            int selectedCount = Selected.Count;
            int i = 0;
            // RemoveAt shifts the next item into index i, so i only advances past null entries,
            // which stay in the list.
            while (i < Selected.Count)
            {
                GameObject obj = Selected[i];
                if (obj != null)
                {
                    if (obj.gameObject.tag == "Chamber")
                    {
                        obj.GetComponent<ChamberProperties>().StopSelected();
                    }
                    else if (obj.gameObject.tag == "Aco")
                    {
                        obj.transform.parent.gameObject.GetComponent<DrainScript>().ScalePoints.SetActive(false);
                    }
                    else if (obj.gameObject.tag == "Shape" || obj.gameObject.tag == "Asset")
                    {
                        obj.GetComponent<ShapeScript>().ScalePoints.SetActive(false);
                    }
                    else if (obj.gameObject.tag == "LineShape")
                    {
                        obj.gameObject.GetComponent<LinePointScript>().gameObject.GetComponent<Button>().interactable = true;
                    }
                    else if (obj.gameObject.tag == "TextBox")
                    {
                        obj.GetComponent<TextBoxScript>().ScalePoints.SetActive(false);
                    }
                    Selected.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            messagePromptScript.SendPrompt("[" + selectedCount + "] Deselected", true);
        }
    }

    /// <summary>
    /// Deletes each selected object through its tag's own path, reports the count and empties the
    /// list; tags with no case of their own are destroyed outright.
    /// </summary>
    private void DeleteSelected()
    {
        if (Selected.Count > 0)
        {
            foreach (GameObject obj in Selected)
            {
                if (obj != null)
                {
                    if (obj.gameObject.tag == "Chamber")
                    {
                        obj.GetComponent<ChamberProperties>().DeleteChamber(false);
                    }
                    else if (obj.gameObject.tag == "Aco")
                    {
                        // Removes the chamber and then the parent drain object it belongs to.
                        obj.GetComponent<ChamberProperties>().DeleteChamber(false);
                        Destroy(obj.transform.parent.gameObject);
                    }
                    else if (obj.gameObject.tag == "Shape")
                    {
                        Destroy(obj.gameObject);
                    }
                    else if (obj.gameObject.tag == "LineShape")
                    {
                        // Line points go through DeletePoint instead of Destroy.
                        obj.GetComponent<LinePointScript>().DeletePoint();
                    }
                    else if (obj.gameObject.tag == "TextBox")
                    {
                        Destroy(obj.gameObject);
                    }
                    else
                    {
                        Destroy(obj.gameObject);
                    }
                }
            }
            // The count includes any null entries; clearing afterwards drops references to the
            // destroyed objects.
            messagePromptScript.SendPrompt("Deleted [" + Selected.Count + "]", true);
            Selected.Clear();
        }
    }
}
