/*
 * Gives other code one place to read and write how the drawing's overlay RawImage looks: its
 * scale, UV rectangle and edge offsets. It also reads the drawing's name and the grid's SquaresY.
 * FileName, GridSize and isDefault only hold current values after GetDrawingInfo has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class DrawingManager : MonoBehaviour
{
    
    [Header("General")]
    public string FileName;
    public string FilePath;
    public bool isDefault;

    [Header("Grid")]
    public float GridSize;


    
    [Header("Drawing")]
    public GameObject Drawing;
    public RawImage overlayImage;

    private GridManager grid;

    
    

    private ZoomSlider zoomSlider;




    /// <summary>
    /// Enables the first ZoomSlider found in the scene when this object starts.
    /// </summary>
    public void Start()
    {
        zoomSlider = FindFirstObjectByType<ZoomSlider>();
        zoomSlider.enabled = true;
    }
    public void GetDrawingInfo()
    {
        grid = FindFirstObjectByType<GridManager>();

        FileName = Drawing.name;

        GridSize = grid.SquaresY;

        // A drawing whose object is named exactly "Untitled" counts as the default one.
        if (FileName == "Untitled") isDefault = true;
        else isDefault = false;
    }

    public Vector3 GetImageScale()
    {
        
       return overlayImage.gameObject.transform.localScale;
    }

    public void SetImageScale(Vector3 Scale)
    {

        overlayImage.gameObject.transform.localScale = Scale;
    }

    public Vector2 GetUV_XY()
    {
        return new Vector2(overlayImage.uvRect.x, overlayImage.uvRect.y);
    }

    public Vector2 GetUV_WH()
    {
        return new Vector2(overlayImage.uvRect.width, overlayImage.uvRect.height);
    }

    public void SetUV(Vector2 XY, Vector2 WH)
    {
         if (overlayImage == null)
        {
            Debug.LogError("RawImage component is not initialized.");
            return;
        }

        // Ensure values are within valid range
        if (WH.x <= 0 || WH.y <= 0)
        {
            Debug.LogError("Width and height must be greater than zero.");
            return;
        }

        // Each value is clamped to 0..1, so XY (1.3, -0.2) with WH (2, 0.5) gives Rect(1, 0, 1,
        // 0.5). A zero or negative width or height was already rejected above instead of being
        // clamped.
        float x = Mathf.Clamp01(XY.x);
        float y = Mathf.Clamp01(XY.y);
        float width = Mathf.Clamp01(WH.x);
        float height = Mathf.Clamp01(WH.y);

        // Update UV Rect
        overlayImage.uvRect = new Rect(x, y, width, height);
    }   

    /// <summary>
    /// Returns the insets as (left, top, right, bottom); positive left and right count inward,
    /// positive top and bottom count outward. For example, offsetMin (10, -20) with offsetMax (-30,
    /// 40) gives (10, 40, 30, 20).
    /// </summary>
    public Vector4 GetBgRectSize()
    {

        RectTransform rectTransform = overlayImage.gameObject.GetComponent<RectTransform>();

        float left = rectTransform.offsetMin.x;
        float top = rectTransform.offsetMax.y;
        float right = -rectTransform.offsetMax.x;
        float bottom = -rectTransform.offsetMin.y;

        return new Vector4(left, top, right, bottom);

    }

    /// <summary>
    /// Passing (10, 40, 30, 20) restores offsetMin (10, -20) and offsetMax (-30, 40), so a value
    /// read with GetBgRectSize round-trips.
    /// </summary>
    public void SetBgRectSize(Vector4 values)
    {
        float left = values.x;
        float top = values.y;
        float right = values.z;
        float bottom = values.w;

        if (overlayImage == null)
        {
            Debug.LogError("BackgroundImage RectTransform is not assigned.");
            return;
        }

        RectTransform rectTransform = overlayImage.gameObject.GetComponent<RectTransform>();  

        // The inverse of GetBgRectSize: bottom goes back into offsetMin.y and top into offsetMax.y.
        Vector2 offsetMin = new Vector2(left, -bottom);
        Vector2 offsetMax = new Vector2(-right, top);

        // Apply to the custom RectTransform
        rectTransform.offsetMin = offsetMin;
        rectTransform.offsetMax = offsetMax;
    }
}
