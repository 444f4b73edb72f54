using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text box on the drawing. TextBoxField holds the text; the Image on the field is the highlight
/// behind the text. border and ScalePoints show while the box is selected; a click on the empty
/// canvas deselects it. The box grows with the text typed into it. Colours are given as "#RRGGBB".
/// </summary>
public class TextBoxScript : MonoBehaviour
{
    [Header("")]
    public string code = "";

    [Header("Parts")]
    public TMP_InputField TextBoxField;
    public GameObject ScalePoints;
    public GameObject border;

    [Header("Text")]
    [SerializeField] private float fontSizePerHeight = 0.5f;
    [SerializeField] private float margin = 5;

    private const int codeLength = 25;

    private PenCanvas penCanvas;

    /// <summary>
    /// A box without a code gets a random one, as chambers do; a code set on load is kept.
    /// </summary>
    void Awake()
    {
        if (code == string.Empty)
        {
            char[] chars = new char[codeLength];
            System.Random random = new System.Random();
            string allowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            for (int i = 0; i < codeLength; i++)
            {
                chars[i] = allowedChars[random.Next(allowedChars.Length)];
            }
            code = new string(chars);
        }
    }

    void Start()
    {
        TextBoxField.onValueChanged.AddListener(OnTextChanged);
        penCanvas = FindFirstObjectByType<PenCanvas>();
        penCanvas.OnPenCanvasLeftClickEvent += Deselect;
    }

    void OnDestroy()
    {
        if (penCanvas != null)
        {
            penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }

    private void OnTextChanged(string text)
    {
        UpdateSize();
    }

    public void TextBoxClick()
    {
        border.SetActive(true);
        ScalePoints.SetActive(true);
        TextBoxField.ActivateInputField();
        FindFirstObjectByType<TextEditorScript>().SendInputField(TextBoxField);
    }

    public void Deselect()
    {
        border.SetActive(false);
        ScalePoints.SetActive(false);
        TextBoxField.DeactivateInputField();
    }

    /// <summary>
    /// The font size follows the box height, e.g. a 40 high box gives size 20.
    /// </summary>
    public void SetTextFontsize()
    {
        float height = GetComponent<RectTransform>().sizeDelta.y;
        TextBoxField.textComponent.fontSize = height * fontSizePerHeight;
    }

    public void PlaceHolderMargins()
    {
        Vector4 margins = new Vector4(margin, margin, margin, margin);
        TextBoxField.textComponent.margin = margins;
        TMP_Text placeholder = TextBoxField.placeholder as TMP_Text;
        if (placeholder != null)
        {
            placeholder.margin = margins;
        }
    }

    /// <summary>
    /// Grows the box when its text with the margins needs more room; it never shrinks, so a box
    /// keeps the size it was drawn or saved with.
    /// </summary>
    public void UpdateSize()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        Vector2 size = rectTransform.sizeDelta;
        PlaceHolderMargins();
        Vector2 needed = TextBoxField.textComponent.GetPreferredValues();
        rectTransform.sizeDelta = new Vector2(Mathf.Max(size.x, needed.x), Mathf.Max(size.y, needed.y));
    }

    public void UpdateTextBox()
    {
        PlaceHolderMargins();
    }

    public float GetFontSize()
    {
        return TextBoxField.textComponent.fontSize;
    }

    public string GetHexColor()
    {
        return "#" + ColorUtility.ToHtmlStringRGB(TextBoxField.textComponent.color);
    }

    public float GetTextAlpha()
    {
        return TextBoxField.textComponent.color.a;
    }

    public bool HasBold()
    {
        return (TextBoxField.textComponent.fontStyle & FontStyles.Bold) != 0;
    }

    public bool HasItalic()
    {
        return (TextBoxField.textComponent.fontStyle & FontStyles.Italic) != 0;
    }

    public bool HasUnderline()
    {
        return (TextBoxField.textComponent.fontStyle & FontStyles.Underline) != 0;
    }

    public bool HasHighlight()
    {
        return Highlight().color.a > 0;
    }

    public string GetHighlightColasHex()
    {
        return "#" + ColorUtility.ToHtmlStringRGB(Highlight().color);
    }

    public void SetHighlightColFromHex(string hex)
    {
        if (ColorUtility.TryParseHtmlString(hex, out Color colour))
        {
            Highlight().color = colour;
        }
    }

    private Image Highlight()
    {
        return TextBoxField.gameObject.GetComponent<Image>();
    }
}
