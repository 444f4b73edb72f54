/*
 * An HSV colour picker panel. A hue slider regenerates a 256×256 saturation/value texture, a
 * cursor on that texture sets saturation and value, an opacity slider sets alpha, and a hex field
 * shows and accepts the RGB part. selectedCol is the shared result written by every path, and
 * pointer updates read the hue straight from HueSlider.value. SetColor detaches the hue and hex
 * listeners while it writes the controls, then reattaches them. Ctrl+C in the focused hex field
 * and PasteHexCode share storedHexCode and report through MessagePromptScript.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ColorSelector : MonoBehaviour
{
    [Header("Current Color")]
    public Color selectedCol;

    [Header("Variables")]
    public RawImage MainSelector;
    public Slider HueSlider;
    public TMP_InputField hexInputField;
    public Image colorPreview;
    public RawImage sliderBackground;
    public Slider OpacitySlider;
    public Image OpacityGradient;
    public RectTransform cursorImage;

    [Header("Copied Hexcode")]
    public string storedHexCode;

    private Texture2D sliderTexture;
    private Texture2D colorTexture;
    private bool isDragging = false;
    private bool isMouseOverMainSelector;
    /// <summary>
    /// Set on pointer-down over the selector and cleared on pointer-up. It lets the cursor keep
    /// following the mouse while the button is held, even after the pointer leaves the selector.
    /// </summary>
    private bool wasDraggingBeforeExit = false;

    private PenCanvas canvas;
    private MessagePromptScript promptScript;

    void Start()
    {
        GenerateSliderTexture();
        HueSlider.onValueChanged.AddListener(OnSliderValueChanged);
        hexInputField.onEndEdit.AddListener(OnHexInputEndEdit);
        OpacitySlider.onValueChanged.AddListener(OnOpacitySliderValueChanged);

        promptScript = FindFirstObjectByType<MessagePromptScript>();
    }

    void Update()
    {
        if (gameObject.activeSelf)
        {
            if ((isDragging && isMouseOverMainSelector) || (wasDraggingBeforeExit && Input.GetMouseButton(0)))
            {
                Vector2 localMousePos;
                // The null camera converts the mouse position without a camera, as for a
                // screen-space overlay canvas. The cursor is then clamped to the selector bounds.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(MainSelector.rectTransform, Input.mousePosition, null, out localMousePos);
                cursorImage.localPosition = localMousePos;
                cursorImage.localPosition = ClampCursorToMainSelector(cursorImage.localPosition);
                UpdateColorFromPointerPosition();
            }

            // keyboard hotkeys
            if (hexInputField.isFocused)
            {
                // Ctrl+C copies only while the hex field has focus, so the shortcut copies the
                // field's current text.
                if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
                {
                    if (Input.GetKeyDown(KeyCode.C))
                    {
                        copyHexCode();
                    }
                }
            }

        }
        
    }

    void OnDestroy()
    {
        HueSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        hexInputField.onEndEdit.RemoveListener(OnHexInputEndEdit);
        OpacitySlider.onValueChanged.RemoveListener(OnOpacitySliderValueChanged);
    }

    public void OpenColorPicker(Vector3 target, Color startColor)
    {
        gameObject.SetActive(true);

        selectedCol = startColor;
        SetColor(startColor);
        
        // A zero target leaves the panel where it is. On a 1920×1080 screen, a target at (1500,
        // 100) is in the right half, so x becomes 1200. y is clamped to 390–690, giving 390.
        if (target != Vector3.zero)
        {
            float screenWidth = Screen.width;
            float screenHeight = Screen.height;

            Vector3 offset = target.x < screenWidth * 0.5f ? new Vector3(250, 0, 0) : new Vector3(-300, 0, 0);

            Vector3 newPos = target + offset;

            float screenCenterY = screenHeight * 0.5f;
            newPos.y = Mathf.Clamp(newPos.y, screenCenterY - 150f, screenCenterY + 150f);

            transform.position = newPos;
        }
    }

    void UpdateUIFromSlider(float hue)
    {
        GenerateColorTexture(hue);

        Vector2 localMousePos = cursorImage.localPosition;

        // s runs from 0 at the left edge to 1 at the right. With width 200, a cursor x of 50 gives
        // (50 + 100) / 200 = 0.75. v is inverted, so the bottom edge gives 1 and the top gives 0.
        float s = Mathf.Clamp01((localMousePos.x + MainSelector.rectTransform.rect.width * 0.5f) / MainSelector.rectTransform.rect.width);
        float v = Mathf.Clamp01(1f - (localMousePos.y + MainSelector.rectTransform.rect.height * 0.5f) / MainSelector.rectTransform.rect.height);

        selectedCol = Color.HSVToRGB(hue, s, v);
        // Alpha always comes from the opacity slider, never from the cursor.
        selectedCol.a = OpacitySlider.value;

        UpdateHexInputField(selectedCol);
        UpdateColorPreview(selectedCol);
    }

    void UpdateHexInputField(Color color)
    {
        // Only RGB is written, so alpha never appears in the hex text.
        hexInputField.text = "#" + ColorUtility.ToHtmlStringRGB(color);
    }

    void UpdateColorPreview(Color color)
    {
        colorPreview.color = color;
        Color grad = color;
        grad.a = 1f;
        // The preview keeps alpha, while the opacity gradient gets the same colour fully opaque.
        OpacityGradient.color = grad;
    }

    public void OnSliderValueChanged(float value)
    {
        UpdateUIFromSlider(value);
    }

    public void OnOpacitySliderValueChanged(float value)
    {
        selectedCol.a = value;
        // Only the preview changes, since the hex text carries no alpha.
        colorPreview.color = selectedCol;
    }

    public void SelectColor()
    {
        // Only hides the panel; selectedCol keeps the chosen colour.
        gameObject.SetActive(false);
    }

    public void SetColor(Color color)
    {
        selectedCol = color;
        // Alpha is briefly the slider's old value. Writing OpacitySlider.value below fires the
        // opacity listener, which is still attached, and sets it to color.a when the value
        // changes.
        selectedCol.a = OpacitySlider.value;

        float h, s, v;
        Color.RGBToHSV(color, out h, out s, out v);

        // Without this, setting HueSlider.value would fire OnSliderValueChanged and recompute the
        // colour from the old cursor position before UpdateCursorFromHSV moves it.
        HueSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        hexInputField.onEndEdit.RemoveListener(OnHexInputEndEdit);

        HueSlider.value = h;

        GenerateColorTexture(h);
        UpdateHexInputField(color);
        UpdateColorPreview(color); // Ensure color and opacity gradient are updated
        UpdateCursorFromHSV(h, s, v);

        OpacitySlider.value = color.a; // Set the opacity slider

        HueSlider.onValueChanged.AddListener(OnSliderValueChanged);
        hexInputField.onEndEdit.AddListener(OnHexInputEndEdit);
    }

    public void SetColourFromImage(Image targetImg)
    {
        if (targetImg != null)
        {
            Color c = targetImg.color;
            SetColor(c);
        }
    }

    public void copyHexCode()
    {
        // Stores the field text as shown, including the leading '#'.
        storedHexCode = hexInputField.text;
        promptScript.SendPrompt("Copied Colour: " + storedHexCode, true);
    }
    public void PasteHexCode()
    {
        hexInputField.text = storedHexCode;
        StartCoroutine(hexcodeInput(storedHexCode));
        promptScript.SendPrompt("Pasted Colour: " + storedHexCode, true);
    }
    IEnumerator hexcodeInput(string hexcode)
    {
        InputHexField(hexcode);
        yield return new WaitForSeconds(0.1f);
        InputHexField(hexcode); // Second time to make sure color is converted to hexcode from standard templates and vice versa
    }

    public void OnPointerEnter()
    {
        isMouseOverMainSelector = true;
    }

    public void OnPointerExit()
    {
        isMouseOverMainSelector = false;
    }

    public void OnPointerDown()
    {
        if (isMouseOverMainSelector)
        {
            // Dragging starts only when the press lands over the selector; a press elsewhere is
            // ignored.
            wasDraggingBeforeExit = true;
            isDragging = true;
            UpdateColorFromPointerPosition();
        }
    }

    public void OnDrag()
    {
        if (isDragging)
        {
            UpdateColorFromPointerPosition();
        }
    }

    public void OnPointerUp()
    {
        // Releasing ends both the in-bounds and the out-of-bounds drag states.
        isDragging = false;
        wasDraggingBeforeExit = false;
    }

    void GenerateSliderTexture()
    {
        int width = 360;
        int height = 30;
        sliderTexture = new Texture2D(width, height);

        for (int x = 0; x < width; x++)
        {
            // Column x has hue x / 360, so column 0 is hue 0 and column 359 is just below 1. The
            // texture is built once, from Start.
            float hue = (float)x / width;
            for (int y = 0; y < height; y++)
                sliderTexture.SetPixel(x, y, Color.HSVToRGB(hue, 1f, 1f));
        }

        sliderTexture.Apply();
        sliderBackground.texture = sliderTexture;
    }

    void GenerateColorTexture(float hue)
    {
        int width = 256;
        int height = 256;
        // The previous hue's texture is destroyed, so only one is kept.
        if (colorTexture != null) Destroy(colorTexture);
        colorTexture = new Texture2D(width, height);

        for (int x = 0; x < width; x++)
        {
            // Saturation runs from 0 to 255/256 across the columns. Value is 1 on pixel row 0 (the
            // bottom) and falls toward the top, matching the cursor mapping.
            float saturation = (float)x / width;
            for (int y = 0; y < height; y++)
            {
                float value = 1 - (float)y / height;
                colorTexture.SetPixel(x, y, Color.HSVToRGB(hue, saturation, value));
            }
        }

        colorTexture.Apply();
        MainSelector.texture = colorTexture;
    }

    void UpdateColorFromPointerPosition()
    {
        Vector2 localMousePos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(MainSelector.rectTransform, Input.mousePosition, null, out localMousePos);

        float s = Mathf.Clamp01((localMousePos.x + MainSelector.rectTransform.rect.width * 0.5f) / MainSelector.rectTransform.rect.width);
        float v = Mathf.Clamp01((localMousePos.y + MainSelector.rectTransform.rect.height * 0.5f) / MainSelector.rectTransform.rect.height);

        float modifiedS = s;
        // The same inversion as in UpdateCursorFromHSV, so a pointer at the bottom edge gives full
        // value.
        float modifiedV = 1f - v;

        selectedCol = Color.HSVToRGB(HueSlider.value, modifiedS, modifiedV);
        selectedCol.a = OpacitySlider.value;

        UpdateHexInputField(selectedCol);
        UpdateColorPreview(selectedCol);
    }

    Vector3 ClampCursorToMainSelector(Vector3 cursorPos)
    {
        Vector3 clampedPos = cursorPos;

        // Bounds are half the width and height either side of the local origin, so the cursor
        // range is centred on that origin.
        float minX = -MainSelector.rectTransform.rect.width * 0.5f;
        float maxX = MainSelector.rectTransform.rect.width * 0.5f;
        float minY = -MainSelector.rectTransform.rect.height * 0.5f;
        float maxY = MainSelector.rectTransform.rect.height * 0.5f;

        clampedPos.x = Mathf.Clamp(clampedPos.x, minX, maxX);
        clampedPos.y = Mathf.Clamp(clampedPos.y, minY, maxY);

        return clampedPos;
    }

    void InputHexField(string hex)
    {
        hexInputField.text = hex;
        if (hex.StartsWith("#"))
        {
            // One leading '#' is removed and then put back, so "ff0000" and "#ff0000" parse the
            // same way.
            hex = hex.Substring(1);
        }

        Color col;
        if (ColorUtility.TryParseHtmlString("#" + hex, out col))
        {
            selectedCol = col;
            // Any alpha in the parsed colour is replaced by the opacity slider's value.
            selectedCol.a = OpacitySlider.value;

            float h, s, v;
            Color.RGBToHSV(selectedCol, out h, out s, out v);

            UpdateUIFromColorWithoutHexUpdate(selectedCol, h, s, v);
            UpdateCursorFromHSV(h, s, v);
            UpdateColorPreview(selectedCol); // Ensure color and opacity gradient are updated
        }
        else
        {
            // On failure selectedCol and the controls are left as they were, but the field keeps
            // the text as typed.
            Debug.LogWarning("Invalid hexadecimal color input: " + hex);
        }
    }

    void OnHexInputEndEdit(string hex)
    {
        StartCoroutine(hexcodeInput(hex));
    }

    void UpdateCursorFromHSV(float h, float s, float v)
    {

        float modifiedS = s;
        float modifiedV = 1f - v;

        // The h argument is unused. With a 200×200 selector, s = 0.5 and v = 1 give (0, −100), the
        // bottom centre.
        float posX = modifiedS * MainSelector.rectTransform.rect.width - (MainSelector.rectTransform.rect.width * 0.5f);
        float posY = modifiedV * MainSelector.rectTransform.rect.height - (MainSelector.rectTransform.rect.height * 0.5f);

        cursorImage.localPosition = new Vector3(posX, posY, 0);
    }

    void UpdateUIFromColorWithoutHexUpdate(Color color, float h, float s, float v)
    {
        selectedCol = color;
        // This method does not write the hex field itself.
        HueSlider.value = h;
        GenerateColorTexture(h);
        UpdateColorPreview(color); // Ensure color and opacity gradient are updated
    }
}
