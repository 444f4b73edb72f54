/*
 * Lets the user measure between two points of the drawing. ShowAllPoints makes every plot, shape
 * and line point clickable in red, and each click is passed to AddDimension. The second distinct
 * position makes CreateDimension build a "Dimension" object under DimensionParent, holding two
 * brackets offset to one side, a thin line between them and a draggable label kept inside an
 * invisible Area box, all stored on its DimensionScript. dimcount and Positions carry the pick
 * from one click to the next: ShowAllPoints resets them and CreateDimension clears them. Finishing
 * a dimension or pressing Return turns the tool off, restores normal point colours through
 * HideAllPoints and calls Toolbar.EditFocusExit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Ookii.Dialogs;


public class DimensionTool : MonoBehaviour
{
    public Vector3 point1;
    public Vector3 point2;
    /// <summary>
    /// True while the tool is waiting for picks; Update reacts to Return only while it is set.
    /// </summary>
    [Header("")]
    public bool isDimensionTool;

    public List<GameObject> dimensionObjects = new List<GameObject>();
    [Header("")]
    public Transform DimensionParent;
    public GameObject BracketPrefab;
    public GameObject TextInputPrefab;

    [Header("")]
    public Transform Plotparent;
    public Transform SquareParent;
    public Transform LineParent;
    /// <summary>
    /// World positions picked for the current dimension; it never holds more than two, since the
    /// second new one triggers CreateDimension, which clears it.
    /// </summary>
    public List<Vector3> Positions = new List<Vector3>();
    [Header("")]
    public Color PointHighlightColor;
    public Color PointSelectColor;
    /// <summary>
    /// Count of distinct positions picked, kept alongside Positions so that CreateDimension runs
    /// exactly when it reaches 2.
    /// </summary>
    private int dimcount;
    /// <summary>
    /// Both are looked up once in Start: tb is told to leave edit focus when the tool ends, and
    /// grid's cursor places each new Dimension object.
    /// </summary>
    private Toolbar tb;
    private GridManager grid;

    public void Start()
    {
        tb = FindFirstObjectByType<Toolbar>();
        grid = FindFirstObjectByType<GridManager>();
    }


    public void Update()
    {

        // Return abandons a pick in progress without clearing Positions or dimcount; ShowAllPoints
        // resets both the next time the tool starts.
        if (Input.GetKeyDown(KeyCode.Return) && isDimensionTool)
        {

            isDimensionTool = false;
            tb.EditFocusExit();
            HideAllPoints();

        }
    }
    /// <summary>
    /// Shows every selectable point in red (faint at rest, solid when pressed or selected) so the
    /// user can pick two. It also resets the pick counter and Positions, so an earlier
    /// half-finished pick starts over.
    /// </summary>
    public void ShowAllPoints()
    {
        dimcount = 0;
        Positions.Clear();
        foreach (Transform plotObj in Plotparent.transform)
        {
            // Each plot child has a LineGenerator somewhere below it, and its Points are the
            // clickable vertices.
            LineGenerator Line = plotObj.GetComponentInChildren<LineGenerator>();
            foreach (GameObject Point in Line.Points)
            {
                Image img = Point.GetComponent<Image>();
                img.enabled = true;
                Button button = Point.GetComponent<Button>();


                // Get the current color of the button
                ColorBlock colors = button.colors;


                colors.normalColor = GetColour(Color.red, 0.3f);
                colors.highlightedColor = GetColour(Color.red, 0.8f);
                colors.pressedColor = GetColour(Color.red, 1f);
                colors.selectedColor = GetColour(Color.red, 1f);
                colors.disabledColor = GetColour(Color.black, 0.1f);

                // ColorBlock is a struct, so the edited copy must be assigned back for the Button
                // to use it.
                button.colors = colors;
            }
        }
        foreach (Transform plotObj in SquareParent.transform)
        {
            ShapeScript shapeScript = plotObj.GetComponentInChildren<ShapeScript>();
            // Shape scale handles live under ScalePoints, which HideAllPoints switches off, so it
            // is switched on here to make them pickable.
            shapeScript.ScalePoints.SetActive(true);
            foreach (Transform obj in shapeScript.ScalePoints.transform)
            {
                Button button = obj.gameObject.GetComponent<Button>();

                ColorBlock colors = button.colors;

                colors.normalColor = GetColour(Color.red, 0.3f);
                colors.highlightedColor = GetColour(Color.red, 0.8f);
                colors.pressedColor = GetColour(Color.red, 1f);
                colors.selectedColor = GetColour(Color.red, 1f);
                colors.disabledColor = GetColour(Color.black, 0.1f);

                button.colors = colors;
            }
        }
        foreach (Transform plotObj in LineParent.transform)
        {
            LineDrawController Line = plotObj.GetComponent<LineDrawController>();
            foreach (GameObject Point in Line.Points)
            {
                Image img = Point.GetComponent<Image>();
                img.enabled = true;
                // Line points also need raycastTarget so clicks reach their buttons; HideAllPoints
                // turns it off again.
                img.raycastTarget = true;
                Button button = Point.GetComponent<Button>();
                // Get the current color of the button
                ColorBlock colors = button.colors;


                colors.normalColor = GetColour(Color.red, 0.3f);
                colors.highlightedColor = GetColour(Color.red, 0.8f);
                colors.pressedColor = GetColour(Color.red, 1f);
                colors.selectedColor = GetColour(Color.red, 1f);
                colors.disabledColor = GetColour(Color.black, 0.1f);

                button.colors = colors;
            }
        }
    }
    /// <summary>
    /// Undoes ShowAllPoints. Plot and line point images are hidden and get a fully transparent
    /// normal colour, with PointHighlightColor on hover and PointSelectColor when pressed or
    /// selected. Shape scale points keep PointSelectColor as their normal colour but disappear with
    /// their ScalePoints parent. Positions and dimcount are left untouched.
    /// </summary>
    public void HideAllPoints()
    {
        foreach (Transform plotObj in Plotparent.transform)
        {
            LineGenerator Line = plotObj.GetComponentInChildren<LineGenerator>();
            foreach (GameObject Point in Line.Points)
            {
                Image img = Point.GetComponent<Image>();
                img.enabled = false;
                Button button = Point.gameObject.GetComponent<Button>();
                // Get the current color of the button
                ColorBlock colors = button.colors;

                colors.normalColor = GetColour(Color.black, 0f);

                colors.highlightedColor = GetColour(PointHighlightColor, 1f);
                colors.pressedColor = GetColour(PointSelectColor, 1f);
                colors.selectedColor = GetColour(PointSelectColor, 1f);
                colors.disabledColor = GetColour(Color.black, 0.1f);
               
                button.colors = colors;
            }
        }
        foreach (Transform plotObj in SquareParent.transform)
        {
            ShapeScript shapeScript = plotObj.GetComponentInChildren<ShapeScript>();
            shapeScript.ScalePoints.SetActive(false);
            foreach (Transform obj in shapeScript.ScalePoints.transform)
            {
                Button button = obj.gameObject.GetComponent<Button>();

                ColorBlock colors = button.colors;

                colors.normalColor = GetColour(PointSelectColor, 1f);
                colors.highlightedColor = GetColour(PointHighlightColor, 1f);
                colors.pressedColor = GetColour(PointSelectColor, 1f);
                colors.selectedColor = GetColour(PointSelectColor, 1f);
                colors.disabledColor = GetColour(Color.black, 0.1f);

                button.colors = colors;
            }
        }
        foreach (Transform plotObj in LineParent.transform)
        {
            LineDrawController Line = plotObj.GetComponent<LineDrawController>();
            foreach (GameObject Point in Line.Points)
            {
                Image img = Point.GetComponent<Image>();
                img.enabled = false;
                img.raycastTarget = false;
                Button button = Point.GetComponent<Button>();
    

                ColorBlock colors = button.colors;

                colors.normalColor = GetColour(Color.black, 0f);
                colors.highlightedColor = GetColour(PointHighlightColor, 1f);
                colors.pressedColor = GetColour(PointSelectColor, 1f);
                colors.selectedColor = GetColour(PointSelectColor, 1f);
                colors.disabledColor = GetColour(Color.black, 0.1f);

                button.colors = colors;
            }
        }
    }

    /// <summary>
    /// Called for each clicked point. A position already in Positions is ignored, so clicking the
    /// same point twice does not finish a dimension. Example: clicks on A, A, B give dimcount 1, 1,
    /// 2 and build A to B.
    /// </summary>
    public void AddDimension(GameObject selectedPoint)
    {
        if (!Positions.Contains(selectedPoint.transform.position))
        {
            dimcount++;
            Positions.Add(selectedPoint.transform.position);
        }

        if (dimcount == 2)
        {
            CreateDimension();
        }

    }

    private void CreateDimension()
    {
        // Reset first so the next click starts a new pair.
        dimcount = 0;

        // Example: Positions[0] = (100,0,0) and Positions[1] = (0,0,0) give direction (100,0,0)
        // and angle 0.
        Vector3 direction = Positions[0] - Positions[1];
        float angle = CalculateAngle(direction);

        GameObject dimension = CreateDimensionObject();

        // Turns direction by 90 degrees in the XY plane and flips it, giving a unit offset to one
        // side of the segment. In the example, (0,100,0) normalised and negated is (0,-1,0), so
        // the dimension sits below the points.
        Vector3 perpendicularDirection = new Vector3(-direction.y, direction.x, 0).normalized * -1;

        DimensionScript dimScript = dimension.GetComponent<DimensionScript>();
        // Each bracket sits 15 units along the perpendicular from its point: (100,-15,0) and
        // (0,-15,0) in the example.
        dimScript.B1 = CreateBracket(Positions[0], perpendicularDirection, angle, dimension, "B1");
        dimScript.B2 = CreateBracket(Positions[1], perpendicularDirection, angle, dimension, "B2");


        // Both brackets get the same offset, so this equals the distance between the picked
        // points: 100 in the example.
        float LineWidth = Vector3.Distance(dimScript.B1.transform.position, dimScript.B2.transform.position);

        dimScript.Line = CreateLine(dimScript.B1.transform.position, dimScript.B2.transform.position, angle, LineWidth, dimension);

        // The label goes 10 units further out from the brackets' midpoint, which is (50,-25,0) in
        // the example.
        dimScript.Text = CreateText(dimScript.B1.transform.position, dimScript.B2.transform.position, perpendicularDirection, LineWidth, dimension);
        
        // The Area made in CreateText is also kept on DimensionScript.
        dimScript.Area = dimScript.Text.GetComponent<MoveObject>().Area;


        // Ending the tool here means one activation builds a single dimension.
        Positions.Clear();
        HideAllPoints();
        isDimensionTool = false;
        tb.EditFocusExit();

    }

    /// <summary>
    /// Atan2 gives degrees from the +X axis, from -180 to 180. A horizontal pair whose first pick
    /// lies left of the second points along -X and gives 180 or -180. Mapping both to 0 leaves such
    /// a dimension unrotated instead of turned upside down.
    /// </summary>
    private float CalculateAngle(Vector3 direction)
    {
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        if (angle == 180 || angle == -180)
        {
            angle = 0;
        }
        return angle;
    }

    /// <summary>
    /// Creates an empty UI object named "Dimension", the name DragScriptWorld checks for on a
    /// label's parent. It is placed at the grid cursor's local x and y with z 0, in
    /// DimensionParent's space.
    /// </summary>
    private GameObject CreateDimensionObject()
    {
        GameObject dimension = new GameObject("Dimension");

        dimension.AddComponent<RectTransform>();
        dimension.AddComponent<DimensionScript>();

        dimension.transform.SetParent(DimensionParent.transform);
        dimension.transform.localPosition = new Vector3(grid.cursor.transform.localPosition.x, grid.cursor.transform.localPosition.y, 0);

        return dimension;
    }

    /// <summary>
    /// The bracket is placed and rotated in world space before being reparented to the dimension.
    /// SetParent keeps world position by default, so the offset survives the move.
    /// </summary>
    private GameObject CreateBracket(Vector3 position, Vector3 perpendicularDirection, float angle, GameObject parent, string name)
    {
        GameObject bracket = Instantiate(BracketPrefab, position, Quaternion.identity, DimensionParent.transform);
        bracket.name = name;
        bracket.transform.position = position + perpendicularDirection * 15;
        bracket.transform.rotation = Quaternion.Euler(0, 0, angle);


        bracket.transform.SetParent(parent.transform);
        SetObjectTransparency(bracket, .5f);

        return bracket;
    }

    /// <summary>
    /// Reuses BracketPrefab as a bar: centred between the brackets, sized lineWidth by 1 and
    /// rotated by the same angle, so it spans from bracket to bracket.
    /// </summary>
    private GameObject CreateLine(Vector3 b1Position, Vector3 b2Position, float angle, float lineWidth, GameObject parent)
    {
        Vector3 center = (b1Position + b2Position) / 2;
        GameObject Line = Instantiate(BracketPrefab, DimensionParent.transform);
        Line.name = "Line";
        SetObjectTransparency(Line, .5f);

        RectTransform rectTransform = Line.GetComponent<RectTransform>();
        rectTransform.position = center;
        rectTransform.sizeDelta = new Vector2(lineWidth, 1);
        Line.transform.rotation = Quaternion.Euler(0, 0, angle);

        Line.transform.SetParent(parent.transform);

        return Line;
    }

    /// <summary>
    /// Builds the draggable label and its drag limits. The label gets DragScriptWorld and an
    /// EventTrigger, and the MoveObject it already carries is given Area, an invisible copy of
    /// BracketPrefab sized lineWidth by 100 and centred on the label. Area is assigned in the same
    /// frame as Instantiate, before MoveObject's Start runs, so Start sees it and drags stay inside
    /// that box.
    /// </summary>
    private GameObject CreateText(Vector3 b1Position, Vector3 b2Position, Vector3 perpendicularDirection, float lineWidth, GameObject parent)
    {
        Vector3 center = (b1Position + b2Position) / 2;
        Vector3 textPosition = center + perpendicularDirection * 10;


        GameObject text = Instantiate(TextInputPrefab, center, Quaternion.identity, DimensionParent.transform);
        text.name = "Text";
        text.transform.position = textPosition;
        text.transform.SetParent(parent.transform);
        text.AddComponent<DragScriptWorld>();
        text.AddComponent<EventTrigger>();
        MoveObject moveObject = text.GetComponent<MoveObject>();

        GameObject Area = Instantiate(BracketPrefab, DimensionParent.transform);
        Area.name = "Area";
        Area.transform.position = textPosition;
        // Only the box's bounds are used, so its image is hidden.
        Area.GetComponent<Image>().enabled = false;

        RectTransform rectTransform = Area.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(lineWidth, 100);
        Area.transform.SetParent(parent.transform);

        moveObject.Area = Area;

        return text;
    }
    /// <summary>
    /// Color is a struct, so the caller's colour is unchanged and only alpha differs:
    /// GetColour(Color.red, 0.3f) is (1,0,0,0.3).
    /// </summary>
    private Color GetColour(Color colour, float alpha)
    {
        Color returnColor = colour;

        returnColor.a = alpha;

        return returnColor;
    }

    /// <summary>
    /// Same copy, modify and assign-back of Image.color, keeping RGB and replacing alpha.
    /// </summary>
    private void SetObjectTransparency(GameObject obj, float transparency)
    {
        Color color = obj.GetComponent<Image>().color;
        color.a = transparency;
        obj.GetComponent<Image>().color = color;
    }
}
