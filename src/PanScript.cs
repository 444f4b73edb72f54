/*
 * Moves the panel this component sits on to pan a drawing view, and drives an orthographic
 * camera's size as the zoom level. Each frame, Update runs arrow-key panning and movement
 * detection, then select-tool mouse dragging, then scroll and keypad zoom, then touch pan and
 * pinch, and finally writes the grid cursor's position to the toolbar's coordinate text. A mouse
 * press over the canvas starts CheckDrag, which after a short wait turns on isDragging and records
 * the grab offset that HandleMouseInput then follows. CurrentZoom is shared state: input, SetZoom
 * and FocusDrawing change it, and it reaches the camera through HandleZoom, SetZoom or
 * CalculateAndSetZoom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanScript : MonoBehaviour
{
    [Header("Zoom Parameters")]
    public float zoomspeed = 25;
    public float minZoom = 50;
    public float maxZoom = 1000;
    /// <summary>
    /// Orthographic size of the camera, so a larger value shows more of the drawing. Scroll steps,
    /// keypad steps and pinches keep it within minZoom and maxZoom.
    /// </summary>
    public float CurrentZoom;
    [Header("Touchpad Parameters")]
    public float touchpadPanSpeed = 2.5f; // Speed of desktop mousepad scroll
    [Header("Bounds Settings")]
    public GameObject Bounds;
    public Rect panelBounds;
    /// <summary>
    /// Screen-pixel rectangle of the Bounds object, computed once in Start. Mouse drags clamp the
    /// panel's position to it.
    /// </summary>
    public Rect areaBounds;
    public Vector2 panelOffset;

    // Zoom Axis Type
    [Header("Zoom Selection")]

    public GameObject zoomSelect;

    // Camera Component
    public Camera cam;

    /// <summary>
    /// While this is set, arrow-key panning cannot start, and mouse and one-finger touch panning
    /// are ignored.
    /// </summary>
    public GameObject InteractingObj;
    /// <summary>
    /// True from the first frame the panel's X or Y changes until the first frame it stays still.
    /// </summary>
    public bool isPanning;
    /// <summary>
    /// Lets mouse panning run while the toolbar's edit prompt is shown.
    /// </summary>
    public bool AllowPanOverride;

    // Pan Button
    private float dragStartTime;
    /// <summary>
    /// Set by CheckDrag once a held press passes dragThreshold. While it is true, HandleMouseInput
    /// makes the panel follow the mouse.
    /// </summary>
    public bool isDragging;
    public float dragThreshold = 0.1f; //0.1f for click & drag; 0.25f for button hold
    
    CursorManager cursormanager;
    ZoomSlider zoomslider;
    PropertiesManager propertiesmngr;
    GridManager grid;
    SelectionManager selectionmanager;
    DrainageTool draintool;
    ShapeTool shapetool;
    PlotTool plottool;
    TextEditorScript texteditor;
    HelperTextScript helpText;
    Toolbar tb;
    PenCanvas pencanvas;
    RoadTool roadTool;
    AssetTool assetTool;

    [Header("Focus Settings")]
    public float focusSmoothingSpeed = 2000f; // Adjust the lerp speed as needed


    
    /// <summary>
    /// Panel position at the last detected change, with Z forced to 0 so that only X and Y movement
    /// counts.
    /// </summary>
    private Vector3 previousPosition;
    private float ScrollInput;
    /// <summary>
    /// Screen position where a single finger landed. panOrigin holds the panel's world position at
    /// that same moment.
    /// </summary>
    private Vector2 touchStart;
    private Vector3 panOrigin;
    /// <summary>
    /// Pixel distance between two fingers and the zoom when the pinch began. Each pinch frame
    /// scales from these values, not from the previous frame.
    /// </summary>
    private float initialPinchDistance;
    private float initialZoom;
    
    /// <summary>
    /// arrowKeysPressed and initialPan are set and cleared together. Once they are set, arrow
    /// panning continues even after the pointer leaves the canvas, until no arrow key is held.
    /// </summary>
    private bool arrowKeysPressed = false;
    private bool initialPan = false;
    /// <summary>
    /// Keeps the arrow-key help prompt from being highlighted again on every frame of a pan.
    /// </summary>
    private bool arrowKeysHighlighted = false;
    private GameObject viewArea_Temp;
    void Start()
    {
        // Initialize components and objects
        InitializeComponents();
        InitializeVariables();
    }

    /// <summary>
    /// HandlePanning runs first, so its movement check compares against the last frame. It
    /// therefore notices drags or touch pans that were applied later in the previous Update.
    /// </summary>
    void Update()
    {
        // Handle panning
        HandlePanning();

        // Handle mouse input for button presses
        HandleMouseInput();

        // Handle zoom input
        HandleZoom();

        // Handle touch input
        HandleTouchInput();

        UpdateCoordinatesText();
    }

    /// <summary>
    /// Looks each dependency up once by type. The first Camera found becomes cam, while drag and
    /// touch conversions use Camera.main.
    /// </summary>
    private void InitializeComponents()
    {
        selectionmanager = FindAnyObjectByType<SelectionManager>();
        grid = FindFirstObjectByType<GridManager>();
        zoomslider = FindFirstObjectByType<ZoomSlider>();
        cursormanager = FindFirstObjectByType<CursorManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        propertiesmngr = FindFirstObjectByType<PropertiesManager>();
        draintool = FindFirstObjectByType<DrainageTool>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        plottool = FindFirstObjectByType<PlotTool>();
        texteditor = FindFirstObjectByType<TextEditorScript>();
        helpText = FindFirstObjectByType<HelperTextScript>();
        tb = FindFirstObjectByType<Toolbar>();
        cam = FindFirstObjectByType<Camera>();
        roadTool = FindFirstObjectByType<RoadTool>();
        assetTool = FindFirstObjectByType<AssetTool>();
    }

    private void InitializeVariables()
    {
        RectTransform panelRectTransform = gameObject.GetComponent<RectTransform>();
        // Bounds must be assigned and must carry a RectTransform, as must this object, or Start
        // throws here.
        RectTransform areaRectTransform = Bounds.GetComponent<RectTransform>();

        panelBounds = CalculateBounds(panelRectTransform);
        areaBounds = CalculateBounds(areaRectTransform);
    }

    /// <summary>
    /// Turns a RectTransform into a screen-space Rect. GetWorldCorners lists corners clockwise from
    /// bottom-left, so indices 0 and 2 are opposite corners. A null camera makes WorldToScreenPoint
    /// treat world positions as screen positions. Corners at (100,50) and (500,350) give x 100, y
    /// 50, width 400 and height 300.
    /// </summary>
    private Rect CalculateBounds(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        Vector2 bottomLeftCorner = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
        Vector2 topRightCorner = RectTransformUtility.WorldToScreenPoint(null, corners[2]);

        float width = topRightCorner.x - bottomLeftCorner.x;
        float height = topRightCorner.y - bottomLeftCorner.y;

        return new Rect(bottomLeftCorner.x, bottomLeftCorner.y, width, height);
    }

    private void HandlePanning()
    {

        // Handle panning
        if (!arrowKeysPressed && pencanvas.ishovering && InteractingObj == null)
        {
            // Arrow panning starts only when no other arrow pan is running, the pointer is over
            // the canvas and no object is being interacted with.
            if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.LeftArrow))
            {
                initialPan = true;
                arrowKeysPressed = true;
            }
        }

        if (initialPan)
        {
            bool isArrowKeysPressed = false; // Track if any arrow keys are pressed
            // Speed in units per second equals the zoom, so a pan covers the same share of the
            // screen at any zoom. At zoom 300, a half-second press moves 150 units.
            float panSpeed = CurrentZoom; // Adjust pan speed based on zoom level

            // Check each arrow key and update the camera position accordingly
            if (Input.GetKey(KeyCode.UpArrow))
            {
                // The panel moves opposite the arrow pressed, so the view seems to move the way of
                // the arrow. Two opposite keys cancel out.
                transform.position -= new Vector3(0, panSpeed * Time.deltaTime, 0);
                isArrowKeysPressed = true;
            }
            if (Input.GetKey(KeyCode.DownArrow))
            {
                transform.position += new Vector3(0, panSpeed * Time.deltaTime, 0);
                isArrowKeysPressed = true;
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                transform.position += new Vector3(panSpeed * Time.deltaTime, 0, 0);
                isArrowKeysPressed = true;
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                transform.position -= new Vector3(panSpeed * Time.deltaTime, 0, 0);
                isArrowKeysPressed = true;
            }

            // Check if any arrow keys are still being pressed
            if (isArrowKeysPressed)
            {
                if (!arrowKeysHighlighted)
                {
                    // Highlight arrow keys
                    helpText.HighlightPrompt(helpText.ArrowButtons, false);
                    arrowKeysHighlighted = true;
                }
            }
            else
            {
                if (arrowKeysHighlighted)
                {
                    // Unhighlight arrow keys
                    helpText.UnHighlightAll();
                    arrowKeysHighlighted = false;
                }

                // Releasing every arrow key ends the pan and removes the highlight, so a new pan
                // can start on the next hovered press.
                initialPan = false;
                arrowKeysPressed = false;
            }
        }

        Vector3 newPosition = gameObject.transform.position;

        // Ensure only X and Y positions are considered for equality comparison
        newPosition.z = 0;

        // Movement here may come from arrow keys, mouse drag, touch, Center or FocusOn.
        // previousPosition starts at the origin, so a panel that starts elsewhere counts as a pan
        // on the first frame.
        if (newPosition != previousPosition)
        {
            // Panner position has changed
            previousPosition = gameObject.transform.position;
            previousPosition.z = 0;
            // The toolbar menu is closed once per pan, on its first moving frame, not on every
            // frame.
            if (!isPanning)
            {
                isPanning = true;
                // Trigger on_Startpan action
                tb.ExitMenu();
            }
        }
        else
        {
            // Panner position has stopped changing
            if (isPanning)
            {
                isPanning = false;
            }
        }
    }

    private void HandleMouseInput()
    {
        // Mouse-drag panning needs the edit prompt hidden unless AllowPanOverride is set. It also
        // needs the select tool active and nothing being interacted with.
        if(AllowPanOverride || !tb.EditPrompt.activeSelf)
        {
            if (selectionmanager.is_selecttool && InteractingObj == null) // Select tool Pan
            {
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(2))
                {
                    if (pencanvas.ishovering)
                    {
                        // A left or middle press over the canvas resets any earlier drag and hands
                        // the decision to CheckDrag.
                        dragStartTime = Time.time;
                        isDragging = false;
                        panelOffset = Vector2.zero;
                        StartCoroutine(CheckDrag());
                    }
                }

                if (Input.GetMouseButton(0) || Input.GetMouseButton(2))
                {
                    if (isDragging && InteractingObj == null)
                    {
                        // Move the scrollable panel while clamping its position within the bounds
                        Vector3 panelPosition = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition) + panelOffset;
                        panelPosition.x = Mathf.Clamp(panelPosition.x, areaBounds.xMin, areaBounds.xMax);
                        panelPosition.y = Mathf.Clamp(panelPosition.y, areaBounds.yMin, areaBounds.yMax);
                        panelPosition.z = 1;
                        gameObject.transform.position = panelPosition;

                        // Z is set to 1 in world space and then again in local space, so the
                        // panel's depth relative to its parent stays 1.
                        Vector3 localpos = gameObject.transform.localPosition;
                        localpos.z = 1;
                        gameObject.transform.localPosition = localpos;
                    }
                }
            }
        }
        

        // Ending a drag sits outside the prompt and tool checks, so releasing the button always
        // clears the drag state and the pan cursor.
        if (isDragging)
        {
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(2))
            {
                cursormanager.ispanmode = false;
                cursormanager.ResetPan();
                helpText.UnHighlightAll();
                isDragging = false;
                panelOffset = Vector2.zero;
            }
        }
    }

    private void HandleTouchInput()
    {
        // Every touch is handled by its phase, so with two fingers both calls recompute the same
        // pinch values. Other phases are ignored.
        foreach (var touch in Input.touches)
        {
            switch (touch.phase)
            {
                // Basic Navigation
                case TouchPhase.Began:
                    HandleTouchBegan(touch);
                    break;

                case TouchPhase.Moved:
                    HandleTouchMoved(touch);
                    break;
            }
        }
    }

    private void HandleTouchBegan(Touch touch)
    {
        // One finger records where it landed and where the panel was, while two fingers start a
        // pinch. A finger that lands while an object is being interacted with records nothing.
        if (Input.touchCount == 1 && InteractingObj == null) // Basic Navigation
        {
            touchStart = touch.position;
            panOrigin = transform.position;
        }
        else if (Input.touchCount == 2) // Pinch to zoom
        {
            initialPinchDistance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            initialZoom = CurrentZoom;
        }
    }

    private void HandleTouchMoved(Touch touch)
    {
        if (Input.touchCount == 1 && InteractingObj == null)
        {
            Vector3 touchDeltaPos = Camera.main.ScreenToWorldPoint(touch.position) - Camera.main.ScreenToWorldPoint(touchStart);
            // The finger's offset from where it landed, in world units, moves the panel with it,
            // as a mouse drag does: at zoom 300 a 180 px drag moves it 100 units.
            Vector3 newPanPosition = panOrigin + touchDeltaPos;
            newPanPosition.z = 0;
            transform.position = newPanPosition;
        }
        else if (Input.touchCount == 2)
        {
            float currentPinchDistance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            float pinchDelta = currentPinchDistance - initialPinchDistance;
            // Spreading the fingers shrinks the orthographic size, which zooms in, by the ratio of
            // the spreads: from 100 px to 200 px halves it (initialZoom * initial / current).
            float newZoom = initialZoom - pinchDelta * initialZoom / currentPinchDistance;
            // Only CurrentZoom changes here. The camera takes the new value in HandleZoom on a
            // frame when the pointer is over the canvas or zoom slider.
            CurrentZoom = Mathf.Clamp(newZoom, minZoom, maxZoom);
        }
    }

    private void HandleZoom()
    {
        // Zoom input is read only while the pointer is over the canvas or the zoom slider. Only
        // then is CurrentZoom clamped and copied to the camera, which also applies any pinch or
        // TargetCanvas change.
        if(pencanvas.ishovering || zoomslider.isHovering)
        {
            ScrollInput = Input.mouseScrollDelta.y;
            // The entry check looks at held keypad keys, but Zoom steps only on the frame a key
            // goes down. Holding a key therefore zooms once yet calls Menu on every held frame.
            if (Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.KeypadMinus) || ScrollInput != 0)
            {
                Zoom();
            }
            
            CurrentZoom = Mathf.Clamp(CurrentZoom, minZoom, maxZoom);

            cam.orthographicSize = CurrentZoom;
        }
    }

    private void Zoom()
    {
        // Zooming
        if (Input.GetKeyDown(KeyCode.KeypadPlus) || ScrollInput > 0)
        {
            // Each step changes the orthographic size by zoomspeed. One scroll notch up at 300
            // gives 275, zooming in. HandleZoom then clamps, so stepping in from 60 gives 35,
            // which becomes 50.
            CurrentZoom -= zoomspeed; // FOV / ORTHO
        }
        else if (Input.GetKeyDown(KeyCode.KeypadMinus) || ScrollInput < 0)
        {
            CurrentZoom += zoomspeed; // FOV / ORTHO
        }
        // Any zoom step closes the toolbar menu and hides the lock plot option.
        Menu();
    }

    /// <summary>
    /// Decides whether a press becomes a pan. After 0.1 s it gives up if the drainage tool is
    /// hovering a chamber without drawing, or if the button was let go. The threshold is checked
    /// once, right after the wait. With dragThreshold at 0.1 a held press nearly always passes,
    /// while a higher threshold passes only if that wait ran long.
    /// </summary>
    IEnumerator CheckDrag()
    {
        yield return new WaitForSeconds(0.1f);
        bool DrainageToolInteractingWithChamber = draintool.ChamberHovering && !draintool.Drawing;

        if (!DrainageToolInteractingWithChamber)
        {
            if (Input.GetMouseButton(2) || Input.GetMouseButton(0))
            {
                yield return new WaitUntil(() => Input.GetMouseButton(2) || Input.GetMouseButton(0));

                Vector2 mousePos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                if (Time.time - dragStartTime >= dragThreshold)
                {
                    if(Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(2))
                    {
                        isDragging = false;
                    }
                    else
                    {
                        isDragging = true;
                    }
                    tb.LockPlotOption.gameObject.SetActive(false);
                    // Stores the grab offset that HandleMouseInput adds to the mouse position.
                    panelOffset = (Vector2)gameObject.transform.position - mousePos;
                    if(!tb.EditPrompt.activeSelf || AllowPanOverride)
                    {
                        if (Input.GetMouseButton(0))
                        {
                            helpText.HighlightPrompt(helpText.LeftMouseButton, false);
                        }
                        else if (Input.GetMouseButton(2))
                        {
                            helpText.HighlightPrompt(helpText.MiddleMouseButton, false);
                        }
                    }

                    // The pan cursor is shown only outside the toolbar's line mode.
                    if (!tb.linemode)
                    {
                        if (Input.GetMouseButton(0) || Input.GetMouseButton(2))
                        {
                            cursormanager.Pan();
                        }
                    }
                }
            }
        }
    }

    private void UpdateCoordinatesText()
    {
        // Runs every frame and is skipped while the toolbar or grid is missing.
        if (tb != null && grid != null)
        {
            float cursorX = grid.cursor.transform.localPosition.x;
            float cursorY = grid.cursor.transform.localPosition.y;

            // Round to two decimal places
            cursorX = Mathf.Round(cursorX * 100f) / 100f;
            cursorY = Mathf.Round(cursorY * 100f) / 100f;

            // Format the string
            string posText = $"X [{cursorX:F2}] Y [{cursorY:F2}]";

            // Check if the reference to the TextCoordinates text component is not null
            if (tb.TextCoordinates != null)
            {
                // Update the positionText to display cursor position
                tb.TextCoordinates.text = posText;
            }
        }
    }

    public void Menu()
    {
        tb.LockPlotOption.gameObject.SetActive(false);

        tb.ExitMenu();
    }

    /// <summary>
    /// Moves the panel to the world origin. HandlePanning sees this as a pan on the next frame and
    /// closes the menu.
    /// </summary>
    public void Center()
    {
        gameObject.transform.position = Vector3.zero;
    }

    public void TargetCanvas()
    {
        Center();
        // Only CurrentZoom is set here. The camera follows on the next frame HandleZoom runs over
        // the canvas or slider.
        CurrentZoom = 723;
    }

    /// <summary>
    /// Moves the panel to its own position minus the target's. Time.deltaTime times
    /// focusSmoothingSpeed reaches 1 at any frame time of 0.5 ms or more, and Lerp caps its factor
    /// at 1, so the move usually completes in one call. A panel at (10,0) and a target at (100,50)
    /// give (-90,-50).
    /// </summary>
    public void FocusOn(GameObject obj)
    {
        Vector3 target = this.transform.position - obj.transform.position;
        transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * focusSmoothingSpeed);

    }

    /// <summary>
    /// Sets the zoom without clamping and applies it at once, finding a camera if this is called
    /// before Start has run.
    /// </summary>
    public void SetZoom(float zoomAmount)
    {
        CurrentZoom = zoomAmount;

        if(cam == null){
            cam = FindFirstObjectByType<Camera>();
        }
        cam.orthographicSize = CurrentZoom;
    }

    /// <summary>
    /// Frames every drawn item: the combined box of their positions centres the panel and sets a
    /// zoom that fits it. Each tool reference must exist, though a missing parent Transform is
    /// skipped.
    /// </summary>
    public void FocusDrawing()
    {
        // Define the parent GameObjects available for focus
        Transform[] parents = {
        draintool.dotparent,
        shapetool.SquareParent,
        shapetool.CircleParent,
        shapetool.LineParent,
        shapetool.TextParent,
        plottool.ParentPlots,
        roadTool.RoadParent,
        assetTool.BushParent
        };

        // Calculate the combined bounds of the children of all available parent GameObjects
        Bounds bounds = CalculateBoundsOfChildren(parents);

        // Check if the bounds are valid
        if (bounds.size != Vector3.zero)
        {
            // The temporary object only carries the box's centre to FocusOn and is destroyed at
            // the end of this frame.
            GameObject viewArea_Temp = new GameObject("ViewAreaTemp");

            viewArea_Temp.transform.position = bounds.center;
            BoxCollider boxCollider = viewArea_Temp.AddComponent<BoxCollider>();
            boxCollider.size = bounds.size;

            Debug.Log("Created ViewAreaTemp at position: " + bounds.center + " with size: " + bounds.size);

            // Additional logic to focus on the ViewAreaTemp GameObject
            FocusOn(viewArea_Temp);

            // Calculate and set the zoom based on the size of the temporary view area
            CalculateAndSetZoom(bounds);

            // Destroy the temporary GameObject after focusing on it
            Destroy(viewArea_Temp);
        }
        else
        {
            Debug.Log("Bounds are invalid or no data available. ViewAreaTemp not created.");
        }
    }

    /// <summary>
    /// Combines the positions of the direct children of each non-null parent, not their rendered
    /// extents. The box starts on the first child found rather than the origin, so items far from
    /// (0,0) do not stretch it. Children at (10,0) and (30,20) give centre (20,10) and size
    /// (20,20).
    /// </summary>
    private Bounds CalculateBoundsOfChildren(params Transform[] parents)
    {
        Bounds combinedBounds = new Bounds(Vector3.zero, Vector3.zero);
        bool initialized = false;

        foreach (var parent in parents)
        {
            if (parent != null)
            {
                foreach (Transform child in parent)
                {
                    if (!initialized)
                    {
                        combinedBounds = new Bounds(child.position, Vector3.zero);
                        initialized = true;
                    }
                    else
                    {
                        combinedBounds.Encapsulate(child.position);
                    }
                }
            }
        }

        return combinedBounds;
    }


    /// <summary>
    /// The zoom is half the larger side plus a 50-unit margin, rounded and kept within 0 to 1000. A
    /// 400 by 300 box gives 250, and a 2000-wide box gives 1000. This range ignores minZoom and
    /// maxZoom, which HandleZoom applies later on hovered frames.
    /// </summary>
    private void CalculateAndSetZoom(Bounds bounds)
    {
        // Calculate the zoom level based on the size of the bounds
        float zoomLevel = Mathf.Max(bounds.size.x, bounds.size.y) * 0.5f; // Adjust as needed

        // Add a margin to the zoom level
        float margin = 50;
        zoomLevel += margin;

        // Round the zoom level
        zoomLevel = Mathf.Round(zoomLevel);

        // Clamp the zoom level within a reasonable range (e.g., 0 to 1000)
        zoomLevel = Mathf.Clamp(zoomLevel, 0f, 1000f);

        // Set the zoom level in your zoom logic
        CurrentZoom = zoomLevel;

        // Adjust the camera's orthographic size based on the zoom level
        if (cam != null && cam.orthographic)
        {
            cam.orthographicSize = CurrentZoom;
        }
    }

}
