/*
 * Records the grid cursor's position every frame while the left mouse button is held and draws all
 * recorded points as one LineRenderer, 2 units wide, that is added to this object at start-up.
 * Start must run before Update, because it finds the GridManager, creates the renderer and
 * allocates the point list that the input handlers append to.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineDrawer : MonoBehaviour
{
    public Material lineMaterial; // Assign in the Inspector

    private LineRenderer lineRenderer;
    /// <summary>
    /// Every point recorded so far. The renderer is rebuilt from the whole list on each addition,
    /// so the cost per frame grows with the number of points.
    /// </summary>
    private List<Vector3> linePositions;
    GridManager grid;
    private void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        // Initialize LineRenderer
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        lineRenderer.material = lineMaterial;
        lineRenderer.startWidth = 2;
        lineRenderer.endWidth = 2;

        // Initialize the list of positions
        linePositions = new List<Vector3>();
    }

    private void Update()
    {
        HandleInput();
    }

    private void HandleInput()
    {
        // The press frame is tested first because GetMouseButton is also true on that frame; the
        // else chain stops a single frame from adding the point twice.
        if (Input.GetMouseButtonDown(0))
        {
            StartDrawing();
        }
        else if (Input.GetMouseButton(0))
        {
            ContinueDrawing();
        }
        else if (Input.GetMouseButtonUp(0))
        {
            StopDrawing();
        }
    }

    private void StartDrawing()
    {
        Vector3 position = GetMousePosition();
        linePositions.Add(position);
        lineRenderer.positionCount = linePositions.Count;
        lineRenderer.SetPositions(linePositions.ToArray());
    }

    private void ContinueDrawing()
    {
        Vector3 position = GetMousePosition();
        linePositions.Add(position);
        lineRenderer.positionCount = linePositions.Count;
        lineRenderer.SetPositions(linePositions.ToArray());
    }

    private void StopDrawing()
    {
    }

    /// <summary>
    /// Points come from the grid's cursor object rather than the raw screen position, so the line
    /// follows wherever GridManager has placed its cursor.
    /// </summary>
    private Vector3 GetMousePosition()
    {
        return grid.cursor.transform.position;
    }
}
