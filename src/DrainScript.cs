/*
 * Controls one placed drainage channel on the canvas. When selected, it shows eight scale handles
 * sized to the zoom, and Delete removes it together with its chamber. While dragged, it follows
 * the grid cursor under square snapping. Drag and NoDrag form a pair: Drag claims the pan script's
 * InteractingObj, centres the pivot and disables chamber rotation, and NoDrag restores the saved
 * pivot, the cursor and the snap mode. Select, Deselect and the hover handlers share
 * InteractingObj and the help prompts, and ConnectDrain starts a storm drain from a chamber
 * through the drainage tool.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DrainScript : MonoBehaviour
{
    private GridManager grid;
    private CursorManager cursorManager;
    private DimensionTool dimtool;
    private SelectionManager selectionManager;
    private PanScript panScript;
    private DrainageTool draintool;
    private ShapeTool shapetool;
    private MenuManager MenuManager;
    private DrainageFeature drainFeatureTool;
    private HelperTextScript helpPrompt;
    private bool Dragging;

    [Header("")]
    public GameObject ScalePoints;

    [Header("")]
    public GameObject Point;

    [Header("ScalePoints")]
    public RectTransform TopLeft;

    public RectTransform Top;
    public RectTransform TopRight;
    public RectTransform Right;
    public RectTransform BottomRight;
    public RectTransform Bottom;
    public RectTransform BottomLeft;
    public RectTransform Left;

    [Header("")]
    public ChamberProperties Dot;

    [Header("")]
    public bool selected;

    public bool hovering;
    private ShapeTool PlotTool;
    private Vector3 DragPoint;
    private Toolbar toolbar;
    private RectTransform recttransform;
    private Vector2 OriginalPivot;
    public MoveObject moveobj;
    private Vector3 PreviousPosition;

    public void Start()
    {
        panScript = FindFirstObjectByType<PanScript>();
        dimtool = FindFirstObjectByType<DimensionTool>();
        cursorManager = FindFirstObjectByType<CursorManager>();

        recttransform = gameObject.GetComponent<RectTransform>();
        // Saved so NoDrag can put back the prefab's own pivot after Drag centres it.
        OriginalPivot = recttransform.pivot;

        grid = FindFirstObjectByType<GridManager>();
        ScalePoints.SetActive(false);
        PlotTool = FindFirstObjectByType<ShapeTool>();
        toolbar = FindFirstObjectByType<Toolbar>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        draintool = FindFirstObjectByType<DrainageTool>();
        MenuManager = FindFirstObjectByType<MenuManager>();
        drainFeatureTool = FindFirstObjectByType<DrainageFeature>();
        helpPrompt = FindFirstObjectByType<HelperTextScript>();
        shapetool = FindFirstObjectByType<ShapeTool>();

        PreviousPosition = transform.localPosition;
        // Setting the world rotation to zero undoes any rotation the chamber inherits from this
        // object.
        if (Dot != null) { Dot.transform.rotation = Quaternion.Euler(Vector3.zero); }
    }

    public void Update()
    {
        if (ScalePoints.activeSelf)
        {
            float zoom = panScript.CurrentZoom;

            // Zoom in and out.
            float widthScale = (zoom / 100);
            float heightScale = (zoom / 100);

            // Each handle is 2.5 times zoom / 100 on both axes, so zoom 100 gives 2.5 by 2.5 and
            // zoom 40 gives 1 by 1; this is recomputed only while the handles show.
            float DefaultWidth = 2.5f;
            float DefaultHeight = 2.5f;

            TopLeft.sizeDelta = new Vector2(DefaultWidth * widthScale, DefaultHeight * heightScale);
            Top.sizeDelta = new Vector2(DefaultWidth * widthScale, DefaultHeight * heightScale);
            TopRight.sizeDelta = new Vector2(DefaultWidth * widthScale, DefaultHeight * heightScale);
            Right.sizeDelta = new Vector2(DefaultWidth * widthScale, DefaultHeight * heightScale);
            BottomRight.sizeDelta = new Vector2(DefaultWidth * widthScale, DefaultHeight * heightScale);
            Bottom.sizeDelta = new Vector2(DefaultWidth * widthScale, DefaultHeight * heightScale);
            BottomLeft.sizeDelta = new Vector2(DefaultWidth * widthScale, DefaultHeight * heightScale);
            Left.sizeDelta = new Vector2(DefaultWidth * widthScale, DefaultHeight * heightScale);
        }

        // Delete acts only on the selected channel: the chamber is deselected,
        // DeleteChamber(false) runs, and then this object is destroyed.
        if (Input.GetKeyDown(KeyCode.Delete) && selected)
        {
            Dot.isSelected = false;
            Dot.DeleteChamber(false);
            Destroy(gameObject);
        }

        if (Dragging)
        {
            // While dragging, the object takes the cursor's local position every frame, and Drag
            // has switched to square snapping so it lands on squares.
            transform.localPosition = grid.cursor.transform.localPosition;
        }
    }

    public void SelectPoint(GameObject point)
    {
        if (dimtool.isDimensionTool)
        {
            dimtool.AddDimension(point);
        }
    }

    public void Drag()
    {
        // Dragging starts only with the select tool active, no shape being drawn and no edit
        // prompt open.
        if (selectionManager.is_selecttool && !PlotTool.DrawMode && !toolbar.EditPrompt.activeSelf)
        {
            grid.SnapToSquareMode();
            panScript.InteractingObj = gameObject;

            PreviousPosition = transform.localPosition;

            Dragging = true;
            cursorManager.Move();
            DragPoint = grid.cursor.transform.localPosition;

            // Change pivot.
            recttransform.pivot = new Vector2(0.5f, 0.5f);

            Dot.DisableRotate();
            helpPrompt.ClearHelpTexts();
        }
    }

    public void NoDrag()
    {
        // InteractingObj is cleared only if this object still holds it, so a claim by another
        // object survives.
        if (panScript.InteractingObj == gameObject) { panScript.InteractingObj = null; }
        Dragging = false;

        // Undoes the centred pivot that Drag set.
        recttransform.pivot = OriginalPivot;

        cursorManager.Default();
        grid.DefaultSnapMode();
    }

    public void Select()
    {
        panScript.InteractingObj = gameObject;
        selected = true;
        ScalePoints.SetActive(true);
        helpPrompt.AddHelpText(
            new KeyValuePair<Sprite, string>(helpPrompt.DeleteKey, "[Delete Aco]")
            );
        // Selecting the channel also selects its chamber and resets the chamber's world rotation
        // to zero.
        Dot.ChamberSelect();
        Dot.transform.rotation = Quaternion.Euler(Vector3.zero);
    }

    public void Deselect()
    {
        // Deselect does nothing while the chamber is still selected, so the handles and the
        // selection stay until Dot.isSelected is cleared.
        if (selected && !Dot.isSelected)
        {
            if (panScript.InteractingObj == gameObject) { panScript.InteractingObj = null; }
            ScalePoints.SetActive(false);
            selected = false;
        }
    }

    public void Hover()
    {
        hovering = true;
        // The select/move hint shows only for an idle channel that is neither selected nor being
        // dragged.
        if (!selected && !Dragging)
        {
            helpPrompt.AddHelpText(
                new KeyValuePair<Sprite, string>(helpPrompt.LeftMouseButton, "[Select] / [Move]")
                );
        }
    }

    public void HoverExit()
    {
        hovering = false;
        // While selected, the help text is kept, leaving the Delete hint that Select added.
        if (!selected)
        {
            helpPrompt.ClearHelpTexts();
        }
    }

    public void ConnectDrain(ChamberProperties point)
    {
        // Can't create drain if interacting with some random object.
        if (!moveobj.isDragging && !drainFeatureTool.isPlacingObject)
        {
            // A drain may start only from a chamber with no line or with a line of exactly one
            // dot, not from a chamber already in a line of two or more dots.
            if (point.line == null || point.line.dots.Count == 1)
            {
                // Edit focus comes first; then the storm drain starts from this chamber, which
                // also becomes the drainage tool's current dot.
                toolbar.EditFocus();
                draintool.StartStormDrain(point);
                draintool.currentDot = point.gameObject;
            }
        }
    }

    public void CreateLine()
    {
        if (Point != null)
        {
            // Point is this script's own Inspector field, not an argument; its ChamberProperties
            // goes to the drainage tool's CreateLine.
            draintool.CreateLine(Point.GetComponent<ChamberProperties>());
        }
    }
}
