using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places flow-direction arrow objects along the segments of a LineRenderer, parented to this
/// object and tracked in the arrows list.
/// </summary>
public class ArrowLineRenderer : MonoBehaviour
{
    public LineRenderer lineRenderer;
    public GameObject arrowPrefab;
    public float arrowSpacing = 1;
    public List<GameObject> arrows = new List<GameObject>();
    public bool flipDirection = false;  // Toggle to flip arrow direction
    public float arrowOffset = 0f; // 0 = normal |  0.5 = offset alone pipe in middle

    /// <summary>
    /// When false, RegenerateArrows and UpdateArrows do nothing, so existing arrows stay as they
    /// are.
    /// </summary>
    [UnityEngine.Header("")]
    public bool isCreate =true;

    private float prevArrowSpacing;
    private bool prevFlipDirection;
    private lineController lc;
    DrainageTool Draintool;
    ReferenceScript refscript;


    void Start()
    {
        Draintool = FindFirstObjectByType<DrainageTool>();
        // lc must be found here because UpdateArrows reads isbranched and blindline from it on
        // every call.
        lc = lineRenderer.gameObject.GetComponent<lineController>();
        // Start snapshots spacing and flip as the starting previous values.
        prevArrowSpacing = arrowSpacing;
        prevFlipDirection = flipDirection;
    }



    /// <summary>
    /// Only clears; arrows are placed by UpdateArrows, so calling this alone leaves the line
    /// without arrows.
    /// </summary>
    public void RegenerateArrows()
    {
        if (isCreate == true) { 
            ClearArrows();

        // Validate that the LineRenderer has at least 2 positions
        if (lineRenderer.positionCount < 2)
        {
            ClearArrows();
            return;
        }
        }

        
    }

    /// <summary>
    /// Destroy takes effect at frame end, but the list is emptied at once so later code never sees
    /// the old arrows.
    /// </summary>
    public void ClearArrows()
    {
        // Destroy existing arrows
        foreach (var arrow in arrows)
        {
            Destroy(arrow);
        }
        arrows.Clear();
    }

    /// <summary>
    /// Rebuilds every arrow from scratch; nothing is kept between calls, so any per-segment hiding
    /// is lost.
    /// </summary>
    public void UpdateArrows()
    {
        if (isCreate == true)
        {
        if (lineRenderer.gameObject != null)
        {
                    // Clearing before the count check means a line with fewer than 2 points ends
                    // up with no arrows at all.
                    ClearArrows();
                    if (lineRenderer.positionCount < 2)
                    {
                        return;

                    }
            // Iterate through each point in the LineRenderer
            for (int i = 0; i < lineRenderer.positionCount - 1; i++)
            {
                Vector3 globalStartPoint = lineRenderer.GetPosition(i);
                Vector3 globalEndPoint = lineRenderer.GetPosition(i + 1);
                float totalDistance = Vector3.Distance(globalStartPoint, globalEndPoint);
                        // Branched or dead-end lines get arrows from 20 units up, other lines only
                        // from 30; shorter segments get none.
                        if (lc.isbranched == true || lc.blindline == true)
                        {
                            if (totalDistance >= 20)
                            {
                                // Calculate how many arrows to place in between based on interval spacing
                                int arrowsCount = Mathf.CeilToInt(totalDistance / arrowSpacing);
                                // Place arrows evenly spaced between the two points
                                for (int j = 0; j < arrowsCount; j++)
                                {
                                    // Calculate the position of the arrow in between using a custom offset
                                    float t = (j + 0.5f + arrowOffset) / arrowsCount;
                                    Vector3 arrowPosition = Vector3.Lerp(globalStartPoint, globalEndPoint, t);
                                    // Calculate the direction (flip if needed)
                                    Vector3 direction = flipDirection
                                        ? (globalStartPoint - globalEndPoint)
                                        : (globalEndPoint - globalStartPoint);
                                    // The prefab is taken to point along +X, so it is turned from
                                    // right to the segment direction.
                                    Quaternion arrowRotation = Quaternion.FromToRotation(Vector3.right, direction);

                                    // Instantiate arrow prefab at the calculated position
                                    arrowPosition.z = 0;
                                    GameObject arrow = Instantiate(arrowPrefab, arrowPosition, arrowRotation, transform);
                                    arrow.name = "Arrow";
                                    arrows.Add(arrow);
                                    // Local z is zeroed as well, since a parent with non-zero z
                                    // would move the world-space z=0 off the parent plane.
                                    Vector3 loc = arrow.transform.localPosition;
                                    loc.z = 0;
                                    arrow.transform.localPosition = loc;
                                }
                            }
                            
                        }else
                        {
                            if (totalDistance >= 30)
                            {
                                // Calculate how many arrows to place in between based on interval spacing
                                int arrowsCount = Mathf.CeilToInt(totalDistance / arrowSpacing);
                                // Place arrows evenly spaced between the two points
                                for (int j = 0; j < arrowsCount; j++)
                                {
                                    // Calculate the position of the arrow in between using a custom offset
                                    float t = (j + 0.5f + arrowOffset) / arrowsCount;
                                    Vector3 arrowPosition = Vector3.Lerp(globalStartPoint, globalEndPoint, t);
                                    // Calculate the direction (flip if needed)
                                    Vector3 direction = flipDirection
                                        ? (globalStartPoint - globalEndPoint)
                                        : (globalEndPoint - globalStartPoint);
                                    Quaternion arrowRotation = Quaternion.FromToRotation(Vector3.right, direction);

                                    // Instantiate arrow prefab at the calculated position
                                    arrowPosition.z = 0;
                                    GameObject arrow = Instantiate(arrowPrefab, arrowPosition, arrowRotation, transform);
                                    arrow.name = "Arrow";
                                    arrows.Add(arrow);
                                    Vector3 loc = arrow.transform.localPosition;
                                    loc.z = 0;
                                    arrow.transform.localPosition = loc;
                                }
                            }
                        }
            }
        }
        }
    }

    

    public void FlipIt()
    {
        flipDirection = true;
    }

    public void FlipItAgain()
    {
        flipDirection = false;
    }

    public void DisableArrowsForSegment(int segmentIndex)
    {
        if (lineRenderer != null)
        {
            // Make sure the segment index is valid
            if (segmentIndex < 0 || segmentIndex >= lineRenderer.positionCount - 1)
            {
                return;
            }

            Vector3 segmentStart = lineRenderer.GetPosition(segmentIndex);
            Vector3 segmentEnd = lineRenderer.GetPosition(segmentIndex + 1);

            // Iterate over each arrow and check if it's on the specified segment
            for (int i = 0; i < arrows.Count; i++)
            {
                GameObject arrow = arrows[i];
                Vector3 arrowPosition = arrow.transform.position;

                // Check if the arrow is in between this segment's start and end points
                if (IsPointOnSegment(arrowPosition, segmentStart, segmentEnd))
                {
                    // Hidden arrows stay in the list, so ClearArrows still destroys them.
                    arrow.SetActive(false);
                }
            }
        }
    }

    private bool IsPointOnSegment(Vector3 point, Vector3 segmentStart, Vector3 segmentEnd)
    {
        // Check if the distance from the point to segment start and end sums up to the segment length (approx)
        float distanceToStart = Vector3.Distance(point, segmentStart);
        float distanceToEnd = Vector3.Distance(point, segmentEnd);
        float segmentLength = Vector3.Distance(segmentStart, segmentEnd);

        // Allow a small margin for floating-point precision errors
        return Mathf.Approximately(distanceToStart + distanceToEnd, segmentLength);
    }

    public void ToggleArrows()
    {
        if (isCreate == true)
        {
            isCreate = false;
        }else
        {
            isCreate = true;
        }
    }
}
