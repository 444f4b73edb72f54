/*
 * Manages a pipe reference label bound between two dots. UpdateReferences builds the label from
 * Size, Material and Length and must run after those strings change; the label box is then resized
 * to fit the text. The label's Image takes raycasts only while it has text, so an empty label gets
 * no pointer events. Start sizes the label and its Area to the bound overlay. Other methods handle
 * hovering, sending the field to the text editor, and reading or writing the highlight and text
 * colours as hex.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReferenceScript : MonoBehaviour
{
    [Header("")]
    public TMP_InputField PipeReference;
    [Header("Binded Dots")]
    public GameObject dot1;
    public GameObject dot2;

    [Header("References")]
    public string Size;

    public string Material;
    public string Length;
    private TextEditorScript textscript;
    private PanScript pannerscript;
    private DrainageTool draintool;
    public DragScriptWorld dragscript;
    public Transform Reference;
    public GameObject Area;
    public GameObject BindedOverlay;
    public GameObject Border;
    private PropertiesManager properties;
    private PenCanvas canvas;

    public void Start()
    {
        textscript = FindFirstObjectByType<TextEditorScript>();
        pannerscript = FindFirstObjectByType<PanScript>();
        properties = FindFirstObjectByType<PropertiesManager>();
        draintool = FindFirstObjectByType<DrainageTool>();
        canvas = FindFirstObjectByType<PenCanvas>();

        if (PipeReference.text == string.Empty)
        {
            Reference.gameObject.GetComponent<Image>().raycastTarget = false;
        }
        else
        {
            Reference.gameObject.GetComponent<Image>().raycastTarget = true;
        }

        ResizeRectTransform();
        SetAreaSize();
    }

    public void SetAreaSize()
    {
        if (Area != null && BindedOverlay != null)
        {
            float width = BindedOverlay.gameObject.GetComponent<RectTransform>().sizeDelta.x;
            // Width follows the bound overlay and height is fixed at 80; Area and this object both
            // get that size.
            float height = 80;

            Area.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        }
    }

    public void ResizeRectTransform()
    {
        Vector2 preferredSize = PipeReference.textComponent.GetPreferredValues();
        // Adds 7 across and 2 down to the text's preferred size, so text measuring 40 by 12 gives
        // a 47 by 14 box.
        float preferredWidth = preferredSize.x + 7;
        float preferredHeight = preferredSize.y + 2;

        Reference.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(preferredWidth, preferredHeight);
    }

    public void UpdateOverlay()
    {
        RectTransform area = gameObject.GetComponentInChildren<DragScriptWorld>().Area.gameObject.GetComponent<RectTransform>();
        ResizeRectTransform();
    }

    public void Hover()
    {
        // Hovering an empty label is ignored; a filled label claims the pan script's
        // InteractingObj and shows its border.
        if (PipeReference.text != string.Empty)
        {
            pannerscript.InteractingObj = gameObject;
            Border.SetActive(true);
        }
    }

    public void HoverExit()
    {
        // InteractingObj is released only if this label holds it, and the border hides either way.
        if (pannerscript.InteractingObj == gameObject)
        {
            pannerscript.InteractingObj = null;
        }
        Border.SetActive(false);
    }

    public void SendToTextEditor()
    {
        textscript.SendInputField(PipeReference);
        Debug.Log("Sent To Text Editor!");
    }

    public void UpdateReferences()
    {
        // Parts get their units and are joined by two spaces, and an empty part adds no separator;
        // for example, Size 100, Material PVC and Length 2.5 give "100Ø  PVC  2.5M".
        string label = "";
        if (!string.IsNullOrEmpty(Size))
        {
            label = label + Size + "Ø";
        }
        if (!string.IsNullOrEmpty(Material))
        {
            label = label + (label == "" ? "" : "  ") + Material;
        }

        if (!string.IsNullOrEmpty(Length))
        {
            label = label + (label == "" ? "" : "  ") + Length + "M";
        }

        if (label == string.Empty)
        {
            Reference.gameObject.GetComponent<Image>().raycastTarget = false;
        }
        else
        {
            Reference.gameObject.GetComponent<Image>().raycastTarget = true;
        }

        PipeReference.text = label;
        ResizeRectTransform();
        // The text editor is updated only if Start found one.
        if (textscript != null) { textscript.SendInputField(PipeReference); }
    }

    public float RoundLength(float length)
    {
        // Rounds to two decimals, so 3.14159 becomes 3.14.
        return Mathf.Round(length * 100) / 100;
    }

    public bool IsHighlight()
    {
        // A highlight counts only when the Image is enabled and its colour is not fully
        // transparent.
        if (PipeReference.gameObject.GetComponent<Image>().enabled)
        {
            if (PipeReference.gameObject.GetComponent<Image>().color.a != 0)
            {
                return true;
            }
            else { return false; }
        }
        else { return false; }
    }

    public string GetHighlightColAsHex()
    {
        // Alpha is dropped, so a half-transparent red gives #FF0000.
        string hex = ColorUtility.ToHtmlStringRGB(PipeReference.gameObject.GetComponent<Image>().color);
        return "#" + hex;
    }

    public string GetTextColAsHex()
    {
        string hex = ColorUtility.ToHtmlStringRGB(PipeReference.textComponent.color);
        return "#" + hex;
    }

    public void SetHighlightColFromHex(string hexcol)
    {
        Color color;
        // The parsed alpha is kept, so an #RRGGBBAA string with alpha 00 makes IsHighlight return
        // false.
        if (ColorUtility.TryParseHtmlString(hexcol, out color))
        {
            PipeReference.gameObject.GetComponent<Image>().color = color;
        }
        else
        {
            Debug.LogError("Failed to parse hex color: " + hexcol);
        }
    }

}
