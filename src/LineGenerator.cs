using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A plot's outline and fill. The outline LR runs through Points in order and closes into a loop;
/// it follows the points every frame. A disabled LR means the plot has no outline. The fill is the
/// MeshRenderer below this object: its material colour is the infill colour. No fill mesh is built
/// here, so mesh stays null.
/// </summary>
public class LineGenerator : MonoBehaviour
{
    [Header("Outline")]
    [SerializeField] private LineRenderer lr;
    [SerializeField] private List<GameObject> points = new List<GameObject>();

    [Header("Rotation")]
    [SerializeField] private GameObject rotationButton;
    [SerializeField] private GameObject rotationOrbit;

    private bool keepMeshColour;
    private UnityEngine.Object fillMesh;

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

    void Update()
    {
        UpdateOutline();
    }

    public void GenerateMesh()
    {
        UpdateOutline();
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
