/*
 * Keeps a TextMeshPro input field's box fitted to its text: each edit stores the value and resizes
 * the rect to the text's preferred size plus font-scaled padding, then hands the field to the text
 * editor. Select and Deselect switch the border, the plot tool's interaction override and the
 * parent DimensionScript together.
 */
using TMPro;
using UnityEngine;

public class TextInputScript : MonoBehaviour
{
    public TMP_InputField inputField;
    public string textvalue;

    public GameObject border;
    public MoveObject moveobj;
    DrainageTool draintool;
    TextEditorScript texteditor;
    DimensionScript dimensionScript;
    PlotTool plotTool;

    void Start()
    {
        inputField.onValueChanged.AddListener(OnInputFieldValueChanged);
        texteditor = FindFirstObjectByType<TextEditorScript>();
        draintool = FindFirstObjectByType<DrainageTool>();
        plotTool = FindFirstObjectByType<PlotTool>();
        // The parent has to carry a DimensionScript, since Select and Deselect call it without a
        // null check.
        dimensionScript = transform.parent.GetComponent<DimensionScript>();
        border.SetActive(false);
    }

    public void Select() { plotTool.PlotInteractOverride = true; border.SetActive(true); dimensionScript.Select(); }
    public void Deselect() { plotTool.PlotInteractOverride = false; border.SetActive(false); dimensionScript.Deselect(); }

    public void UpdateSize()
    {
        // Empty text keeps the previous size but still notifies the editor below.
        if (inputField.text != string.Empty)
        {
            Vector2 preferredSize = inputField.textComponent.GetPreferredValues();
            float fontsize = inputField.textComponent.fontSize;

            // Add margin to container
            inputField.textComponent.margin = new Vector4(fontsize / 6, 0, fontsize / 6, 0);

            // Apply it
            float width = preferredSize.x;
            float height = preferredSize.y + (fontsize / 7);
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);

            var childRect = inputField.textComponent.gameObject.GetComponent<RectTransform>();
            // Zeroed offsets make the text and viewport children match their anchors inside the
            // resized box.
            childRect.offsetMin = new Vector2(0, 0);
            childRect.offsetMax = new Vector2(0, 0);

            foreach (Transform child in inputField.textViewport.gameObject.transform)
            {
                var childchildRect = child.gameObject.GetComponent<RectTransform>();
                childchildRect.offsetMin = new Vector2(0, 0);
                childchildRect.offsetMax = new Vector2(0, 0);
            }
        }

        if (texteditor != null)
        {
            texteditor.SendInputField(inputField);
        }
    }

    void OnInputFieldValueChanged(string value)
    {
        // Update the text value as the user types
        textvalue = value;
        UpdateSize();
    }

    public void SetText(string text)
    {
        inputField.text = text;
    }
}
