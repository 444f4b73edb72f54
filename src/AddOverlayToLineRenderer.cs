/*
 * Builds one overlay object per segment of the LineRenderer, plus a reference object for each
 * segment longer than 6 units. Start caches the lineController and its arrow renderer, then calls
 * UpdateOverlays, which does nothing while that controller is unset. UpdateOverlays walks
 * consecutive position pairs. It reuses overlays from the overlays dictionary by segment index and
 * references found by name under ReferenceParent, sizes and angles both to the segment, then hides
 * overlay children past the segment count. Clear only hides these objects, while CleanUp destroys
 * the surplus ones.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

[RequireComponent(typeof(LineRenderer))]
public class AddOverlayToLineRenderer : MonoBehaviour
{
    [Header("LineRenderer")]
    public LineRenderer lineRenderer;

    [Header("Overlay")]
    public GameObject overlayPrefab;
    public string overlayName = "Overlay";
    public int overlayCount = 0;
    /// <summary>
    /// Keyed by segment index (0 for the segment from position 0 to 1). A value can be an object
    /// destroyed by CleanUp; Unity's null comparison reports it as null, and GetOrCreateOverlay
    /// then replaces it.
    /// </summary>
    public Dictionary<int, GameObject> overlays = new Dictionary<int, GameObject>();

    [Header("Reference")]
    public GameObject ReferencePrefab;
    public Transform ReferenceParent;

    ArrowLineRenderer arrowlinerenderer;
    lineController lc;

    /// <summary>
    /// Set to ReferenceParent.childCount after each GetOrCreateReference call, so it counts
    /// inactive references as well as the ones in use.
    /// </summary>
    public int referenceCount;

    void Start()
    {
        // The arrow renderer and lc both come from the lineController on the LineRenderer's own
        // game object.
        arrowlinerenderer = lineRenderer.gameObject.GetComponent<lineController>().arrowlinerenderer;
        lc = lineRenderer.gameObject.GetComponent<lineController>();
        UpdateOverlays();
    }

    public void Clear()
    {
        if (overlays != null)
        {
            // Iterates a ToList snapshot of the values. The null checks skip entries whose objects
            // have been destroyed.
            foreach (GameObject overlayObject in overlays.Values.ToList())
            {
                if (overlayObject != null && overlayObject.gameObject != null)
                {
                    overlayObject.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            Debug.LogWarning("Overlays dictionary is null.");
        }

        // Hide all references
        if (ReferenceParent != null)
        {
            // Hides every child of ReferenceParent by position, whatever its name, so references
            // created elsewhere under that parent are hidden too.
            for (int i = 0; i < ReferenceParent.childCount; i++)
            {
                Transform referenceObject = ReferenceParent.GetChild(i);
                if (referenceObject != null && referenceObject.gameObject != null)
                {
                    referenceObject.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            Debug.LogWarning("ReferenceParent is null.");
        }
    }

    public void UpdateOverlays()
    {
        if (lc == null)
        {
            Debug.LogError("lineController component not found on LineRenderer's game object.");
            return;
        }

        // With 4 positions there are 3 segments (i = 0, 1, 2). With 0 or 1 positions the loop does
        // not run, and only DisableExcessOverlays acts.
        int positionCount = lineRenderer.positionCount;
        // Counts long segments only, so reference names stay consecutive. If segments 0, 1 and 2
        // are 10, 3 and 8 units long, segment 0 gets Reference[1] and segment 2 gets Reference[2].
        int referenceIndex = 0;

        for (int i = 0; i < positionCount - 1; i++)
        {
            Vector3 startPoint3D = lineRenderer.GetPosition(i);
            Vector3 endPoint3D = lineRenderer.GetPosition(i + 1);

            Vector3 midPoint3D = (startPoint3D + endPoint3D) / 2;

            GameObject overlayObject = GetOrCreateOverlay(i);

            // The 6-unit threshold is a full 3D distance, so a z difference alone can make a
            // segment count as long.
            if (Vector3.Distance(startPoint3D, endPoint3D) > 6)
            {
                // Add reference
                GameObject referenceObject = GetOrCreateReference(referenceIndex, midPoint3D);

                // The overlay is sized first: the reference is no longer than it.
                if (overlayObject != null)
                {
                    // The overlay is bound to this reference inside SetupOverlay, and
                    // SetupReference then reads the overlay's sizeDelta.
                    SetupOverlay(overlayObject, startPoint3D, endPoint3D, midPoint3D, referenceObject);
                }

                if (referenceObject != null)
                {
                    SetupReference(referenceObject, midPoint3D, startPoint3D, endPoint3D, i, overlayObject);
                    referenceIndex++;
                }
            }
            else
            {
                // Short segments get an overlay with no reference binding. Any reference left from
                // an earlier pass is not touched here.
                SetupOverlay(overlayObject, startPoint3D, endPoint3D, midPoint3D, null);
            }
        }
        // Hiding works by child order under this transform, not by dictionary key.
        DisableExcessOverlays(positionCount);
    }

    private GameObject GetOrCreateOverlay(int index)
    {
        // Overlays are keyed by segment index. Reused ones are reactivated (one destroyed by
        // CleanUp is made anew), and names go on counting up from overlayCount.
        if (overlays.TryGetValue(index, out GameObject overlayObject) && overlayObject != null)
        {
            overlayObject.SetActive(true);
        }
        else
        {
            overlayObject = Instantiate(overlayPrefab, transform);
            // Names count up across every creation. With overlayCount at 3, a new overlay is named
            // Overlay[4], whatever index it fills.
            overlayObject.name = $"{overlayName}[{overlayCount + 1}]";
            overlays[index] = overlayObject;
            overlayCount++; // Increment overlay count
        }

        // Scale is reset on every call, so both reused and new overlays start at unit scale before
        // being sized.
        overlayObject.transform.localScale = Vector3.one;

        return overlayObject;
    }

    private GameObject GetOrCreateReference(int index, Vector3 midPos)
    {
        // Names are 1-based: index 0 looks for and creates "Reference[1]".
        string referenceName = $"Reference[{index + 1}]"; // Generate reference name

        GameObject referenceObject = null;

        // Find existing reference object by name
        foreach (Transform child in ReferenceParent)
        {
            // Linear search by name; the first matching child wins and is reactivated.
            if (child.name == referenceName)
            {
                referenceObject = child.gameObject;
                referenceObject.SetActive(true);
                break;
            }
        }

        // If not found, instantiate a new one
        if (referenceObject == null)
        {
            referenceObject = Instantiate(ReferencePrefab, ReferenceParent);
            referenceObject.name = referenceName;
        }

        // Update reference count
        referenceCount = ReferenceParent.childCount;

        // Position it at the midpoint
        referenceObject.transform.position = midPos;

        // The midpoint set here is provisional; SetupReference later shifts the object by a
        // rotated offset.
        return referenceObject;
    }

    private void SetupOverlay(GameObject overlayObject, Vector3 startPos, Vector3 endPos, Vector3 midPos, GameObject referenceObject)
    {
        RectTransform overlayRectTransform = overlayObject.GetComponent<RectTransform>();
        if (overlayRectTransform == null)
        {
            Debug.LogError("Overlay Object does not have a RectTransform component.");
            return;
        }

        float lineLength = Vector3.Distance(startPos, endPos);
        float lineWidth = lineRenderer.startWidth;

        // Width is the segment length and height is five times the line's start width. A 10-unit
        // segment drawn with width 0.2 gives a 10 × 1 rect.
        overlayRectTransform.sizeDelta = new Vector2(lineLength, lineWidth * 5f);
        // The angle uses x and y only. From (0,0) to (3,3) the result is 45°; any z difference
        // affects length but not angle.
        overlayRectTransform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(endPos.y - startPos.y, endPos.x - startPos.x) * Mathf.Rad2Deg);

        overlayObject.transform.rotation = overlayRectTransform.rotation;
        overlayObject.transform.position = midPos;
        overlayObject.SetActive(true);

        if (referenceObject != null)
        {
            OverlayLine overlayLineComponent = overlayObject.GetComponent<OverlayLine>();
            if (overlayLineComponent == null)
            {
                Debug.LogError("Overlay Object does not have an OverlayLine component.");
                return;
            }

            // The reference is bound and activated before UpdateBindedRefOverlay runs, so that
            // call sees an active bound reference.
            overlayLineComponent.BindedRef = referenceObject.gameObject;
            referenceObject.SetActive(true);
            overlayLineComponent.UpdateBindedRefOverlay();
        }
    }

    private void SetupReference(GameObject referenceObject, Vector3 midPos, Vector3 startPos, Vector3 endPos, int index, GameObject overlayObject)
    {
        RectTransform referenceRectTransform = referenceObject.GetComponent<RectTransform>();
        if (referenceRectTransform == null)
        {
            Debug.LogError("Reference Object does not have a RectTransform component.");
            return;
        }

        RectTransform overlayRectTransform = overlayObject.GetComponent<RectTransform>();
        if (overlayRectTransform == null)
        {
            Debug.LogError("Overlay Object does not have a RectTransform component.");
            return; // Exit if overlayObject's RectTransform is not found
        }

        float lineLength = Vector3.Distance(startPos, endPos);
        float overlayLength = overlayRectTransform.sizeDelta.x;

        // Takes the smaller of the segment length and the overlay width set earlier. If
        // SetupOverlay sized the overlay, the two are equal.
        float lengthToSet = Mathf.Min(lineLength, overlayLength);

        // Height is a fixed 20, independent of the line width.
        referenceRectTransform.sizeDelta = new Vector2(lengthToSet, 20f);
        referenceRectTransform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(endPos.y - startPos.y, endPos.x - startPos.x) * Mathf.Rad2Deg);
        referenceObject.transform.rotation = referenceRectTransform.rotation;

        ReferenceScript referenceScriptComponent = referenceObject.GetComponentInChildren<ReferenceScript>();
        if (referenceScriptComponent == null)
        {
            Debug.LogError("Reference Object does not have a ReferenceScript component.");
            return;
        }

        // dot1 and dot2 come from the lineController lookup with arguments 0 and 1; the overlay is
        // stored as well.
        referenceScriptComponent.dot1 = lc.FindNearByDotsByPoint(referenceObject, 0);
        referenceScriptComponent.dot2 = lc.FindNearByDotsByPoint(referenceObject, 1);
        referenceScriptComponent.BindedOverlay = overlayObject;

        // The rounded length decides arrows: on a plain line, under 30 disables them for this
        // segment index. On a blind or branched line the limit is 20. The two tests are mutually
        // exclusive.
        float referenceLength = referenceScriptComponent.RoundLength(lengthToSet);

        // Check any small lines
        if (!lc.blindline && !lc.isbranched && referenceLength < 30)
        {
            arrowlinerenderer.DisableArrowsForSegment(index);
        }

        if ((lc.blindline || lc.isbranched) && referenceLength < 20)
        {
            arrowlinerenderer.DisableArrowsForSegment(index);
        }

        float yOffset = 12f;
        Vector3 offset = Vector3.up * yOffset;
        // The 12-unit lift is applied along the reference's rotated local up, perpendicular to the
        // segment, and TransformVector includes the object's scale. It is applied before
        // AdjustReferenceRotation, so the side is set by the unflipped angle.
        Vector3 worldSpaceOffset = referenceObject.transform.TransformVector(offset);
        referenceObject.transform.position = midPos + worldSpaceOffset;

        AdjustReferenceRotation(referenceObject);
    }

    private void AdjustReferenceRotation(GameObject referenceObject)
    {
        RectTransform referenceRectTransform = referenceObject.GetComponent<RectTransform>();
        if (referenceRectTransform == null)
        {
            Debug.LogError("Reference Object does not have a RectTransform component.");
            return;
        }

        // rotationZ is the angle measured clockwise. Both branches reduce to the original z minus
        // 180. For z = 135, rotationZ = 225, giving 180 − 225 = −45. For z = 225, rotationZ = 135,
        // giving 45. Angles outside those ranges keep their rotation.
        float rotationZ = (360f - referenceObject.transform.rotation.eulerAngles.z) % 360f;
        if (rotationZ > 90 && rotationZ <= 180)
        {
            referenceRectTransform.rotation = Quaternion.Euler(0, 0, 180f - rotationZ);
        }
        else if (rotationZ > 180 && rotationZ <= 270)
        {
            referenceRectTransform.rotation = Quaternion.Euler(0, 0, 180f - rotationZ);
        }
        referenceObject.transform.rotation = referenceRectTransform.rotation;
    }

    private void DisableExcessOverlays(int positionCount)
    {
        // Hides children from index positionCount − 1 onward. With 4 positions, child 3 and later
        // are hidden. Max(…, 0) makes an empty line hide every child.
        for (int j = Mathf.Max(positionCount - 1, 0); j < transform.childCount; j++)
        {
            transform.GetChild(j).gameObject.SetActive(false);
        }
    }

    // CleanUp Overlays
    public void CleanUp()
    {
        if (lc == null)
        {
            Debug.LogError("lineController component not found on LineRenderer's game object.");
            return;
        }

        Debug.Log("CleanUp Overlays!");

        if (lineRenderer == null)
        {
            Debug.LogError("LineRenderer component not found.");
            return;
        }

        // Delete extra overlays
        int overlayEndIndex = Mathf.Max(lineRenderer.positionCount - 1, 0);
        // With 4 positions, overlayEndIndex is 3 and children from index 4 upward are destroyed.
        // Destroy is deferred to the end of the frame, so childCount does not shrink during the
        // loop.
        for (int i = transform.childCount - 1; i >= overlayEndIndex + 1; i--)
        {
            Transform overlayTransform = transform.GetChild(i);
            if (overlayTransform != null)
            {
                Destroy(overlayTransform.gameObject);
            }
        }

        if (ReferenceParent == null)
        {
            Debug.LogError("ReferenceParent transform not assigned.");
            return;
        }

        // Delete extra references
        int startMidpoint = Mathf.Max(lc.dots.Count - 1, 0);
        // Keeps the first lc.dots.Count − 1 references by child index and destroys the rest. With
        // 5 dots, children 0–3 stay.
        int deletedCount = 0;

        for (int i = ReferenceParent.childCount - 1; i >= startMidpoint; i--)
        {
            Transform referenceTransform = ReferenceParent.GetChild(i);
            if (referenceTransform != null)
            {
                deletedCount++;
                Destroy(referenceTransform.gameObject);
            }
        }

        Debug.Log((deletedCount.ToString()) + " References Deleted!");
    }

}
