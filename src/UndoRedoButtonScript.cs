using UnityEngine;
using UnityEngine.UI;

public class UndoRedoButtonScript : MonoBehaviour
{
    public ActionManager actionManager;

    [Header("Buttons")]
    public Button UndoBttn;
    public Button RedoAttn;

    public void Start()
    {
        actionManager = FindFirstObjectByType<ActionManager>();
        // Both buttons start non-interactable and become clickable only once ShowUndo or ShowRedo
        // is called.
        UndoBttn.interactable = false;
        RedoAttn.interactable = false;
    }
    /// <summary>
    /// The Hide and Show methods only toggle interactable, so the buttons stay on screen.
    /// </summary>
    public void HideUndo()
    {
        UndoBttn.interactable = false;
    }
    public void ShowUndo()
    {
        UndoBttn.interactable = true;
    }
    public void HideRedo()
    {
        RedoAttn.interactable = false;
    }
    public void ShowRedo()
    {
        RedoAttn.interactable = true;
    }
    public void UndoClick()
    {
        // Each click finds the first ActionManager in the scene again, replacing whatever Start or
        // the Inspector assigned.
        actionManager = FindFirstObjectByType<ActionManager>();
        actionManager.Undo();
    }
    public void RedoClick()
    {
        // Redo uses the same fresh lookup as Undo.
        actionManager = FindFirstObjectByType<ActionManager>();
        actionManager.Redo();
    }
}
