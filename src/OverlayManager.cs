/*
 * Manages the reference overlay image and the transparency of the grid and the overlay.
 * SetOverlayViewer turns a texture into a sprite for OverlayViewer. The opacity methods write
 * slider values into the alpha of the grid, its lines and the overlay image. GridManager is found
 * in Start and found again whenever the reference is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayManager : MonoBehaviour
{
    Toolbar tb;
    GridManager grid;
    public Image OverlayViewer;
    public Button AddorRemoveOverlayBttn;
    public Toggle DrawingOptionsToggle;

    public float GridOpacity;
    public string gridType;
    public float ImageOpacity;

    public Slider GridSlider;
    public CustomSlider ImageScaleSlider;
    public CustomSlider ImageScaleSlider2;
    public CustomSlider ImageOpacitySlider;
    public CustomSlider ImageOpacitySlider2;

    public bool isoverlay;
    private void Start()
    {
        tb = FindFirstObjectByType<Toolbar>();
        grid = FindFirstObjectByType<GridManager>();
        OverlayViewer.sprite = null;
    }

    /// <summary>
    /// Only a Texture2D can become a sprite; null or any other texture is logged and ignored. On
    /// success the sprite is centred, the drawing options toggle is turned off and isoverlay is
    /// set.
    /// </summary>
    public void SetOverlayViewer(Texture overlayTexture)
    {
        if (overlayTexture != null)
        {
            // Convert Texture to Texture2D if needed
            Texture2D texture2D = overlayTexture as Texture2D; // Cast to Texture2D
            if (texture2D == null)
            {
                Debug.LogError("Overlay texture is not a Texture2D.");
                return;
            }

            // Create a Sprite from the Texture
            Rect spriteRect = new Rect(0, 0, texture2D.width, texture2D.height);
            Vector2 spritePivot = new Vector2(0.5f, 0.5f); // Default pivot to the center
            Sprite newSprite = Sprite.Create(texture2D, spriteRect, spritePivot);

            // Assign the Sprite to the OverlayViewer Image
            OverlayViewer.sprite = newSprite;
            DrawingOptionsToggle.isOn = false; // turn toggle off for more space
            grid = FindFirstObjectByType<GridManager>();
            isoverlay=true;
        }
        else
        {
            Debug.LogError("Overlay texture is null.");
        }
    }

    /// <summary>
    /// Clears the overlay sprite. Unity also calls a method with this name in the editor when the
    /// component is reset.
    /// </summary>
    public void Reset()
    {
       OverlayViewer.sprite=null;
    }

    public void RemoveOverlay()
    { 
      tb.RemoveReferenceImage();
    }

    public void UpdateGridOpacity()
    {
        if (!grid)
        {
            grid = FindFirstObjectByType<GridManager>();
        }

        Color col = OverlayViewer.GetComponent<Image>().color;
        col.a = GridOpacity;
        OverlayViewer.GetComponent<Image>().color=col;


        if (grid != null)
        {
            MeshRenderer mesh = grid.GetComponent<MeshRenderer>();
            GridOpacity = GridSlider.value;
            Color gridColour = mesh.material.color;
            gridColour.a = GridOpacity;
            mesh.material.color = gridColour;

            float newAlpha = 1.0f - GridOpacity;
            Color linesColour = grid.GridLines.gameObject.GetComponent<Renderer>().material.color;
            linesColour.a = newAlpha;
            grid.GridLines.gameObject.GetComponent<Renderer>().material.color = linesColour;
            grid.GetComponent<Renderer>().material.color = gridColour;
        }

    }

    /// <summary>
    /// Copies the given slider's value into the alpha of the grid's overlay RawImage, and does
    /// nothing when no GridManager exists.
    /// </summary>
    public void UpdateImageOpacity(Slider slider)
    {
        if (!grid)
        {
            grid = FindFirstObjectByType<GridManager>();
        }
        if (grid != null)
        {
            ImageOpacity = slider.value;
            Color overlaycol = grid.overlayImage.gameObject.GetComponent<RawImage>().color;
            overlaycol.a = ImageOpacity;
            grid.overlayImage.gameObject.GetComponent<RawImage>().color = overlaycol;
        }

    }
}
