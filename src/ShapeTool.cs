/*
 * Runs the drawing tools for squares, circles, polylines and text boxes from Update, using the
 * grid cursor as the drawing position. A tool draws only while its flag and AllowDraw are both set
 * and the pointer is over the pen canvas. DrawMode is then set each frame, and ShapeScript reads
 * it to block selection and dragging. Box-shaped tools create their prefab on mouse press and
 * stretch it between the press point and the cursor while held; on release a box with no width or
 * height is discarded, while a sized one is kept and passed to EndDraw. EndDraw records the kept
 * object and clears AllowDraw, so Update's reset turns every tool flag off. The line tool instead
 * adds a point on every release until Return ends the line.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShapeTool : MonoBehaviour
{
    GridManager grid;
    Toolbar toolbar;
    [HideInInspector]
    public CursorManager cursorManager;
    [HideInInspector]
    public LineDrawController lineCurrentLine;
    HelperTextScript helperscript;
    PanScript panscript;
    PenCanvas pencanvas;
    ActionManager actionManager;

    [Header("Mode")]
    public bool SquareTool;
    public bool CircleTool;
    public bool LineTool;
    public bool Label = false;
    /// <summary>
    /// Starts true, but Update's reset clears it on the first frame unless AllowDraw is already
    /// set.
    /// </summary>
    public bool TextBox = true;
    GameObject CurrentSquare;
    GameObject CurrentCircle;
    GameObject CurrentLine;
    GameObject CurrentTextBox;

    /// <summary>
    /// Parent object of the current line's points, created by CreateLineBase.
    /// </summary>
    GameObject ThisLineBase;

    [Header("Bools")]
    bool isScaling = false;
    /// <summary>
    /// Set every frame that drawing is allowed and cleared otherwise; ShapeScript reads it to
    /// refuse selection and dragging.
    /// </summary>
    public bool DrawMode = false;
    /// <summary>
    /// Switch for all drawing; once false, Update's reset clears every tool flag.
    /// </summary>
    public bool AllowDraw = false;

    [Header("Square-Tool")]
    public Transform SquareParent;
    public GameObject SquarePrefab;

    [Header("Circle-Tool")]
    public Transform CircleParent;
    public GameObject CirclePrefab;

    [Header("Line-Tool")]
    public Transform LineParent;
    public GameObject PointPrefab;
    public GameObject LineBasePrefab;
    public Color PointNormal;

    [Header("TextBox-Tool")]
    public Transform TextParent;
    public GameObject TextBoxPrefab;

    Vector3 initialPosition;
    Vector3 oppositeCorner;
    /// <summary>
    /// Signed size of the last stretch, checked on release to discard boxes with no width or
    /// height.
    /// </summary>
    float DistanceX;
    float DistanceY;
    [HideInInspector]
    public float AnchorFloat;

    [Header("")]
    public bool ishovering = false;
    public bool isdragging = false;

    [Header("")]
    public GameObject lastobject;

    [Header("")]
    public Sprite Aim;
    public Sprite Add;

    public void Start()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        grid = FindFirstObjectByType<GridManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        helperscript = FindFirstObjectByType<HelperTextScript>();
        panscript = FindFirstObjectByType<PanScript>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        actionManager = FindFirstObjectByType<ActionManager>();
    }

    /// <summary>
    /// Starts a new polyline: the base is spawned under LineParent and its controller becomes the
    /// target for added points.
    /// </summary>
    public void CreateLineBase()
    {
        ThisLineBase = Instantiate(LineBasePrefab, LineParent.transform.position, Quaternion.identity, LineParent.transform);
        lineCurrentLine = ThisLineBase.GetComponent<LineDrawController>();
    }

    /// <summary>
    /// Records the last created object with the action manager, once, then leaves draw mode.
    /// </summary>
    public void EndDraw()
    {
        if (lastobject != null)
            if (actionManager != null)
                actionManager.AddAction(lastobject, null);
        lastobject = null;
        DrawMode = false;
        // Clearing AllowDraw makes Update's reset clear every tool flag, and the next frame's else
        // branch hides the cursor.
        AllowDraw = false;
        toolbar.EditFocusExit();
    }

    /// <summary>
    /// Flips Label on each call.
    /// </summary>
    public void AddLabel()
    {
        if (Label == false)
            Label = true;
        else
            Label = false;
    }

    // Update is called once per frame
    public void Update()
    {
        // Entered only with a tool flag and AllowDraw set; the cursor is shown at the end of this
        // branch even when the pointer is off the canvas.
        if ((SquareTool || CircleTool || LineTool || TextBox) && AllowDraw) //during draw mode
        {
            DrawMode = true;
            // Presses outside the pen canvas are ignored, so no shape starts there.
            if (pencanvas.ishovering)
            {
                if (SquareTool)
                {
                    if (Input.GetMouseButtonDown(0)) //left draw down draw down
                    {
                        helperscript.HighlightPrompt(helperscript.LeftMouseButton, false);
                        initialPosition = grid.cursor.transform.localPosition;
                        CurrentSquare = Instantiate(SquarePrefab, initialPosition, Quaternion.identity, SquareParent.transform);

                        CurrentSquare.name = "Square";
                        isScaling = true;
                    }
                    if (Input.GetMouseButton(0) && isScaling) //left mouse draw down
                    {
                        oppositeCorner = grid.cursor.transform.localPosition;

                        // Calculate the scale factors for x and y based on the distance between the initial position and opposite corner
                        Vector3 scale = oppositeCorner - initialPosition;
                        // Centre sits halfway between the corners and size is the absolute span:
                        // pressing at (0,0) and dragging to (40,-20) gives centre (20,-10) and
                        // size 40 by 20, so dragging in any direction works.
                        CurrentSquare.transform.localPosition = initialPosition + scale / 2;

                        CurrentSquare.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
                        DistanceX = scale.x;
                        DistanceY = scale.y;
                    }
                    if (Input.GetMouseButtonUp(0) && isScaling) // if released
                    {
                        // A click without movement leaves a zero distance, so the square is
                        // destroyed while SquareTool and AllowDraw stay set for another try.
                        if (DistanceX == 0 || DistanceY == 0)
                        {
                            helperscript.UnHighlightAll();
                            Destroy(CurrentSquare);
                        }
                        else
                        {
                            lastobject = CurrentSquare;
                            isScaling = false;
                            // The cursor is hidden and SquareTool cleared so this tool is finished
                            // before EndDraw records the square.
                            grid.cursor.SetActive(false);
                            DrawMode = false;
                            SquareTool = false;
                            helperscript.UnHighlightAll();
                            EndDraw();
                        }
                    }
                }

                if (CircleTool)
                {
                    if (Input.GetMouseButtonDown(0)) //left draw down draw down
                    {
                        helperscript.HighlightPrompt(helperscript.LeftMouseButton, false);
                        initialPosition = grid.cursor.transform.localPosition;
                        CurrentCircle = Instantiate(CirclePrefab, initialPosition, Quaternion.identity, CircleParent.transform);

                        CurrentCircle.name = "Circle";
                        isScaling = true;
                    }
                    if (Input.GetMouseButton(0) && isScaling) //left mouse draw down
                    {
                        oppositeCorner = grid.cursor.transform.localPosition;

                        // Calculate the scale factors for x and y based on the distance between the initial position and opposite corner
                        Vector3 scale = oppositeCorner - initialPosition;
                        CurrentCircle.transform.localPosition = initialPosition + scale / 2;

                        CurrentCircle.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
                        DistanceX = scale.x;
                        DistanceY = scale.y;
                    }
                    if (Input.GetMouseButtonUp(0) && isScaling) // if released
                    {
                        helperscript.UnHighlightAll();
                        lastobject = CurrentCircle;
                        // Zero-size circles are destroyed, leaving CircleTool and AllowDraw set so
                        // another press can draw again.
                        if (DistanceX == 0 || DistanceY == 0)
                        {
                            Destroy(CurrentCircle);
                            Debug.Log("DestroyedPlot");
                        }
                        else
                        {
                            helperscript.UnHighlightAll();

                            isScaling = false;
                            grid.cursor.SetActive(false);
                            DrawMode = false;
                            CircleTool = false;
                            EndDraw();
                        }
                    }
                }

                if (LineTool)
                {
                    // Points are placed on mouse release, and not while the view is being panned.
                    if(Input.GetMouseButtonUp(0) && panscript.isPanning == false)
                    {
                        if (lineCurrentLine == null)
                        {
                            CreateLineBase();
                        }

                        // Spawned at the cursor's world position under the line base; the local z
                        // is then zeroed so every point lies in the base's plane.
                        GameObject NewPoint = Instantiate(PointPrefab, grid.cursor.transform.position, Quaternion.identity, ThisLineBase.transform);
                        NewPoint.name = "Point";
                        var position = NewPoint.transform.localPosition;
                        position.z = 0;
                        NewPoint.gameObject.transform.localPosition = position;
                        lineCurrentLine.AddPoint(NewPoint);

                        if (helperscript != null)
                        {
                            helperscript.AddHelpText(new KeyValuePair<Sprite, string>(helperscript.LeftMouseButton, "[Place Point]"),
                     new KeyValuePair<Sprite, string>(helperscript.RightMouseButton, "[Finish Loop]"));
                        }
                    }
                }
                
                if (TextBox)
                {
                    if (Input.GetMouseButtonDown(0)) //left draw down draw down
                    {
                        helperscript.HighlightPrompt(helperscript.LeftMouseButton, false);
                        initialPosition = grid.cursor.transform.localPosition;
                        CurrentTextBox = Instantiate(TextBoxPrefab, initialPosition, Quaternion.identity, TextParent.transform);

                        CurrentTextBox.name = "TextBox";
                        isScaling = true;
                    }
                    if (Input.GetMouseButton(0) && isScaling) //left mouse draw down
                    {
                        oppositeCorner = grid.cursor.transform.localPosition;

                        // Calculate the scale factors for x and y based on the distance between the initial position and opposite corner
                        Vector3 scale = oppositeCorner - initialPosition;
                        CurrentTextBox.transform.localPosition = initialPosition + scale / 2;

                        CurrentTextBox.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
                        DistanceX = scale.x;
                        DistanceY = scale.y;

                        // Border and placeholder margins are refreshed on every held frame so they
                        // follow the box's changing size.
                        CurrentTextBox.GetComponent<TextBoxScript>().border.SetActive(true);

                        CurrentTextBox.GetComponent<TextBoxScript>().PlaceHolderMargins();
                    }
                    if (Input.GetMouseButtonUp(0) && isScaling) // if released
                    {
                        // Unlike the square and circle, a zero-size text box ends drawing
                        // altogether, because EndDraw clears AllowDraw.
                        if (DistanceX == 0 || DistanceY == 0)
                        {
                            EndDraw();
                            Destroy(CurrentTextBox);
                            Debug.Log("Destroyed TextBox");
                        }
                        else
                        {
                            helperscript.UnHighlightAll();

                            isScaling = false;
                            grid.cursor.SetActive(false);
                            DrawMode = false;
                            TextBox = false;
                            lastobject = CurrentTextBox;

                            // Font size is set once the final size is known, and the box is then
                            // clicked from code so it becomes selected.
                            CurrentTextBox.gameObject.GetComponent<TextBoxScript>().SetTextFontsize();

                            //select the text box
                            CurrentTextBox.gameObject.GetComponent<TextBoxScript>().TextBoxClick();

                            //make highlight transparent
                            var button = CurrentTextBox.gameObject.GetComponent<Button>();
                            // Normal colour becomes fully transparent black, so the button shows
                            // no tint when idle.
                            var col = Color.black;
                            col.a = 0;
                            var cols = button.colors;
                            cols.normalColor = col;
                            button.colors = cols;

                            EndDraw();
                        }
                    }
                }
            }

            if(!grid.cursor.activeSelf)
            {
                grid.cursor.SetActive(true);
            }
        }
        else // end draw mode
        {
            DrawMode = false;

            if (grid.cursor.activeSelf)
            {
                grid.cursor.SetActive(false);
            }
        }

        // Runs after the drawing branch in the same frame, so a tool that EndDraw just ended is
        // cleared here at once.
        if (AllowDraw == false)
        {
            DrawMode = false;
            SquareTool = false;
            CircleTool = false;
            LineTool = false;
            TextBox = false;
        }

        // Return acts only while DrawMode is set, which needs AllowDraw and a tool flag in this
        // frame.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (DrawMode == true) // end draw
            {
                if (helperscript != null)
                {
                    helperscript.ClearHelpTexts();
                }

                EndDraw();
                toolbar.EditFocusExit();
                // LineTool is still set here because the reset above ran before EndDraw cleared
                // AllowDraw. Setting the controller's active field to false and dropping it makes
                // the next line start on a new base.
                if(LineTool)
                {
                    LineTool = false;
                    if(lineCurrentLine != null)
                    {
                        lineCurrentLine.active = false;
                        lineCurrentLine = null;
                    }
                }
            }
        }
    }
}
