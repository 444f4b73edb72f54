using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A plot's outline and fill. The outline LR runs through Points in order and closes into a loop;
/// it follows the points every frame. A disabled LR means the plot has no outline. The fill is the
/// MeshRenderer below this object: its material colour is the infill colour, and GenerateMesh fills
/// the polygon into mesh (triangles in this object's space). Fewer than three points give no fill.
/// While selected, RotationButton sits above the plot; dragging it turns the plot about its centre
/// in 15° steps (1° with Shift), with RotationOrbit shown around the plot.
/// </summary>
public class LineGenerator : MonoBehaviour
{
    [Header("Outline")]
    [SerializeField] private LineRenderer lr;
    [SerializeField] private List<GameObject> points = new List<GameObject>();

    [Header("Rotation")]
    [SerializeField] private GameObject rotationButton;
    [SerializeField] private GameObject rotationOrbit;
    [SerializeField] private float rotationButtonGap = 15;

    private bool keepMeshColour;
    private PlotMesh fillMesh;
    private bool rotating;
    private PanScript panScript;

    public LineRenderer LR => lr;
    public List<GameObject> Points => points;
    public GameObject RotationButton => rotationButton;
    public GameObject RotationOrbit => rotationOrbit;
    public UnityEngine.Object mesh => fillMesh;

    /// <summary>
    /// Set when the user picks the infill colour, so the fill keeps that colour.
    /// </summary>
    public bool KeepMeshColour
    {
        get { return keepMeshColour; }
        set { keepMeshColour = value; }
    }

    /// <summary>
    /// The filled polygon: vertices in the plot's space and three vertex indices per triangle.
    /// </summary>
    private class PlotMesh : UnityEngine.Object
    {
        public Vector3[] vertices;
        public int[] triangles;
    }

    void Start()
    {
        panScript = FindFirstObjectByType<PanScript>();
        GenerateMesh();
    }

    void Update()
    {
        if (rotating)
        {
            Rotate();
        }
        UpdateOutline();
        if (rotationButton.activeSelf || rotationOrbit.activeSelf)
        {
            PlaceRotationHandles();
        }
    }

    /// <summary>
    /// Rebuilds the outline and the fill from the points. A mesh destroyed by its caller is
    /// replaced here.
    /// </summary>
    public void GenerateMesh()
    {
        UpdateOutline();

        fillMesh = null;
        if (points.Count >= 3)
        {
            List<Vector3> vertices = new List<Vector3>();
            foreach (GameObject point in points)
            {
                vertices.Add(transform.InverseTransformPoint(point.transform.position));
            }
            fillMesh = new PlotMesh { vertices = vertices.ToArray(), triangles = Triangulate(vertices) };
        }
        GetComponentInChildren<MeshRenderer>().enabled = fillMesh != null;
    }

    private void UpdateOutline()
    {
        lr.positionCount = points.Count;
        for (int i = 0; i < points.Count; i++)
        {
            lr.SetPosition(i, points[i].transform.position);
        }
        lr.loop = true;
    }

    /// <summary>
    /// Ear clipping: cuts off one convex corner with no other point inside it at a time, so
    /// concave plots fill correctly. Points in a straight line give no triangle.
    /// </summary>
    private static int[] Triangulate(List<Vector3> polygon)
    {
        List<int> triangles = new List<int>();
        List<int> corners = new List<int>();
        float area = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            corners.Add(i);
            Vector3 a = polygon[i];
            Vector3 b = polygon[(i + 1) % polygon.Count];
            area += a.x * b.y - b.x * a.y;
        }
        // Corners are clipped counter-clockwise, so a clockwise outline is walked backwards.
        if (area < 0)
        {
            corners.Reverse();
        }

        bool clipped = true;
        while (corners.Count >= 3 && clipped)
        {
            clipped = false;
            for (int i = 0; i < corners.Count && !clipped; i++)
            {
                int a = corners[(i + corners.Count - 1) % corners.Count];
                int b = corners[i];
                int c = corners[(i + 1) % corners.Count];
                if (Cross(polygon[a], polygon[b], polygon[c]) <= 0)
                {
                    continue;
                }
                bool empty = true;
                foreach (int p in corners)
                {
                    if (p != a && p != b && p != c && Cross(polygon[a], polygon[b], polygon[p]) >= 0
                        && Cross(polygon[b], polygon[c], polygon[p]) >= 0 && Cross(polygon[c], polygon[a], polygon[p]) >= 0)
                    {
                        empty = false;
                    }
                }
                if (empty)
                {
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(c);
                    corners.RemoveAt(i);
                    clipped = true;
                }
            }
        }
        return triangles.ToArray();
    }

    private static float Cross(Vector3 a, Vector3 b, Vector3 c)
    {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }

    /// <summary>
    /// The middle of the points' bounds, in world space.
    /// </summary>
    private Vector3 Centre(out float radius)
    {
        Vector2 min = points[0].transform.position;
        Vector2 max = min;
        foreach (GameObject point in points)
        {
            min = Vector2.Min(min, point.transform.position);
            max = Vector2.Max(max, point.transform.position);
        }
        Vector3 centre = (Vector3)((min + max) * 0.5f);
        centre.z = points[0].transform.position.z;
        radius = 0;
        foreach (GameObject point in points)
        {
            radius = Mathf.Max(radius, Vector3.Distance(centre, point.transform.position));
        }
        return centre;
    }

    /// <summary>
    /// The button sits straight above the centre, just outside the plot; the orbit is the circle
    /// the button runs on.
    /// </summary>
    private void PlaceRotationHandles()
    {
        if (points.Count == 0)
        {
            return;
        }
        Vector3 centre = Centre(out float radius);
        float orbit = radius + rotationButtonGap;
        rotationButton.transform.position = centre + new Vector3(0, orbit, 0);
        rotationButton.transform.rotation = Quaternion.identity;
        rotationOrbit.transform.position = centre;
        rotationOrbit.GetComponent<RectTransform>().sizeDelta = new Vector2(orbit * 2, orbit * 2);
    }

    public void RotateDrag()
    {
        panScript.InteractingObj = gameObject;
        rotating = true;
        rotationOrbit.SetActive(true);
    }

    public void RotateDrop()
    {
        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }
        rotating = false;
        rotationOrbit.SetActive(false);
    }

    /// <summary>
    /// Turns the plot about its centre so that the button points at the mouse; the mouse straight
    /// above the centre reads as 0°.
    /// </summary>
    private void Rotate()
    {
        if (points.Count == 0)
        {
            return;
        }
        Vector3 centre = Centre(out float radius);
        Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        float angle = Mathf.Atan2(mouse.y - centre.y, mouse.x - centre.x) * Mathf.Rad2Deg - 90f;

        float step = 15f;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            step = 1f;
        }
        angle = Mathf.Round(Mathf.DeltaAngle(0f, Mathf.Round(angle / step) * step));

        float turn = Mathf.DeltaAngle(transform.rotation.eulerAngles.z, angle);
        Vector3 offset = transform.position - centre;
        transform.position = centre + Quaternion.Euler(0, 0, turn) * offset;
        transform.rotation = Quaternion.Euler(0, 0, angle);
    }

    /// <summary>
    /// The point on the outline nearest to the mouse, in world space.
    /// </summary>
    public Vector3 FindClosestPointToWorldMousePos()
    {
        Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector3 closest = mouse;
        float closestDistance = float.MaxValue;

        for (int i = 0; i < points.Count; i++)
        {
            Vector3 a = points[i].transform.position;
            Vector3 b = points[(i + 1) % points.Count].transform.position;
            Vector3 edge = b - a;
            mouse.z = a.z;

            float t = 0;
            float lengthSquared = Vector3.Dot(edge, edge);
            if (lengthSquared > 0)
            {
                t = Mathf.Clamp01(Vector3.Dot(mouse - a, edge) / lengthSquared);
            }

            Vector3 onEdge = a + edge * t;
            float distance = Vector3.Distance(mouse, onEdge);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = onEdge;
            }
        }

        return closest;
    }

    public bool IsOutline()
    {
        return lr.enabled;
    }

    public void SetOutLine(bool outline)
    {
        lr.enabled = outline;
    }

    public string GetOutLineColour()
    {
        return "#" + ColorUtility.ToHtmlStringRGBA(lr.startColor);
    }

    public void SetOutLineColourFromHex(string hex)
    {
        if (ColorUtility.TryParseHtmlString(hex, out Color colour))
        {
            lr.startColor = colour;
            lr.endColor = colour;
        }
    }

    public string GetInfilColour()
    {
        return "#" + ColorUtility.ToHtmlStringRGBA(GetComponentInChildren<MeshRenderer>().material.color);
    }

    public void SetInfilColourFromHex(string hex)
    {
        if (ColorUtility.TryParseHtmlString(hex, out Color colour))
        {
            GetComponentInChildren<MeshRenderer>().material.color = colour;
        }
    }
}
