using TMPro;
using UnityEngine;

/// <summary>
/// The text editing panel, on the same object as ShapeEditorScript. SendInputField opens the
/// panel on a label's input field and keeps it as CurrentInputField; CloseTab closes the panel
/// and lets the field go.
/// </summary>
public class TextEditorScript : MonoBehaviour
{
    [Header("Panel")]
    public GameObject editorPanel;

    public TMP_InputField CurrentInputField;

    void Start()
    {
        editorPanel.SetActive(false);
    }

    public void SendInputField(TMP_InputField inputField)
    {
        CurrentInputField = inputField;
        editorPanel.SetActive(true);
    }

    public void CloseTab()
    {
        editorPanel.SetActive(false);
        CurrentInputField = null;
    }
}
