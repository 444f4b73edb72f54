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
    [SerializeField] private GameObject editorPanel;

    private TMP_InputField currentInputField;

    public TMP_InputField CurrentInputField
    {
        get { return currentInputField; }
        set { currentInputField = value; }
    }

    void Start()
    {
        editorPanel.SetActive(false);
    }

    public void SendInputField(TMP_InputField inputField)
    {
        currentInputField = inputField;
        editorPanel.SetActive(true);
    }

    public void CloseTab()
    {
        editorPanel.SetActive(false);
        currentInputField = null;
    }
}
