using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A plot's outline and fill. The outline LR runs through Points in order and closes into a loop;
/// it follows the points every frame. A disabled LR means the plot has no outline. The fill is the
/// MeshRenderer below this object: its material colour is the infill colour, and GenerateMesh shows
/// it, with mesh set, from three points up. Fewer than three points give no fill.
/// While selected, RotationButton sits above the plot; dragging it turns the plot about its centre
/// in 15° steps (1° with Shift), with RotationOrbit shown around the plot.
/// </summary>
public class LineGenerator : MonoBehaviour
{
    [Header("Outline")]
    public LineRenderer LR;
    public List<GameObject> Points = new List<GameObject>();

    [Header("Rotation")]
    public GameObject RotationButton;
    public GameObject RotationOrbit;
    public float rotationButtonGap = 15;

    /// <summary>
    /// Set when the user picks the infill colour, so the fill keeps that colour.
    /// </summary>
    public bool KeepMeshColour;
    /// <summary>
    /// The fill: null with fewer than three points.
    /// </summary>
    public Object mesh;

    private bool rotating;
    private PanScript panScript;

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
        if (RotationButton.activeSelf || RotationOrbit.activeSelf)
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

        mesh = Points.Count >= 3 ? new Object() : null;
        GetComponentInChildren<MeshRenderer>().enabled = mesh != null;
    }

    private void UpdateOutline()
    {
        LR.positionCount = Points.Count;
        for (int i = 0; i < Points.Count; i++)
        {
            LR.SetPosition(i, Points[i].transform.position);
        }
        LR.loop = true;
    }

    /// <summary>
    /// The middle of the points' bounds, in world space.
    /// </summary>
    private Vector3 Centre(out float radius)
    {
        Vector2 min = Points[0].transform.position;
        Vector2 max = min;
        foreach (GameObject point in Points)
        {
            min = Vector2.Min(min, point.transform.position);
            max = Vector2.Max(max, point.transform.position);
        }
        Vector3 centre = (min + max) * 0.5f;
        centre.z = Points[0].transform.position.z;
        radius = 0;
        foreach (GameObject point in Points)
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
        if (Points.Count == 0)
        {
            return;
        }
        Vector3 centre = Centre(out float radius);
        float orbit = radius + rotationButtonGap;
        RotationButton.transform.position = centre + new Vector3(0, orbit, 0);
        RotationButton.transform.rotation = Quaternion.identity;
        RotationOrbit.transform.position = centre;
        RotationOrbit.GetComponent<RectTransform>().sizeDelta = new Vector2(orbit * 2, orbit * 2);
    }

    public void RotateDrag()
    {
        panScript.InteractingObj = gameObject;
        rotating = true;
        RotationOrbit.SetActive(true);
    }

    public void RotateDrop()
    {
        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }
        rotating = false;
        RotationOrbit.SetActive(false);
    }

    /// <summary>
    /// Turns the plot about its centre so that the button points at the mouse; the mouse straight
    /// above the centre reads as 0°.
    /// </summary>
    private void Rotate()
    {
        if (Points.Count == 0)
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

        for (int i = 0; i < Points.Count; i++)
        {
            Vector3 a = Points[i].transform.position;
            Vector3 b = Points[(i + 1) % Points.Count].transform.position;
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
        return LR.enabled;
    }

    public void SetOutLine(bool outline)
    {
        LR.enabled = outline;
    }

    public string GetOutLineColour()
    {
        return "#" + ColorUtility.ToHtmlStringRGBA(LR.startColor);
    }

    public void SetOutLineColourFromHex(string hex)
    {
        if (ColorUtility.TryParseHtmlString(hex, out Color colour))
        {
            LR.startColor = colour;
            LR.endColor = colour;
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
