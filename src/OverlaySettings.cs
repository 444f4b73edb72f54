using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts the background overlay into an edit mode where it can be moved and scaled, and restores the
/// normal tools afterwards.
/// </summary>
public class OverlaySettings : MonoBehaviour
{
    DrawingManager drawingManager;
    PanScript panScript;
    MessagePromptScript prompt;
    [Header("")]
    public GameObject MoveBttn;
    [Header("")]
    public bool isCustomOverlay;
    public bool isMaps;
    [Header("UI")]
    public GameObject MainToolsContent;
    public Camera cam;
    private Toolbar toolbar;
    private GridManager grid;
    private RawImageInput rawImageScript;
    private OverlayManager overlayManager;

    public void Start()
    {
        // Find necessary components from the scene
        toolbar = FindFirstObjectByType<Toolbar>();
        drawingManager = FindFirstObjectByType<DrawingManager>();
        overlayManager = GetComponent<OverlayManager>();
    }

    public void InitComponents()
    {
        grid = FindFirstObjectByType<GridManager>();
        rawImageScript = grid.overlayImage.GetComponent<RawImageInput>(); // Get RawImageInput component
    }

    public void AdjustPosition()
    {
        // Find necessary components from the scene
        drawingManager = FindFirstObjectByType<DrawingManager>();
        panScript = FindFirstObjectByType<PanScript>();
        prompt = FindFirstObjectByType<MessagePromptScript>();
        grid = FindFirstObjectByType<GridManager>();
        rawImageScript = grid.overlayImage.GetComponent<RawImageInput>(); // Get RawImageInput component

        // Check if the necessary components are not null
        if (drawingManager != null && panScript != null && prompt != null)
        {
            // Enable editing mode
            panScript.FocusOn(drawingManager.overlayImage.gameObject);
            // Zoom is set before panning is disabled, so the view stays fixed on the overlay for
            // the whole edit.
            panScript.SetZoom(1000);
            panScript.enabled = false;
            var Source = drawingManager.overlayImage.GetComponent<RawImage>();

            // The overlay only receives pointer events while editing; Done turns this back off so
            // it does not block clicks on the drawing.
            Source.raycastTarget = true;

            MainToolsContent.SetActive(false);
            toolbar.ToolsUI.SetActive(false);
            toolbar.ExportModeBttn.interactable = false;
            toolbar.ExportToImageBttn.interactable = false;
            toolbar.Footer.SetActive(false);
            toolbar.ImageEditor.SetActive(true);

            // Done relies on panScript and rawImageScript set here, so AdjustPosition must run
            // before Done.
            rawImageScript.isEdit = true; // Set edit mode to true for RawImageInput
        }
    }

    public void ResetPosition()
    {
        // Find the DrawingManager component in the scene
        drawingManager = FindFirstObjectByType<DrawingManager>();

        if (drawingManager != null)
        {
            // Get the RawImage and RectTransform of the overlay image
            RawImage rawImage = drawingManager.overlayImage.gameObject.GetComponent<RawImage>();
            RectTransform rectTransform = drawingManager.overlayImage.gameObject.GetComponent<RectTransform>();

            if (rawImage != null && rectTransform != null)
            {
                // Reset the position, scale, and UV rect of the RawImage
                rawImage.uvRect = new Rect(0, 0, 1, 1); // Reset UV rectangle to original set
                rectTransform.localScale = Vector3.one; // Reset scale
                rectTransform.offsetMin = new Vector2(0f, 0f); // Set minimum corner
                rectTransform.offsetMax = new Vector2(0f, 0f); // Set maximum corner

                // Show the MoveBttn
                MoveBttn.SetActive(true);

                // Set Scale Sliders to 1
                overlayManager.ImageScaleSlider.SetValueWithoutNotify(1f);
                overlayManager.ImageScaleSlider2.SetValueWithoutNotify(1f);

                // Adjust RawImage size based on aspect ratio
                AdjustRawImageSize(rawImage);
            }
            else
            {
                Debug.LogError("RawImage or RectTransform component not found on BackgroundImage.");
            }
        }
        else
        {
            Debug.LogError("DrawingManager not found.");
        }
    }

    /// <summary>
    /// Slider values up to 1 shrink the whole rect; values above 1 keep full size and crop the
    /// texture with uvRect, which zooms in.
    /// </summary>
    public void SetScale(CustomSlider slider)
    {
        float sliderValue = slider.value;
        drawingManager = FindFirstObjectByType<DrawingManager>();
        RawImage rawImage = drawingManager.overlayImage.gameObject.GetComponent<RawImage>();
        RectTransform rectTransform = drawingManager.overlayImage.gameObject.GetComponent<RectTransform>();

        if (rawImage != null && rectTransform != null)
        {
            if (sliderValue <= 1.0f)
            {
                // Maps 0.1..1 onto a scale of 0.5..1. For example, 0.55 gives t = 0.5 and a scale
                // of 0.75. A value below 0.1 gives a negative t, which Lerp clamps to 0.5.
                float scale = Mathf.Lerp(0.5f, 1.0f, (sliderValue - 0.1f) / (1.0f - 0.1f));
                rectTransform.localScale = new Vector3(scale, scale, 1);
                rawImage.uvRect = new Rect(0, 0, 1, 1);
            }
            else
            {
                rectTransform.localScale = Vector3.one;
                // Maps 1..5 onto a visible UV size of 1..0.5. For example, 3 gives t = 0.5 and
                // uvScale 0.75, so 75% of the texture is shown, which is about 1.33x zoom.
                float uvScale = Mathf.Lerp(1.0f, 0.5f, (sliderValue - 1.0f) / (5.0f - 1.0f));
                // The offset centres the crop. With uvScale 0.75 the rect starts at 0.125 on each
                // axis.
                rawImage.uvRect = new Rect((1f - uvScale) / 2f, (1f - uvScale) / 2f, uvScale, uvScale);
            }

        }
        else
        {
            Debug.LogError("No RawImage or RectTransform component found on the BackgroundImage.");
        }
    }

    /// <summary>
    /// Reverses AdjustPosition. ImageEditor is not hidden here.
    /// </summary>
    public void Done()
    {
        drawingManager.overlayImage.gameObject.GetComponent<RawImage>().raycastTarget = false;
        MainToolsContent.SetActive(true);
        MoveBttn.SetActive(true);
        panScript.enabled = true;
        toolbar.ToolsUI.SetActive(true);
        toolbar.ExportModeBttn.interactable = true;
        toolbar.ExportToImageBttn.interactable = true;
        toolbar.Footer.SetActive(true);
        rawImageScript.isEdit = false; // Set edit mode to false for RawImageInput
    }
    /// <summary>
    /// Shrinks one axis of the rect so it matches the texture's aspect ratio; the other axis keeps
    /// its size.
    /// </summary>
    private void AdjustRawImageSize(RawImage rawImage)
    {
        RectTransform rectTransform = rawImage.rectTransform;

        if (rawImage.texture == null)
        {
            Debug.LogWarning("RawImage does not have a texture assigned.");
            return;
        }

        float textureAspectRatio = (float)rawImage.texture.width / (float)rawImage.texture.height;
        float currentWidth = rectTransform.rect.width;
        float currentHeight = rectTransform.rect.height;

        // Calculate new dimensions to maintain aspect ratio
        if (currentWidth / currentHeight > textureAspectRatio)
        {
            // RawImage width is relatively larger than texture aspect ratio
            float newWidth = currentHeight * textureAspectRatio;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
        }
        else
        {
            // RawImage height is relatively larger than texture aspect ratio
            float newHeight = currentWidth / textureAspectRatio;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        }
    }
}
