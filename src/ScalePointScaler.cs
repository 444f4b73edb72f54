using UnityEngine;

/// <summary>
/// Keeps a shape's scale points the same size on screen: each point is scaled with the zoom,
/// 1 at referenceZoom, so zooming out does not shrink them out of reach.
/// </summary>
public class ScalePointScaler : MonoBehaviour
{
    [SerializeField] private float referenceZoom = 300;

    private PanScript panner;
    private ShapeScript shape;

    void Start()
    {
        panner = FindFirstObjectByType<PanScript>();
        shape = GetComponent<ShapeScript>();
    }

    void LateUpdate()
    {
        // ShapeScript's scale points are optional.
        if (shape.ScalePoints == null)
        {
            return;
        }

        float scale = panner.CurrentZoom / referenceZoom;
        foreach (Transform point in shape.ScalePoints.transform)
        {
            point.localScale = new Vector3(scale, scale, 1);
        }
    }
}
