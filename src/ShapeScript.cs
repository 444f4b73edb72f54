/*
 * Drives one drawn shape on the pen canvas: it looks up the scene's managers once in Start, then
 * handles selection, deletion, dragging and the shape's outline and infill colours. Selection is
 * shared state. Select claims panScript.InteractingObj, shows the scale handles and hands the
 * shape to the shape editor. Deselect undoes that, and it runs on every canvas left click through
 * the event subscribed in Start. A drag runs from Drag to NoDrag, and in between Update moves the
 * shape by however far the grid cursor moved; both selecting and dragging are refused while
 * ShapeTool reports draw mode. Colour methods work on the child Images under Outline when it is
 * set, otherwise on the shape's own Image and any Outline effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShapeScript : MonoBehaviour
{
    [Header("")]
    public string code;
    // other references
    GridManager grid;
    CursorManager cursorManager;
    DimensionTool dimtool;
    SelectionManager selectionManager;
    PanScript panScript;
    ObjectSelectManager objectSelectManager;
    /// <summary>
    /// Cached outline visibility, refreshed by IsOutLine and SetOutLine; SetOutLineColourFromHex
    /// does nothing while it is false.
    /// </summary>
    bool isoutline = true;

    /// <summary>
    /// True between Drag and NoDrag; while set, Update moves the shape with the grid cursor.
    /// </summary>
    bool Dragging;
    HelperTextScript helperText;
    ActionManager actionManager;
    RotationScript rotateScript;
    ScalePointScaler scalePointScaler;
    PenCanvas canvas;

    // UI
    [Header("")]
    public Image Infil;

    //scaling
    [Header("")]
    public GameObject ScalePoints;
    [Header("ScalePoints")]
    public RectTransform TopLeft;
    public RectTransform Top;
    public RectTransform TopRight;
    public RectTransform Right;
    public RectTransform BottomRight;
    public RectTransform Bottom;
    public RectTransform BottomLeft;
    public RectTransform Left;

    //outline
    bool selected;

    // position delta
    [Header("")]
    public bool PlotDrawMode;
    [Header("")]
    public Vector3 PreviousPosition;

    //Outline
    [Header("")]
    public Transform Outline;

    //ShapeEditor
    ShapeTool ShapeTool;
    /// <summary>
    /// Grid cursor position at the previous drag frame, so each Update moves the shape only by the
    /// change since then.
    /// </summary>
    Vector3 DragPoint;
    Toolbar toolbar;
    ShapeEditorScript ShapeEditor;
    MenuManager MenuManager;

    // outline
    GameObject OuterLine;

    /// <summary>
    /// Pivot restored on release; Drag sets the same centre pivot, so the pivot stays centred
    /// through a drag.
    /// </summary>
    Vector2 OriginalPivot = new Vector2(.5f, .5f);
    RectTransform recttransform;
    /// <summary>
    /// Number of characters GenerateRandomString produces.
    /// </summary>
    int codelength = 25;

    /// <summary>
    /// Each manager is looked up once here, so they must already exist in the scene when the shape
    /// starts; most methods then use panScript, dimtool and ShapeTool without checking for null.
    /// </summary>
    public void Start()
    {
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
        panScript = FindFirstObjectByType<PanScript>();
        dimtool = FindFirstObjectByType<DimensionTool>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        recttransform = gameObject.GetComponent<RectTransform>();
        grid = FindFirstObjectByType<GridManager>();
        ShapeTool = FindFirstObjectByType<ShapeTool>();
        toolbar = FindFirstObjectByType<Toolbar>();
        ShapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        MenuManager = FindFirstObjectByType<MenuManager>();
        helperText = FindFirstObjectByType<HelperTextScript>();
        actionManager = FindFirstObjectByType<ActionManager>();
        scalePointScaler = GetComponent<ScalePointScaler>();
        canvas = FindFirstObjectByType<PenCanvas>();
        // Every left click on the canvas deselects this shape; OnDestroy removes the handler.
        canvas.OnPenCanvasLeftClickEvent += Deselect;
        rotateScript = GetComponent<RotationScript>();

        // Handles start hidden and appear only once the shape is selected.
        if(ScalePoints != null)
        {
            ScalePoints.SetActive(false);
        }
        initialRotation = transform.rotation;
        // Starts at the spawn position and is overwritten at the start of every drag.
        PreviousPosition = transform.localPosition;
        if (code == string.Empty)
        {
            code = GenerateRandomString();
        }
    }

    Quaternion initialRotation;
    Vector3 initialPosition;

    public void Update()
    {
        //keep point sizes constant
        if(ScalePoints != null)
        if(ScalePoints.gameObject.activeSelf)
        {
            // Handle size follows the pan zoom: with CurrentZoom at 200 the factor is 2 and every
            // handle becomes 5 by 5 units; at 100 each is 2.5 by 2.5.
            float zoomfactor = panScript.CurrentZoom / 100;
            float fixedSize = 2.5f;
            TopLeft.sizeDelta = new Vector2(fixedSize * zoomfactor,fixedSize * zoomfactor);
            Top.sizeDelta = new Vector2(fixedSize * zoomfactor, fixedSize * zoomfactor);
            TopRight.sizeDelta = new Vector2(fixedSize * zoomfactor, fixedSize * zoomfactor);
            Right.sizeDelta = new Vector2(fixedSize * zoomfactor, fixedSize * zoomfactor);
            BottomRight.sizeDelta = new Vector2(fixedSize * zoomfactor, fixedSize * zoomfactor);
            Bottom.sizeDelta = new Vector2(fixedSize * zoomfactor, fixedSize * zoomfactor);
            BottomLeft.sizeDelta = new Vector2(fixedSize * zoomfactor, fixedSize * zoomfactor);
            Left.sizeDelta = new Vector2(fixedSize * zoomfactor, fixedSize * zoomfactor);
        }

        // Delete key, unless it is editing the colour picker's hex text
        if (Input.GetKeyDown(KeyCode.Delete) && selected && !ShapeEditor.ColourPicker.hexInputField.isFocused)
        {
            // Destroying the object runs OnDestroy, which deselects it and removes the canvas
            // click handler.
            Destroy(gameObject);
        }

        if (Dragging)
        {
            // Moves by the cursor's change rather than snapping to it, so the grab offset is kept:
            // if the cursor goes from (10,0) to (14,3) the shape shifts by (4,3) and DragPoint
            // becomes (14,3).
            var diff = grid.cursor.transform.localPosition - DragPoint;
            transform.localPosition += diff;
            DragPoint = grid.cursor.transform.localPosition;
        }
    }

    /// <summary>
    /// Acts only while the dimension tool is on, passing the clicked point to it; otherwise the
    /// call does nothing.
    /// </summary>
    public void SelectPoint(GameObject point)
    {
        //if dimenstion tool send to dim add
        if (dimtool.isDimensionTool)
        {
            dimtool.AddDimension(point);
            return;
        }
    }

    /// <summary>
    /// Starts a move only with the select tool on and no shape being drawn; it records the start
    /// position, claims panScript.InteractingObj and takes the cursor's current position as the
    /// first DragPoint. Rotation, help text and the shape editor are hidden during the move.
    /// </summary>
    public void Drag()
    {
        if (selectionManager.is_selecttool && !ShapeTool.DrawMode)
        {
            panScript.InteractingObj = gameObject;
            PreviousPosition = transform.localPosition;
            Dragging = true;
            cursorManager.Move();
            DragPoint = grid.cursor.transform.localPosition;
            gameObject.GetComponent<RectTransform>().pivot = new Vector2(.5f, .5f);
            rotateScript.DisableRotate();
            helperText.ClearHelpTexts();
            ShapeEditor.HideShapeEditor();
        }
    }

    /// <summary>
    /// Runs even if no drag started, and it releases panScript.InteractingObj only when this shape
    /// holds it, so a release never clears another object's claim.
    /// </summary>
    public void NoDrag() //when mouse released
    {
        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }

        Dragging = false;
        recttransform.pivot = OriginalPivot;
        cursorManager.Default();
    }

    /// <summary>
    /// Selection is refused while measuring, drawing a shape or drawing lines, and otherwise needs
    /// the select tool; it then targets the object select manager, shows handles and asks
    /// MenuManager to deselect every other object.
    /// </summary>
    public void Select()
    {
        //block select if a tool is selected or linedraw is in progress
        if (dimtool.isDimensionTool || ShapeTool.DrawMode || toolbar.linemode)
        {
            return;
        }

        if (selectionManager != null)
            if (selectionManager.is_selecttool)
            {
                panScript.InteractingObj = gameObject;
                objectSelectManager.SetTarget(gameObject);
                if (ScalePoints != null)
                {
                    ScalePoints.SetActive(true);
                }
                selected = true;
                // Objects tagged Asset are selected but not sent to the shape editor.
                if (ShapeEditor != null && transform.gameObject.tag != "Asset")
                {
                    ShapeEditor.SendShape(gameObject);
                }
                if (MenuManager != null)
                {
                    MenuManager.DeselectObjectsExcept(gameObject);
                }

                if (helperText != null)
                {
                    helperText.AddHelpText(new KeyValuePair<Sprite, string>(helperText.DeleteKey, "[Delete]"),
                         new KeyValuePair<Sprite, string>(helperText.Duplicate, "[Duplicate]"));
                }
            }
    }

    /// <summary>
    /// Acts only on a selected shape, so the canvas click event can call it on every shape at once.
    /// The shape editor stays open while ShapeTool.ishovering is set, which Hover sets when the
    /// pointer enters any shape.
    /// </summary>
    public void Deselect()
    {
        if (selected)
        {
            if (ShapeEditor != null)
                if (!ShapeTool.ishovering)
                {
                    ShapeEditor.HideShapeEditor();
                }

            if (panScript.InteractingObj == gameObject)
            {
                panScript.InteractingObj = null;
            }
            if (ScalePoints != null)
            {
                ScalePoints.SetActive(false);
            }
            selected = false;
            if (helperText != null)
                if (!selected)
                {
                    helperText.ClearHelpTexts();
                }
        }
    }

    /// <summary>
    /// Sets the shared ShapeTool.ishovering flag for any shape. It adds the select and move hint
    /// only for an unselected shape, with the select tool on and nothing being drawn.
    /// </summary>
    public void Hover()
    {
        if (dimtool.isDimensionTool)
        {
            return;
        }
        ShapeTool.ishovering = true;
        if (selectionManager != null)
            if (selectionManager.is_selecttool)
                if (helperText != null)
                    if (!selected && !ShapeTool.DrawMode)
                    {
                        helperText.AddHelpText(new KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "[Select] / [Move]"));
                    }
    }

    /// <summary>
    /// Clears the shared hover flag; for an unselected shape it either clears the hints or, if the
    /// pointer is still over the canvas, restores the canvas's own hints.
    /// </summary>
    public void HoverExit()
    {
        ShapeTool.ishovering = false;
        if (helperText != null)
            if (!selected && !ShapeTool.DrawMode)
            {
                if (!canvas.ishovering)
                {
                    helperText.ClearHelpTexts();
                }
                else
                {
                    canvas.SetHelpTexts();
                }
            }
    }

    /// <summary>
    /// Deselecting first releases InteractingObj and hides the editor and hints; unsubscribing
    /// stops the canvas event from calling into a destroyed shape.
    /// </summary>
    private void OnDestroy()
    {
        Deselect();
        if (canvas != null)
        {
            canvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }

    /// <summary>
    /// Reads only the first outline child's colour, which works because SetOutLineColour gives
    /// every child the same colour.
    /// </summary>
    public Color GetOutLineColor()
    {
        Color col;

        if (Outline != null)
        {
            col = Outline.GetChild(0).gameObject.GetComponent<Image>().color;
        }
        else
        {
            col = gameObject.GetComponent<Image>().color;
        }

        return col;
    }

    /// <summary>
    /// Without an Outline transform the shape's own Image is the outline, and an Outline effect
    /// component, if present, gets the same colour.
    /// </summary>
    public void SetOutLineColour(Color col)
    {
        if (Outline != null)
        {
            foreach (Transform line in Outline.transform)
            {
                line.gameObject.GetComponent<Image>().color = col;
            }
        }
        else
        {
            //shape outline colour
            gameObject.GetComponent<Image>().color = col;
            if (gameObject.GetComponent<Outline>() != null)
            {
                gameObject.GetComponent<Outline>().effectColor = col;
            }
        }
    }

    /// <summary>
    /// Returns white when there is no infill Image.
    /// </summary>
    public Color GetInfilColour()
    {
        Color col = Color.white;

        if (Infil != null)
        {
            col = Infil.color;
        }

        return col;
    }


    public void SetInfilColor(Color col)
    {
        if (Infil != null)
        {
            //shape infil colour
            Infil.color = col;
        }
    }

    /// <summary>
    /// Visibility is the Outline transform's active state when set, otherwise whether the shape's
    /// own Image is enabled; the result is also cached in isoutline.
    /// </summary>
    public bool IsOutLine()
    {
        if (Outline != null)
        {
            if (Outline.gameObject.activeSelf == true)
            {
                isoutline = true;
                return true;
            }
            else
            {
                isoutline = false;
                return false;
            }
        }
        else if (gameObject.GetComponent<Image>().enabled)
        {
            isoutline = true;
            return true;
        }
        else
        {
            isoutline = false;
            return false;
        }
    }

    /// <summary>
    /// Same source as GetOutLineColor, given as six RGB hex digits with no leading # and no alpha,
    /// for example FF0000 for red.
    /// </summary>
    public string GetOutLineColourAsHex()
    {        
        if(Outline != null)
        return ColorUtility.ToHtmlStringRGB(Outline.GetChild(0).gameObject.GetComponent<Image>().color);
        else
        {
            return ColorUtility.ToHtmlStringRGB(gameObject.GetComponent<Image>().color);
        }
    }

    /// <summary>
    /// Gives an empty string when there is no infill Image.
    /// </summary>
    public string GetInfilColourAsHex()
    {
        string hex = "";
        if (Infil != null)
        {
            hex = ColorUtility.ToHtmlStringRGB(Infil.color);
        }

        return hex;
    }

    /// <summary>
    /// With an Outline transform only that object is shown or hidden; otherwise the shape's Image
    /// and any Outline effect are enabled or disabled together.
    /// </summary>
    public void SetOutLine(bool _isoutline)
    {
        if (_isoutline == true)
        {
            if(Outline != null)
            {
                isoutline = true;
                Outline.gameObject.SetActive(true);
                return;
            }
            isoutline = true;
            gameObject.GetComponent<Image>().enabled = true;

            if (gameObject.GetComponent<Outline>() != null)
            {
                gameObject.GetComponent<Outline>().enabled = true;
            }
        }
        else
        {
            if(Outline != null)
            {
                isoutline = false;
                Outline.gameObject.SetActive(false);
                return;
            }
            isoutline = false;
            gameObject.GetComponent<Image>().enabled = false;

            if (gameObject.GetComponent<Outline>() != null)
            {
                gameObject.GetComponent<Outline>().enabled = false;
            }
        }
    }

    /// <summary>
    /// The hex arrives without #, so one is prepended: FF8000 becomes #FF8000 and parses to orange.
    /// Nothing changes while isoutline is false, and a string that fails to parse is only logged.
    /// </summary>
    public void SetOutLineColourFromHex(string hexcode)
    {
        if (isoutline == true)
        {
            string htmlstringhash = "#" + hexcode;
            Color col;
            if (ColorUtility.TryParseHtmlString(htmlstringhash, out col))
            {
                if (Outline != null)
                {
                    foreach (Transform line in Outline.transform)
                    {
                        line.gameObject.GetComponent<Image>().color = col;
                    }
                }
                else
                {
                    //shape outline colour
                    gameObject.GetComponent<Image>().color = col;
                    if (gameObject.GetComponent<Outline>() != null)
                    {
                        gameObject.GetComponent<Outline>().effectColor = col;
                    }
                }
            }
            else
            {
                Debug.LogError("Invalid HEX color code: " + htmlstringhash);
            }
        }
    }

    /// <summary>
    /// Needs an infill Image; the # is prepended as for the outline, and an invalid string is
    /// logged without changing the colour.
    /// </summary>
    public void SetInfilColourFromHex(string hexcode)
    {
        if (Infil != null)
        {
            string htmlstringhash = "#" + hexcode;
            Color col;
            if (ColorUtility.TryParseHtmlString(htmlstringhash, out col))
            {
                //shape infil colour
                Infil.color = col;

            }
            else
            {
                Debug.LogError("Invalid HEX color code: " + htmlstringhash);
            }
        }
    }

    /// <summary>
    /// Each of the codelength characters is picked by a random index into the 62 letters and
    /// digits.
    /// </summary>
    private string GenerateRandomString()
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        char[] stringChars = new char[codelength];
        // A new generator per call, seeded from a new Guid rather than the clock, so shapes created
        // together still get different codes.
        System.Random random = new System.Random(System.Guid.NewGuid().GetHashCode());

        for (int i = 0; i < codelength; i++)
        {
            stringChars[i] = chars[random.Next(chars.Length)];
        }

        return new string(stringChars);
    }
}
