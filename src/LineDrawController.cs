/*
 * Draws a polyline through a list of point objects. A LineRenderer shows the line, and a parallel
 * list of UI segment objects, one per pair of neighbouring points, lies along each edge under
 * linebttnParent. AddPoint appends a point, hides its image and builds the new segment, and
 * UpdateLineSegments adds or removes segments to match the point count and realigns them all. Each
 * frame, LateUpdate copies point positions into the renderer and, while the line is active, trails
 * an extra vertex to the grid cursor; a right click closes the loop and ends drawing. The
 * remaining members handle style, colour and opacity: renderer colours for Default lines, the
 * material's emission colour for Dashed and Dotted ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LineDrawController : MonoBehaviour
{
    public LineRenderer lr;
    public List<GameObject> Points;

    private List<GameObject> lineSegments = new List<GameObject>();

    public GameObject lineSegmentPrefab;

    public Transform linebttnParent;

    private ShapeTool shapetool;

    private GridManager grid;
    public bool active;
    public bool islooped;

    [Header("")]
    public bool isDefault;

    public bool isDashed;
    public bool isDotted;
    public bool isDashDot;

    private ShapeEditorScript shapeEditor;

    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();

        // A line created while the line tool is on starts active, so LateUpdate draws the preview
        // vertex to the cursor.
        if (shapetool.LineTool)
            active = true;

        // Check if 2 or more points exist in the line.
        if (lineSegments != null && lineSegments.Count > 0)
        {
            // AddPoint can run before Start when it is called right after Instantiate, so segments
            // may already exist here.
            UpdateLineSegments();
        }
    }

    public void AddPoint(GameObject point)
    {
        // Each added point is resized to 5 by 5 and flattened to z 0, so the renderer and the
        // segments stay on one plane.
        point.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(5, 5);

        Vector3 localPosition = point.transform.localPosition;
        localPosition.z = 0f;
        point.transform.localPosition = localPosition;

        // The point's image is hidden and stops catching clicks; SetAllPoints can show it again.
        SetPoint(point, false);

        // LateUpdate resets positionCount every frame from Points.Count and the active flag; this
        // increment only covers the gap until then.
        lr.positionCount++;
        Points.Add(point);

        // Create line segment when 2 or more points are added
        if (Points.Count > 1)
        {
            // For points A, B and C, adding C builds only the B to C segment from the last two
            // world positions.
            Vector3 startPoint = Points[Points.Count - 2].transform.position;
            Vector3 endPoint = Points[Points.Count - 1].transform.position;

            CreateLineSegment(startPoint, endPoint);
            UpdateLineSegments();
        }
    }

    private void CreateLineSegment(Vector3 startPoint, Vector3 endPoint)
    {
        GameObject lineSegment = Instantiate(lineSegmentPrefab, linebttnParent.transform);
        // The segment sits at the midpoint of its ends; for example, ends at (0,0) and (10,0) give
        // (5,0).
        lineSegment.transform.position = (startPoint + endPoint) / 2;

        Vector3 direction = endPoint - startPoint;

        // Set the pivot to make rotation look fine.
        if (direction.y < 0)
        {
            // For a downward edge the segment faces the reversed direction, so its right axis
            // never points down; the length is unaffected because the size uses the magnitude. For
            // example, direction (0,-4) gives right (0,1).
            lineSegment.transform.right = -direction.normalized;
        }
        else
        {
            lineSegment.transform.right = direction.normalized; // Set the rotation to match the direction
        }

        RectTransform rectTransform = lineSegment.GetComponent<RectTransform>();
        // Width equals the distance between the ends and height is fixed at 1; for example, ends
        // (0,0) and (3,4) give 5 by 1.
        float segmentLength = direction.magnitude;
        rectTransform.sizeDelta = new Vector2(segmentLength, 1); // Adjust the size and width as needed

        lineSegments.Add(lineSegment);
    }

    public void SetLineSegments(bool isactive)
    {
        // Check if 2 or more points exist in the line.
        if (lineSegments != null && lineSegments.Count > 0)
        {
            // Only the shared parent is toggled, so all segments show or hide together; with no
            // segments, nothing changes.
            if (isactive)
            {
                linebttnParent.gameObject.SetActive(true);
            }
            else
            {
                linebttnParent.gameObject.SetActive(false);
            }
        }
    }

    public void UpdateLineSegments()
    {
        // N points need N - 1 segments.
        int segmentCount = Points.Count - 1;

        // Ensure the lineSegments list has the correct number of segments
        while (lineSegments.Count < segmentCount)
        {
            // Missing segments are built starting at index lineSegments.Count, so with 4 points
            // and 1 segment it adds the point 1 to 2 and point 2 to 3 segments.
            int i = lineSegments.Count;
            Vector3 startPoint = Points[i].transform.position;
            Vector3 endPoint = Points[i + 1].transform.position;
            CreateLineSegment(startPoint, endPoint);
        }

        while (lineSegments.Count > segmentCount)
        {
            // Extra segments are removed from the end of the list.
            int lastIndex = lineSegments.Count - 1;
            Destroy(lineSegments[lastIndex]);
            lineSegments.RemoveAt(lastIndex);
        }
        // Every segment is then repositioned, so moving a point realigns its segments.
        for (int i = 0; i < segmentCount; i++)
        {
            Vector3 startPoint = Points[i].transform.position;
            Vector3 endPoint = Points[i + 1].transform.position;

            lineSegments[i].transform.position = (startPoint + endPoint) / 2;
            Vector3 direction = endPoint - startPoint;

            // Set the pivot to make rotation look fine.
            if (direction.y < 0)
            {
                lineSegments[i].transform.right = -direction.normalized;
            }
            else
            {
                lineSegments[i].transform.right = direction.normalized; // Set the rotation to match the direction
            }

            RectTransform rectTransform = lineSegments[i].GetComponent<RectTransform>();
            float segmentLength = direction.magnitude;
            rectTransform.sizeDelta = new Vector2(segmentLength, 1); // Adjust the size and width as needed

            // A purely leftward edge, for example direction (-5,0), has y of zero and so escapes
            // the flip above with right at (-1,0); an angle of 180 from +X catches it and turns it
            // to face +X like the rest.
            if (Mathf.Approximately(Vector3.Angle(Vector3.right, direction.normalized), 180f))
            {
                lineSegments[i].transform.right = Vector3.right;
            }
        }
    }

    private void LateUpdate()
    {
        // Point positions are copied into the renderer every frame with z forced to 0, so moving a
        // point moves the line.
        for (int i = 0; i < Points.Count; i++)
        {
            Vector3 position = Points[i].transform.position;
            position.z = 0;
            lr.SetPosition(i, position);
        }

        if (Points.Count >= 1)
        {
            if (active)
            {
                Vector3 cursorPosition = grid.cursor.transform.position;
                cursorPosition.z = 0;
                // With 3 points the renderer gets 4 positions, the last one following the grid
                // cursor as a preview of the next edge.
                lr.positionCount = Points.Count + 1;
                lr.SetPosition(Points.Count, cursorPosition);
            }
            else
            {
                // Once the line is inactive, the cursor vertex is trimmed off, leaving one
                // position per point.
                if (lr.positionCount > Points.Count)
                {
                    lr.positionCount = Points.Count;
                }
            }
        }
        else
        {
            lr.positionCount = 0;
        }

        // A line whose points are all gone destroys itself.
        if (Points.Count == 0)
        {
            Destroy(gameObject);
        }

        // A right click while drawing closes the line into a loop and returns control to the shape
        // tool: its current line is cleared and drawing ends.
        if (Input.GetMouseButtonDown(1) && active)
        {
            shapetool.cursorManager.Default();
            lr.loop = true;
            islooped = true;
            shapetool.LineTool = false;
            shapetool.lineCurrentLine.active = false;
            shapetool.lineCurrentLine = null;
            shapetool.EndDraw();
        }
    }

    /// <summary>
    /// Flags are tested in the order Default, Dashed, Dotted; any other state, isDashDot included,
    /// reports Default.
    /// </summary>
    public string GetLineType()
    {
        string result = "Default";
        if (isDefault)
        {
            result = "Default";
        }
        else if (isDashed)
        {
            result = "Dashed";
        }
        else if (isDotted)
        {
            result = "Dotted";
        }

        return result;
    }

    public void SetLineType(string linetype)
    {
        // The editor is looked up again on every call, so this works even before Start; with no
        // editor present, nothing changes.
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        if (shapeEditor != null)
        {
            lr.enabled = true;
            if (linetype == "Default")
            {
                lr.material = shapeEditor.DefaultLine;
                lr.textureMode = LineTextureMode.Stretch;
                // Default stretches one texture over the whole line with no rounded caps or
                // corners.
                lr.textureScale = new Vector2(1, 0);

                lr.numCapVertices = 0;
                lr.numCornerVertices = 0;

                isDefault = true;
                isDashed = false;
                isDotted = false;
                isDashDot = false;
            }
            else if (linetype == "Dashed")
            {
                lr.material = shapeEditor.DashedLine;
                lr.textureMode = LineTextureMode.Tile;
                // Dashed and Dotted tile their texture along the line, with the x scale setting
                // how often it repeats; 90 cap and corner vertices round the ends and bends.
                lr.textureScale = new Vector2(0.005f, 0);

                lr.numCapVertices = 90;
                lr.numCornerVertices = 90;

                isDashed = true;
                isDefault = false;
                isDashDot = false;
                isDotted = false;
            }
            else if (linetype == "Dotted")
            {
                lr.material = shapeEditor.DottedLine;
                lr.textureMode = LineTextureMode.Tile;
                lr.textureScale = new Vector2(3.5f, 0);

                lr.numCapVertices = 90;
                lr.numCornerVertices = 90;

                isDotted = true;
                isDefault = false;
                isDashed = false;
                isDashDot = false;
            }
        }
    }

    public string GetColAsHex()
    {
        string hex = "";
        if (GetLineType() == "Default")
        {
            // Default lines report startColor as RGBA hex with a leading #, so opaque red gives
            // #FF0000FF.
            hex = "#" + ColorUtility.ToHtmlStringRGBA(lr.startColor);
        }
        else if (GetLineType() == "Dotted" || GetLineType() == "Dashed")
        {
            Color emissionColor = lr.material.GetColor("_EmissionColor");
            hex = "#" + ColorUtility.ToHtmlStringRGBA(emissionColor);
        }
        return hex;
    }

    public void SetColFromHex(string hexColor)
    {
        Color color;
        // Any string ColorUtility accepts works, such as #RRGGBB or #RRGGBBAA; a rejected string
        // logs an error and changes nothing.
        if (ColorUtility.TryParseHtmlString(hexColor, out color))
        {
            if (GetLineType() == "Default")
            {
                lr.startColor = color;
                lr.endColor = color;
            }
            else if (GetLineType() == "Dotted" || GetLineType() == "Dashed")
            {
                // Reading lr.material gives this renderer its own material instance, so the colour
                // applies to this line only.
                Material mat = lr.material;
                mat.SetColor("_EmissionColor", color);
                mat.EnableKeyword("_EMISSION");
            }
        }
        else
        {
            Debug.LogError("Invalid hex color string: " + hexColor);
        }
    }

    public float GetOpacity()
    {
        if (GetLineType() == "Default")
        {
            return lr.startColor.a;
        }
        else if (GetLineType() == "Dotted" || GetLineType() == "Dashed")
        {
            return lr.material.GetColor("_EmissionColor").a;
        }

        return 1.0f;
    }

    public void SetOpacity(float opacity)
    {
        // Set Opacity
        if (GetLineType() == "Default")
        {
            Color colour = lr.startColor;
            colour.a = opacity;
            lr.startColor = colour;
            lr.endColor = colour;
        }
        else if (GetLineType() == "Dotted" || GetLineType() == "Dashed")
        {
            // For Dashed and Dotted lines, opacity is set on both the main colour and the emission
            // alpha, while GetOpacity reads only the emission alpha.
            Material mat = lr.material;
            Color emissionColor = mat.GetColor("_EmissionColor");
            emissionColor.a = opacity;

            Color mainColor = mat.color;
            mainColor.a = opacity;

            mat.color = mainColor;
            mat.SetColor("_EmissionColor", emissionColor);
            mat.EnableKeyword("_EMISSION");
        }
    }

    private void SetPoint(GameObject point, bool active)
    {
        // Disable a point to make sure they lineRenderer looped gap is well connected.
        if (point != null)
        {
            Image image = point.GetComponent<Image>();
            image.raycastTarget = active;
            image.enabled = active;
        }
    }

    /// <summary>
    /// Turns every point's image and click target on or off together.
    /// </summary>
    public void SetAllPoints(bool active)
    {
        foreach (GameObject point in Points)
        {
            SetPoint(point, active);
        }
    }
}
