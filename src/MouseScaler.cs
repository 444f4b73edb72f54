/*
 * Scales this element toward PanScript's zoom each frame. The zoom is rounded, divided by 2000 and
 * eased in with SmoothDamp over about smoothTime seconds, so zoom 1000.4 gives a target scale of
 * 0.5; Z scale is kept.
 */
using UnityEngine;

public class MouseScaler : MonoBehaviour
{
    public float smoothTime = 0.1f;

    private PanScript panelPanner;
    private RectTransform rectTransform;

    private float scaleVelocity;
    private float targetScale;

    private void Start()
    {
        panelPanner = FindFirstObjectByType<PanScript>();
        rectTransform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        targetScale = panelPanner.CurrentZoom;

        targetScale = Mathf.Round(targetScale);

        float currentScale = Mathf.SmoothDamp(rectTransform.localScale.x, targetScale / 2000, ref scaleVelocity, smoothTime);
        rectTransform.localScale = new Vector3(currentScale, currentScale, rectTransform.localScale.z);
       
    }
}
