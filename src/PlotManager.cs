using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tests points against the child plot shapes. Sibling order decides which shape is on top where
/// shapes overlap.
/// </summary>
public class PlotManager : MonoBehaviour
{
    /// <summary>
    /// True only when the point lies inside linegen's own shape and no other active shape that
    /// overlaps the point outranks it. Every child must have a LineGenerator.
    /// </summary>
    public bool IsPointInMesh(Vector3 worldPoint, LineGenerator linegen)
    {
        foreach (Transform child in transform) // Loop through plot objects
        {
            List<Vector3> vertices = new List<Vector3>();
            // Retrieve the LineGenerator component
            LineGenerator lineGenerator = child.gameObject.GetComponent<LineGenerator>();
            if (lineGenerator.Points != null)
            {
                foreach (GameObject point in lineGenerator.Points)
                {
                    // Use the point's world position
                    vertices.Add(point.transform.position);
                }

                // Vertices are built for every child, but only the child that is linegen itself
                // can return true.
                if (IsPointInPolygon(worldPoint, vertices) && child.gameObject == linegen.gameObject)
                {
                    if (!IsPointInOtherMeshes(worldPoint, linegen))
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Every other active shape that contains the point is considered; any one of them after
    /// linegen in sibling order covers it.
    /// </summary>
    private bool IsPointInOtherMeshes(Vector3 worldPoint, LineGenerator linegen)
    {
        foreach (Transform child in transform) // Loop through plot objects
        {
            if (child.gameObject.activeSelf && child != linegen.transform)
            {
                LineGenerator lineGenerator = child.gameObject.GetComponent<LineGenerator>();
                List<Vector3> vertices = new List<Vector3>();

                if (lineGenerator.Points != null)
                {
                    foreach (GameObject point in lineGenerator.Points)
                    {
                        // Use the point's world position
                        vertices.Add(point.transform.position);
                    }

                    if (IsPointInPolygon(worldPoint, vertices))
                    {
                        // True means linegen has the lower sibling index, so a hit on linegen is
                        // rejected.
                        if (CompareSiblingOrder(linegen.transform, child))
                            return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when a comes before b among siblings. The result of FindCommonParent is not used, so
    /// the indices are only meaningful for transforms under the same parent.
    /// </summary>
    bool CompareSiblingOrder(Transform a, Transform b)
    {
        // Check if both objects are not null
        if (a == null || b == null)
        {
            return false;
        }

        Transform parent = FindCommonParent(a, b);

        // Compare the sibling indices of the objects in the hierarchy
        int aSiblingIndex = a.GetSiblingIndex();
        int bSiblingIndex = b.GetSiblingIndex();

        return aSiblingIndex < bSiblingIndex; // Returns nearest object
    }

    /// <summary>
    /// Each list starts with the transform itself, so if one transform is an ancestor of the other,
    /// that transform is the result.
    /// </summary>
    Transform FindCommonParent(Transform a, Transform b)
    {
        // Check if both objects are not null
        if (a == null || b == null)
        {
            return null;
        }

        Transform commonParent = null;
        List<Transform> aParents = new List<Transform>();
        List<Transform> bParents = new List<Transform>();

        // Collect parents of object a
        while (a != null)
        {
            aParents.Add(a);
            a = a.parent;
        }

        // Collect parents of object b
        while (b != null)
        {
            bParents.Add(b);
            b = b.parent;
        }

        // Iterate through both lists to find a common parent
        for (int i = 0; i < aParents.Count; i++)
        {
            for (int j = 0; j < bParents.Count; j++)
            {
                if (aParents[i] == bParents[j])
                {
                    commonParent = aParents[i];
                    break;
                }
            }

            if (commonParent != null)
                break;
        }

        return commonParent;
    }

    // Function to check if a point is inside a polygon
    public bool IsPointInPolygon(Vector3 point, List<Vector3> polygon)
    {
        int polygonLength = polygon.Count, i = 0;
        bool inside = false;

        if (polygonLength == 0)
            return false;

        // Start with the polygon's last point as the previous vertex
        float pointX = point.x, pointY = point.y;
        float startX, startY, endX, endY;
        Vector3 endPoint = polygon[polygonLength - 1];
        endX = endPoint.x;
        endY = endPoint.y;

        while (i < polygonLength)
        {
            startX = endX; // Current end becomes the new start
            startY = endY;
            endPoint = polygon[i++];
            endX = endPoint.x;
            endY = endPoint.y;

            // If the segment crosses the point's horizontal line to its right, whether the point is inside or not changes.
            inside ^= (endY > pointY ^ startY > pointY) &&
                /* Is the point's x-value to the left of the crossing's x-value? if so -> true */
                    ((pointX - endX) < (startX - endX) * (pointY - endY) / (startY - endY));
        }

        return inside;
    }



}
