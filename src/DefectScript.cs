using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A defect label on a pipe: Textbox holds the TMP_InputField with the text, TextBoxFill the
/// Image behind it. Drainline is the pipe the label belongs to. Colours are given as "#RRGGBB".
/// </summary>
public class DefectScript : MonoBehaviour
{
    [Header("Label")]
    [SerializeField] private GameObject textbox;
    [SerializeField] private GameObject textBoxFill;
    [SerializeField] private float padding = 4;

    private LineRenderer drainline;

    public GameObject Textbox => textbox;
    public GameObject TextBoxFill => textBoxFill;

    public LineRenderer Drainline
    {
        get { return drainline; }
        set { drainline = value; }
    }

    public string GetBoxColourAsHex()
    {
        return "#" + ColorUtility.ToHtmlStringRGB(textBoxFill.GetComponent<Image>().color);
    }

    public string GetTextColorAsHex()
    {
        TMP_Text text = textbox.GetComponent<TMP_InputField>().textComponent;
        return "#" + ColorUtility.ToHtmlStringRGB(text.color);
    }

    /// <summary>
    /// Fits the fill to the text with padding on each side.
    /// </summary>
    public void UpdateSize()
    {
        Vector2 size = textbox.GetComponent<TMP_InputField>().textComponent.GetPreferredValues();
        textBoxFill.GetComponent<RectTransform>().sizeDelta = size + new Vector2(2 * padding, 2 * padding);
    }
}
