/*
 * While isEdit is set, pans and zooms a RawImage in two stages. Below full size, scrolling changes
 * the RectTransform scale between 0.5 and 1. At full size, scrolling narrows or widens the uvRect
 * crop window instead. Dragging pans only while the image is cropped, following the grid cursor's
 * local movement. After each zoom step, a display scale is derived and pushed to two
 * OverlayManager sliders. Start looks up the managers and disables this component if no RawImage
 * is present.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RawImageInput : MonoBehaviour
{
    private RawImage rawImage;

    [Header("Pan Sensitivity")]

    [SerializeField] private float panSensitivity = 0.5f;

    [Header("Zoom Sensitivity")]
    public float zoomSensitivity = 0.4f;

    /// <summary>
    /// Grid cursor position from the previous pan step; the difference from it drives the pan.
    /// </summary>
    private Vector2 lastCursorPosition;
    private bool isDragging;
    private GridManager grid;
    private CursorManager cursorManager;
    private OverlayManager overlayManager;

    public bool isEdit;
    private bool isHovering;

    void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        overlayManager = FindFirstObjectByType<OverlayManager>();
        rawImage = GetComponent<RawImage>();
        if (rawImage == null)
        {
            Debug.LogError("No RawImage component found on this GameObject.");
            enabled = false;
        }
    }


    private void Update()
    {
        if (isEdit)
        {
            if (isDragging && IsZoomed())
            {
                HandleDragging();
            }
            HandleZooming();
        }
    }


    public void OnBeginDrag()
    {
        isDragging = true;
        lastCursorPosition = grid.cursor.transform.localPosition;
    }

    public void OnEndDrag()
    {
        isDragging = false;
    }

    public void OnHover()
    {
        if (isEdit && IsZoomed())
        {
            // isHovering records that the cursor mode was changed, so OnHoverExit restores the
            // default only in that case.
            isHovering = true;
            cursorManager.AddMode();
        }
    }

    public void OnHoverExit()
    {
        if (isEdit && isHovering)
        {
            isHovering = false;
            cursorManager.Default();
        }
    }


    void HandleDragging()
    {
        // For example, the cursor moves 20 right with sensitivity 0.5, giving a pan of 10. Over a
        // rect 200 wide, that is a uv offset of 0.05. The crop x then drops by 0.05, clamped to
        // 0..1-width.
        Vector2 delta = grid.cursor.transform.localPosition - (Vector3)lastCursorPosition;
        Vector2 panAmount = delta * panSensitivity;

        Vector2 uvOffset = new Vector2(panAmount.x / rawImage.rectTransform.rect.width, panAmount.y / rawImage.rectTransform.rect.height);
        rawImage.uvRect = new Rect(
            Mathf.Clamp(rawImage.uvRect.x - uvOffset.x, 0, 1 - rawImage.uvRect.width),
            Mathf.Clamp(rawImage.uvRect.y - uvOffset.y, 0, 1 - rawImage.uvRect.height),
            rawImage.uvRect.width,
            rawImage.uvRect.height
        );

        lastCursorPosition = grid.cursor.transform.localPosition;
    }

    void HandleZooming()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");

        // With no scroll this frame, nothing changes, and the sliders are not updated.
        if (Mathf.Approximately(scroll, 0)) return;

        RectTransform rt = rawImage.GetComponent<RectTransform>();


        // Scroll Up
        float currentScale = rt.localScale.x;
        Rect uvRect = rawImage.uvRect;
        if (scroll > 0)
        {

            // Zoom In
            if (currentScale < 1f)
            {
                // Wider and Bigger
                float newScale = Mathf.Clamp(currentScale + scroll * zoomSensitivity, 0.5f, 1f);
                rt.localScale = new Vector3(newScale, newScale, 1);
            }
            else
            {

                // Zoom In
                float scaleFactor = 1 - scroll * zoomSensitivity;
                float newWidth = Mathf.Clamp(uvRect.width * scaleFactor, 0.5f, 1f);
                float newHeight = Mathf.Clamp(uvRect.height * scaleFactor, 0.5f, 1f);

                // Calculate the center shift after scaling
                float centerShiftX = uvRect.width - newWidth;
                float centerShiftY = uvRect.height - newHeight;

                uvRect = new Rect(
                    Mathf.Clamp(uvRect.x + centerShiftX / 2, 0, 1 - newWidth),
                    Mathf.Clamp(uvRect.y + centerShiftY / 2, 0, 1 - newHeight),
                    newWidth,
                    newHeight
                );
            }

            // Scroll Down
        }
        else if (scroll < 0)
        {
            // If uvRect is at full size, shrink the scale
            if (uvRect.width >= 1 && uvRect.height >= 1)
            {
                // Zoom Out
                float newScale = Mathf.Clamp(currentScale + scroll * zoomSensitivity, 0.5f, 1f);
                rt.localScale = new Vector3(newScale, newScale, 1);
            }
            else
            {
                // Zoom Out
                float scaleFactor = 1 - scroll * zoomSensitivity;
                float newWidth = Mathf.Clamp(uvRect.width * scaleFactor, 0.1f, 1f);
                float newHeight = Mathf.Clamp(uvRect.height * scaleFactor, 0.1f, 1f);

                // Calculate the center shift after scaling
                float centerShiftX = uvRect.width - newWidth;
                float centerShiftY = uvRect.height - newHeight;

                // Keep the view centered when zooming in or out, and the crop window inside 0..1
                uvRect = new Rect(
                    Mathf.Clamp(uvRect.x + centerShiftX / 2, 0, 1 - newWidth),
                    Mathf.Clamp(uvRect.y + centerShiftY / 2, 0, 1 - newHeight),
                    newWidth,
                    newHeight
                );

                // Snapping to the full rect makes IsZoomed false, so the next scroll down shrinks
                // the scale instead.
                if (uvRect.width >= 1 && uvRect.height >= 1)
                {
                    uvRect = new Rect(0, 0, 1, 1);
                }

            }
        }
        rawImage.uvRect = uvRect;


        float OverlayScale;
        // The scale is read again here, after this step's change.
        if (rt.localScale.x < 1)
        {
            // Scale 0.5..1 maps to 0.1..1.0, so 0.75 gives 0.55. At full scale, crop width 1..0.5
            // maps to 1..5, so width 0.75 gives 3.0.
            OverlayScale = Mathf.Lerp(0.1f, 1.0f, Mathf.InverseLerp(0.5f, 1f, rt.localScale.x));
        }
        else
        {
            float max = 1;
            float min = 0.5f;
            float t = Mathf.InverseLerp(max, min, uvRect.width);
            OverlayScale = Mathf.Lerp(1f, 5.0f, t);
        }
        // Round to one decimal for display
        OverlayScale = Mathf.Round(OverlayScale * 10f) / 10f;
        overlayManager.ImageScaleSlider.SetValueAndUpdateText(OverlayScale, false);
        overlayManager.ImageScaleSlider2.SetValueAndUpdateText(OverlayScale, false);
    }

    bool IsZoomed()
    {
        // Cropped on either axis counts as zoomed.
        return rawImage.uvRect.width < 1f || rawImage.uvRect.height < 1f;
    }

}
