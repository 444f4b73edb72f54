/*
 * Controls one road piece on the canvas: selecting it, hover help text, moving it with the grid
 * cursor, deleting it with the Delete key, and sizing its handles to the zoom. Select, Deselect,
 * Drag, NoDrag, Hover and HoverExit set the selected and Dragging flags that Update reads each
 * frame. RoadTool.RoadObj is shared with RoadTool: Drag sets it so RoadTool.UnSnapRoad can act on
 * this road, and NoDrag clears it after unsnapping. While the road is snapped and not being moved,
 * moving the cursor more than 40 units away from it asks RoadTool to unsnap.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoadScript : MonoBehaviour
{
    [Header("")]
    public string code;
    /// <summary>
    /// Number of characters GenerateRandomString writes into code.
    /// </summary>
    int codelength = 25;

    // Components
    GridManager grid;
    DimensionTool dimtool;
    SelectionManager selectionManager;
    PanScript panScript;
    ObjectSelectManager objectSelectManager;
    HelperTextScript helperTextScript;
    RoadTool roadTool;
    RotationScript rotateScript;
    PenCanvas canvas;

    [Header("")]
    public GameObject ScalePoints;
    public GameObject Outline;

    [Header("ScalePoints")]
    public RectTransform Right;
    public RectTransform Left;

    [Header("")]
    public Transform SnapPoint;

    /// <summary>
    /// Set by Select and cleared by Deselect; Update only honours the Delete key while it is true,
    /// and Hover shows its help text only while it is false.
    /// </summary>
    public bool selected;

    /// <summary>
    /// While true, Update moves the road by the cursor's movement each frame. Drag sets it, and so
    /// does RoadTool.UnSnapRoad when no road is being placed; NoDrag clears it.
    /// </summary>
    public bool Dragging;

    [Header("")]
    public bool PlotDrawMode;

    ShapeTool shapeTool;

    /// <summary>
    /// Cursor local position from the previous frame of a drag, so Update applies only the change
    /// and the road keeps its offset from the cursor instead of jumping onto it.
    /// </summary>
    Vector3 DragPoint;

    private Toolbar toolbar;
    private MenuManager MenuManager;
    public GameObject MovePrompt;

    [Header("")]
    public bool isRotating;

    /// <summary>
    /// True while this road is joined to another through a snap point; RoadTool.UnSnapRoad and
    /// NoDrag clear it.
    /// </summary>
    [Header("")]
    public bool isSnapped;

    public System.Collections.Generic.List<SnapPointScript> SnapPoints;
    [Header("")]
    public System.Collections.Generic.List<GameObject> RoadGraphics;

    private GameObject OuterLine;

    private RectTransform recttransform;
    /// <summary>
    /// Centre pivot that NoDrag puts back once a drag ends.
    /// </summary>
    Vector2 OriginalPivot = new Vector2(0.5f, 0.5f);
    private Quaternion initialRotation;
    public void Start()
    {
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
        panScript = FindFirstObjectByType<PanScript>();
        dimtool = FindFirstObjectByType<DimensionTool>();
        recttransform = gameObject.GetComponent<RectTransform>();

        grid = FindFirstObjectByType<GridManager>();
        shapeTool = FindFirstObjectByType<ShapeTool>();
        toolbar = FindFirstObjectByType<Toolbar>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        MenuManager = FindFirstObjectByType<MenuManager>();
        helperTextScript = FindFirstObjectByType<HelperTextScript>();
        roadTool = FindFirstObjectByType<RoadTool>();
        canvas = FindFirstObjectByType<PenCanvas>();
        rotateScript = GetComponent<RotationScript>();

        // Scale handles stay hidden until Select shows them.
        if (ScalePoints != null)
        {
            ScalePoints.SetActive(false);
        }
        initialRotation = transform.rotation;

        // A code already set on the object is kept; only an empty code is replaced with a new
        // random one.
        if (code == string.Empty)
        {
            code = GenerateRandomString();
        }

        // The move prompt stays hidden until the road is selected.
        MovePrompt.SetActive(false);
    }

    // OnMouseDrag equivalent
    public void Drag()
    {
        // Drag has no effect while a new road is being placed. Setting roadTool.RoadObj lets
        // RoadTool.UnSnapRoad act on this road.
        if (selectionManager.is_selecttool && !roadTool.isPlacingRoad)
        {
            roadTool.RoadObj = this.gameObject;

            // A drag starts only while the left button is held and no shape is being drawn; the
            // cursor position at this moment becomes the first DragPoint.
            if (Input.GetMouseButton(0) && !shapeTool.DrawMode)
            {
                Dragging = true;
                DragPoint = grid.cursor.transform.localPosition;
                gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
                // NoDrag and Deselect clear this only if it still points at this road, so another
                // object's claim on PanScript is not lost.
                panScript.InteractingObj = gameObject;
                // Rotation stays off while dragging and is turned back on by the next Select.
                rotateScript.DisableRotate();
                helperTextScript.ClearHelpTexts();
            }
        }
    }


    public void NoDrag()
    {
        if (panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }

        // UnSnapRoad acts on roadTool.RoadObj, so it has to run before RoadObj is cleared at the end of
        // this method.
        if (isSnapped)
        {
            roadTool.UnSnapRoad(false);
            isSnapped = false;
        }

        Dragging = false;
        recttransform.pivot = OriginalPivot;
        roadTool.RoadObj = null;
    }

    // OnMouseDown equivalent
    public void Select()
    {
        // A click selects only under the select tool, outside shape draw mode and line mode, and
        // while no new road is being placed; otherwise nothing changes.
        if (selectionManager != null && !shapeTool.DrawMode && !toolbar.linemode && selectionManager.is_selecttool && !roadTool.isPlacingRoad)
        {
            panScript.InteractingObj = gameObject;

            if (ScalePoints != null)
            {
                ScalePoints.SetActive(true);
            }

            objectSelectManager.SetTarget(gameObject);
            selected = true;

            if (MenuManager != null)
            {
                // Other objects are deselected through MenuManager so that only this road stays
                // selected.
                MenuManager.DeselectObjectsExcept(this.gameObject);
            }

            Outline.gameObject.SetActive(true);

            if (helperTextScript != null)
            {
                helperTextScript.AddHelpText(
                        new KeyValuePair<Sprite, string>(helperTextScript.DeleteKey, "[Delete Road]"),
                        new KeyValuePair<Sprite, string>(helperTextScript.Duplicate, "[Duplicate Road]"));
            }

            rotateScript.EnableRotate();

            MovePrompt.SetActive(true);
        }
    }


    // OnMouseUp equivalent
    public void Deselect()
    {
        // Does nothing unless the road is selected, so when OnDestroy calls it on an unselected
        // road, PanScript and the help texts are left as they are.
        if (selected)
        {
            if (panScript.InteractingObj == this.gameObject)
            {
                panScript.InteractingObj = null;
            }

            if (ScalePoints != null)
            {
                ScalePoints.SetActive(false);
            }

            selected = false;
            Outline.gameObject.SetActive(false);

            if (helperTextScript != null)
            {
                helperTextScript.ClearHelpTexts();
            }

            rotateScript.DisableRotate();
            MovePrompt.SetActive(false);
        }
    }

    public void Hover()
    {
        if (selectionManager != null)
        {
            // Hover help appears only for an unselected road under the select tool while no road
            // is being placed.
            if (!roadTool.isPlacingRoad && selectionManager.is_selecttool && helperTextScript != null && !selected && !roadTool.isPlacingRoad)
            {
                helperTextScript.AddHelpText(
                          new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "[Select] / [Move]"));
            }

        }
    }

    public void HoverExit()
    {
        if (helperTextScript != null && !selected && !roadTool.isPlacingRoad)
        {
            // If the pointer moves onto the pen canvas, the canvas's own help texts are restored
            // instead of clearing them.
            if (!canvas.ishovering)
            {
                helperTextScript.ClearHelpTexts();
            }
            else
            {
                canvas.SetHelpTexts();
            }
        }
    }

    // Frame update
    public void Update()
    {
        if (ScalePoints != null && ScalePoints.gameObject.activeSelf)
        {
            // Handle size grows in step with zoom: a CurrentZoom of 200 gives a factor of 2 and
            // handles 5 by 5 units.
            float zoomFactor = panScript.CurrentZoom / 100;
            float handleSize = 2.5f;
            Right.sizeDelta = new Vector2(handleSize * zoomFactor, handleSize * zoomFactor);
            Left.sizeDelta = new Vector2(handleSize * zoomFactor, handleSize * zoomFactor);
        }

        // Destroying the road runs OnDestroy, which calls Deselect to release PanScript and clear
        // the help texts.
        if (Input.GetKeyDown(KeyCode.Delete) && selected)
        {
            Destroy(this.gameObject);
        }

        if (Dragging)
        {
            // Example: the cursor moves from (10,0) to (14,3), so the road shifts by (4,3) and
            // DragPoint becomes (14,3) for the next frame.
            Vector3 cursorDelta = grid.cursor.transform.localPosition - DragPoint;
            this.transform.localPosition += cursorDelta;
            DragPoint = grid.cursor.transform.localPosition;
        }

        if (!Dragging && !roadTool.isPlacingRoad && isSnapped)
        {
            Vector3 distance = grid.cursor.transform.localPosition - this.transform.localPosition;
            // Only x and y count, because the cast to Vector2 drops z.
            float distanceMagnitude = ((Vector2)distance).magnitude;

            // The limit is 40 units: a cursor 30 units away keeps the snap, while 45 units away
            // calls RoadTool.UnSnapRoad, which acts on whatever roadTool.RoadObj holds.
            if (distanceMagnitude > 8f * 5f)
            {
                roadTool.UnSnapRoad(true);
            }
        }
    }

    /// <summary>
    /// A new System.Random is created on each call, seeded from a new Guid rather than the clock, so
    /// roads started within the same clock tick still get different codes.
    /// </summary>
    private string GenerateRandomString()
    {
        char[] chars = new char[codelength];
        System.Random random = new System.Random(System.Guid.NewGuid().GetHashCode());

        for (int i = 0; i < codelength; i++)
        {
            // Each character is drawn with random.Next(62), an index from 0 to 61 into the 62
            // letters and digits.
            chars[i] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789"[random.Next("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789".Length)];
        }

        return new string(chars);
    }
    /// <summary>
    /// Calling Deselect here keeps a road deleted while selected from leaving PanScript pointing at
    /// it or its help texts on screen.
    /// </summary>
    private void OnDestroy()
    {
        Deselect();
    }
}
