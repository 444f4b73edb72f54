// The undo part of the scene (J17): the undo and redo buttons, whose OnClick calls UndoRedoButtonScript's
// UndoClick and RedoClick and which ActionManager keeps as well. (SaveManager.refprefab, with which
// ActionManager rebuilds a line's labels, is set by the files part.)
using UnityEngine;
using UnityEngine.UI;

namespace DrainPlan.Host
{
    public static partial class SceneBuilder
    {
        static partial void BuildUndo()
        {
            var buttons = singletons[typeof(UndoRedoButtonScript)];
            var undo = (Button)Placeholder(typeof(Button), "UndoBttn", buttons.transform);
            var redo = (Button)Placeholder(typeof(Button), "RedoBttn", buttons.transform);
            undo.onClick.AddPersistentListener(buttons, "UndoClick");
            redo.onClick.AddPersistentListener(buttons, "RedoClick");
            Set<UndoRedoButtonScript>("UndoBttn", undo);
            Set<UndoRedoButtonScript>("RedoAttn", redo);
            Set<ActionManager>("UndoBttn", undo);
            Set<ActionManager>("RedoBttn", redo);
        }
    }
}
