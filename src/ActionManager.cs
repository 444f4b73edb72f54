/*
 * Keeps an undo and redo history for shapes, assets, text boxes and chambers (dots) on lines,
 * storing each step as a JSON snapshot of one object. The record methods snapshot an object and
 * push it onto ActionList. Undo and Redo pop the newest entry and find the live object again by
 * the code stored in the snapshot. They then record its present state as the entry for the
 * opposite list, and either remove the object or rebuild or restore it from the snapshot. Chamber
 * snapshots may carry their line's JSON spliced inside them, and CurrentLC is the shared line that
 * chambers are put back onto; some chamber steps chain a further Undo or Redo after a short delay,
 * so one key press can replay several entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs as a component beside a SaveManager, whose prefabs, parents and JSON info types it uses for
/// its rebuilds. Other scripts report changes through AddAction, RemoveAction, MoveAction,
/// EditAction and InputTextAction. Undo and Redo are public and are also called from Update on key
/// presses.
/// </summary>
public class ActionManager : MonoBehaviour
{
    /// <summary>
    /// One history entry: a snapshot of an object at some moment, plus the tag that picks how it is
    /// saved, found and loaded again. Being serializable lets the two lists show in the Inspector.
    /// </summary>
    [System.Serializable]
    public class ActionInfo
    {
        /// <summary>
        /// Label for the entry. The constructor builds it from the action type and tag, for example
        /// "Move Shape", and RecordAction may replace it.
        /// </summary>
        public string title;
        /// <summary>
        /// One of "Add", "Remove", "Move", "Edit" or "InputText", as passed by the record methods;
        /// UndoRedoStep only compares it against "Add" and "Remove".
        /// </summary>
        public string ActionType;
        public string objectTag;
        /// <summary>
        /// JSON from SaveObjectData. The code field inside it is what FindObjectByCode uses to
        /// locate the live object, and a chamber's JSON may also hold a LineData object.
        /// </summary>
        public string JsonData;
        /// <summary>
        /// Object the snapshot was taken from. UndoRedoStep does not read it when replaying,
        /// because the object may have been destroyed and rebuilt since; it looks the object up by
        /// code instead.
        /// </summary>
        public GameObject obj;

        public ActionInfo(string _ActionType, string _objtag, string _JsonData, GameObject _object)
        {
            ActionType = _ActionType;
            objectTag = _objtag;
            JsonData = _JsonData;
            obj = _object;
            title = ActionType + " " + objectTag;
        }
    }

    /// <summary>
    /// ActionList is the undo stack and RedoList the redo stack, each with its newest entry last.
    /// Each Undo or Redo moves one entry across, replacing it with a fresh snapshot of the object's
    /// state at that moment.
    /// </summary>
    public List<ActionInfo> ActionList = new List<ActionInfo>();
    public List<ActionInfo> RedoList = new List<ActionInfo>();

    /// <summary>
    /// Mirror of ActionList.Count, set in UpdateButtons. With 3 recorded actions and one undone, it
    /// reads 2.
    /// </summary>
    [Header("Current Index")]
    public int currentIndex = 0;

    [Header("Action Buttons")]
    public Button UndoBttn;
    public Button RedoBttn;

    /// <summary>
    /// Found in Start. UpdateButtons calls it on every record, undo and redo, so it has to exist in
    /// the scene.
    /// </summary>
    private UndoRedoButtonScript UndoredoScript;
    private MenuManager menumanager;
    private SaveManager _savemanager;
    private DrainageTool drainageTool;
    private ChambersManager chambersManager;
    private MessagePromptScript prompt;
    private Transform dotParent;
    /// <summary>
    /// The line that restored chambers are put onto. TakeAway sets it to the line a chamber was
    /// taken from, and LoadDrainageFromData sets it to a line it rebuilds. A later load of a
    /// chamber without its own line data therefore goes onto whichever line was touched last; being
    /// public, other scripts may set it too.
    /// </summary>
    public lineController CurrentLC;
    private ChamberStyleManager CSM;
    /// <summary>
    /// dotParent is read from DrainageTool, so a DrainageTool must exist in the scene before
    /// Start runs.
    /// </summary>
    public void Start()
    {
        // The lists are cleared and replaced, so entries serialized on the component are dropped
        // and the history starts empty on each play.
        ActionList.Clear();
        RedoList.Clear();
        ActionList = new List<ActionInfo>();
        RedoList = new List<ActionInfo>();
        // SaveManager is taken from this same GameObject rather than searched for in the scene;
        // the save and load methods below rely on it.
        _savemanager = GetComponent<SaveManager>();
        drainageTool = FindFirstObjectByType<DrainageTool>();
        UndoredoScript = FindFirstObjectByType<UndoRedoButtonScript>();
        menumanager = FindFirstObjectByType<MenuManager>();
        chambersManager = FindFirstObjectByType<ChambersManager>();
        prompt = FindFirstObjectByType<MessagePromptScript>();
        CSM = FindFirstObjectByType<ChamberStyleManager>();
        dotParent = drainageTool.dotparent.transform;
    }

    void Update()
    {
        // Z is checked first and Y only in the else branch, so at most one step runs per frame.
        // GetKeyDown fires once per press, not while the key is held.
        if (Input.GetKeyDown(KeyCode.Z))
        {
            Undo();
        }
        else if (Input.GetKeyDown(KeyCode.Y))
        {
            Redo();
        }
    }

    /// <summary>
    /// Pops the newest entry of ActionList, replays it backwards and pushes the returned snapshot
    /// onto RedoList, so Redo can return to the present state. With ActionList empty, only the
    /// button refresh happens.
    /// </summary>
    public void Undo()
    {
        if (ActionList.Count > 0)
        {
            ActionInfo action = ActionList[ActionList.Count - 1];
            ActionList.Remove(action);
            // The pushed entry is the one UndoRedoStep builds, not the popped one: it holds the
            // object as it was just before this undo.
            RedoList.Add(UndoRedoStep(action, true));
        }
        UpdateButtons();
    }
    /// <summary>
    /// Mirror of Undo: pops RedoList's newest entry, replays it forwards and pushes the returned
    /// snapshot back onto ActionList. Recording any new action clears RedoList, so Redo only has
    /// entries straight after undos.
    /// </summary>
    public void Redo()
    {
        if (RedoList.Count > 0)
        {
            ActionInfo action = RedoList[RedoList.Count - 1];
            RedoList.Remove(action);
            ActionList.Add(UndoRedoStep(action, false));
        }
        UpdateButtons();
    }
    /// <summary>
    /// Call after the object exists: its present state is snapshotted, and undoing the entry takes
    /// the object away. The optional title replaces the default label made of "Add" and the tag.
    /// </summary>
    public void AddAction(GameObject obj, string _title = null)
    {
        RecordAction("Add", obj, null, _title);
    }
    /// <summary>
    /// Call before the object is removed, while it still exists. Its tag and components are read to
    /// take the snapshot that undo rebuilds from.
    /// </summary>
    public void RemoveAction(GameObject obj)
    {
        RecordAction("Remove", obj, null, null);
    }
    /// <summary>
    /// Move and Edit are recorded the same way and differ only in the ActionType string. Call them
    /// before the change lands, so the snapshot holds the state that undo puts back.
    /// </summary>
    public void MoveAction(GameObject obj)
    {
        RecordAction("Move", obj, null, null);
    }
    public void EditAction(GameObject obj)
    {
        RecordAction("Edit", obj, null, null);
    }
    /// <summary>
    /// Text is stored in place of the text box's current field text, so callers pass the text that
    /// undo should bring back; for objects other than text boxes it is not used.
    /// </summary>
    public void InputTextAction(string Text, GameObject obj)
    {
        RecordAction("InputText", obj, Text, null);
    }

    /// <summary>
    /// Records the object's state before (Remove, Move, Edit, InputText) or after (Add) a change. A
    /// new action ends what could be redone.
    /// </summary>
    void RecordAction(string type, GameObject obj, string text, string title)
    {
        // The snapshot is taken now, so whether it holds the before or after state depends on when
        // the caller records. obj must be non-null and already carry its final tag.
        ActionInfo action = new ActionInfo(type, obj.tag, SaveObjectData(obj, text), obj);
        if (title != null)
        {
            action.title = title;
        }
        ActionList.Add(action);
        RedoList.Clear();
        UpdateButtons();
    }

    /// <summary>
    /// Undoes or redoes one action and returns its entry for the other list, holding the state the
    /// object has now. An Add undone or a Remove redone takes the object away; the reverse rebuilds
    /// it from the snapshot; Move, Edit and InputText put the snapshot back on the object.
    /// </summary>
    ActionInfo UndoRedoStep(ActionInfo action, bool isUndoCall)
    {
        // Looks the live object up by the code inside the snapshot. Null means no such object is
        // in the scene, for example an Add that was already undone.
        GameObject obj = FindObjectByCode(action.JsonData, action.objectTag);
        // The returned entry snapshots the object as it is before this step changes it, or reuses
        // the old JSON when there is no object to read, so the opposite list can reverse this
        // step. ActionType is kept, so an Add stays an Add on both lists and isUndoCall decides
        // which way it runs.
        ActionInfo other = new ActionInfo(action.ActionType, action.objectTag, obj != null ? SaveObjectData(obj, null) : action.JsonData, obj);
        other.title = action.title;
        // Undoing an Add or redoing a Remove means the object must go. The other direction of
        // those two, and every Move, Edit and InputText step, falls through to loading the
        // snapshot.
        if ((action.ActionType == "Add" && isUndoCall) || (action.ActionType == "Remove" && !isUndoCall))
        {
            if (obj != null)
            {
                TakeAway(obj);
            }
        }
        else if (action.objectTag == "Shape")
        {
            // Shapes, assets and text boxes share one path for every action type: the loader
            // updates the found object in place, or instantiates one when obj is null.
            other.obj = LoadShapeFromData(action.JsonData, obj);
        }
        else if (action.objectTag == "Asset")
        {
            other.obj = LoadAssetFromData(action.JsonData, obj);
        }
        else if (action.objectTag == "TextBox")
        {
            other.obj = LoadTextFromData(action.JsonData, obj);
        }
        else if (obj != null && action.ActionType != "Add" && action.ActionType != "Remove")
        {
            // A chamber that still exists and is only moved or edited has its looks and position
            // restored in place, and its line membership is left alone.
            other.obj = LoadDotFromData(action.JsonData, obj);
        }
        else
        {
            // The remaining chamber cases are an Add redone, a Remove undone, or a Move or Edit
            // whose chamber could not be found. They place the chamber back on a line, rebuilding
            // the line first when the snapshot carries LineData.
            other.obj = LoadDrainageFromData(action.JsonData, obj, isUndoCall);
            if (CurrentLC != null)
            {
                // Runs even when the load returned null, as long as some line is current.
                CurrentLC.RebuildOverlays();
            }
        }
        return other;
    }

    /// <summary>
    /// A chamber's snapshot carries its line when it is that line's only dot, so the line is rebuilt
    /// with it; the chambers after it go back on that line (CurrentLC).
    /// </summary>
    string SaveObjectData(GameObject obj, string text)
    {
        // Tags decide the snapshot format. Anything not tagged Shape, Asset or TextBox is treated
        // as a chamber and must carry ChamberProperties.
        if (obj.tag == "Shape")
        {
            return SaveShapeData(obj);
        }
        if (obj.tag == "Asset")
        {
            return SaveAssetData(obj);
        }
        if (obj.tag == "TextBox")
        {
            return SaveTextData(obj, text);
        }
        lineController line = ActionLine(obj.GetComponent<ChamberProperties>());
        // Example: a chamber whose line holds only it (dots.Count 1) is saved together with that
        // line's JSON; if the line has 3 dots, only the chamber is saved.
        return SaveDrainageData(obj, line != null && line.dots.Count == 1 ? line.gameObject : null);
    }

    /// <summary>
    /// The line a chamber was last put on: the last of its LineControllers (a branch start or a
    /// chamber a run ends on), or its own line while Start has not listed it yet.
    /// </summary>
    lineController ActionLine(ChamberProperties chamber)
    {
        // LoadDrainageFromData appends CurrentLC to LineControllers when it re-attaches a chamber,
        // so the last entry is the most recently added line. When the list is empty, the chamber's
        // own line field is used, which may be null.
        if (chamber.LineControllers.Count > 0)
        {
            return chamber.LineControllers[chamber.LineControllers.Count - 1];
        }
        return chamber.line;
    }

    /// <summary>
    /// Takes a chamber off the line it was last put on and destroys it unless it stays on another
    /// line; a line left without dots goes too. When the dot left alone on the line is a chamber
    /// that was there before (a branch start), its own action is undone with it.
    /// </summary>
    void TakeAway(GameObject obj)
    {
        // Shapes, assets and text boxes have no ChamberProperties and are simply destroyed.
        ChamberProperties chamber = obj.GetComponent<ChamberProperties>();
        if (chamber == null)
        {
            Destroy(obj);
            return;
        }
        lineController line = ActionLine(chamber);
        // Only the most recent line is detached. A chamber still listed on other lines survives,
        // for example one shared by two lines.
        chamber.LineControllers.Remove(line);
        if (chamber.LineControllers.Count == 0)
        {
            // Unity's Destroy takes effect at the end of the frame, so chamber is still usable for
            // the line cleanup below.
            Destroy(obj);
        }
        if (line == null)
        {
            return;
        }
        line.dots.Remove(chamber);
        // Keeps the renderer's point count equal to dots.Count; 4 dots minus this one gives 3.
        line.ThisLineRenderer.positionCount = line.dots.Count;
        // Remembered so that a later rebuild of this chamber, or the chained undo, puts chambers
        // back onto this same line.
        CurrentLC = line;
        if (line.dots.Count == 0)
        {
            // A line with no dots left is destroyed, and the chained-undo check below is skipped.
            Destroy(line.gameObject);
            return;
        }
        line.RebuildOverlays();
        // One dot left that is also on another line (LineControllers.Count above 1) means the line
        // has shrunk to that shared dot. The next Undo is scheduled 0.1 s later instead of called
        // now, so the current Undo first finishes moving its entry to RedoList.
        if (line.dots.Count == 1 && line.dots[0].LineControllers.Count > 1)
        {
            StartCoroutine(CallUndo());
        }
    }

    void UpdateButtons()
    {
        // Called after every record, undo and redo, so the undo and redo controls show only when
        // their list has an entry.
        currentIndex = ActionList.Count;
        if (ActionList.Count > 0)
        {
            UndoredoScript.ShowUndo();
        }
        else
        {
            UndoredoScript.HideUndo();
        }
        if (RedoList.Count > 0)
        {
            UndoredoScript.ShowRedo();
        }
        else
        {
            UndoredoScript.HideRedo();
        }
    }

    /// <summary>
    /// Snapshot of a shape's code, name, local position, size, rotation, outline flag and colours,
    /// written pretty-printed. The object needs a ShapeScript and a RectTransform.
    /// </summary>
    string SaveShapeData(GameObject shape)
    {
        ShapeScript shapeScript = shape.GetComponent<ShapeScript>();
        SaveManager.ShapeInfo shapeInfo = new SaveManager.ShapeInfo(shapeScript.code, shape.name, shape.transform.localPosition, shape.GetComponent<RectTransform>().sizeDelta, shape.transform.rotation.eulerAngles, shapeScript.IsOutLine(), shapeScript.GetOutLineColourAsHex(), shapeScript.GetInfilColourAsHex());
        return JsonUtility.ToJson(shapeInfo, true);
    }
    /// <summary>
    /// Updates shape in place or, when it is null, instantiates a new one. Only the names "Square"
    /// and "Circle" select a prefab and a parent.
    /// </summary>
    GameObject LoadShapeFromData(string data, GameObject shape)
    {
        SaveManager.ShapeInfo shapeInfo = JsonUtility.FromJson<SaveManager.ShapeInfo>(data);
        GameObject shapeprefab = null;
        Transform shapeparent = null;
        if (shapeInfo.name == "Square")
        {
            shapeprefab = _savemanager.SquarePrefab;
            shapeparent = _savemanager.SquareParent;
        }
        else if (shapeInfo.name == "Circle")
        {
            shapeprefab = _savemanager.CirclePrefab;
            shapeparent = _savemanager.CircleParent;
        }

        GameObject shapeObject = null;

        // Check if there's an existing shape
        if (shape == null)
        {
            // No existing shape, instantiate a new one
            shapeObject = Instantiate(shapeprefab, shapeInfo.position, Quaternion.identity, shapeparent);
        }
        else
        {
            // Use the existing shape
            shapeObject = shape;
        }

        // The position given to Instantiate is treated as world space, so the local position is
        // set again here to match the snapshot.
        shapeObject.name = shapeInfo.name;
        shapeObject.GetComponent<RectTransform>().sizeDelta = shapeInfo.size;
        shapeObject.transform.localPosition = shapeInfo.position;
        // Only the z angle of the saved rotation is applied; x and y are dropped.
        shapeObject.transform.rotation = Quaternion.Euler(0, 0, shapeInfo.rotation.z);

        ShapeScript shapeScript = shapeObject.GetComponent<ShapeScript>();
        // Without a ShapeScript, code and colours stay unset, and FindObjectByCode, which matches
        // shapes through ShapeScript, will not find this object later.
        if (shapeScript != null)
        {
            shapeScript.code = shapeInfo.code;
            shapeScript.SetOutLine(shapeInfo.isoutline);
            shapeScript.SetOutLineColourFromHex(shapeInfo.outlineColour);
            shapeScript.SetInfilColourFromHex(shapeInfo.InfilColour);
        }

        return shapeObject;
    }
    string SaveAssetData(GameObject Asset)
    {
        // The asset's name in the snapshot is its Image sprite name, and its code comes from a
        // ShapeScript on the asset.
        string assetname = Asset.GetComponent<Image>().sprite.name;
        SaveManager.AssetInfo assetInfo = new SaveManager.AssetInfo(assetname, Asset.transform.localPosition, Asset.GetComponent<RectTransform>().sizeDelta, Asset.transform.rotation.eulerAngles, Asset.GetComponent<ShapeScript>().code);
        return JsonUtility.ToJson(assetInfo, true);
    }
    /// <summary>
    /// Returns null when there is no SaveManager or the saved name is not "Bush"; UndoRedoStep then
    /// stores null as the entry's obj.
    /// </summary>
    GameObject LoadAssetFromData(string data, GameObject Asset)
    {
        SaveManager.AssetInfo assetInfo = JsonUtility.FromJson<SaveManager.AssetInfo>(data);
        GameObject shapeprefab = null;
        Transform shapeparent = null; GameObject bush = null;

        if (_savemanager != null)
        {
            if (assetInfo.name == "Bush")
            {
                shapeprefab = _savemanager.AssetPrefab;
                shapeparent = _savemanager.BushParent;

                // Check if there's an existing shape
                if (Asset == null)
                {
                    // No existing shape, instantiate a new one
                    bush = Instantiate(shapeprefab, assetInfo.pos, Quaternion.identity, shapeparent);
                }
                else
                {
                    // Use the existing shape
                    bush = Asset;
                }
                bush.name = assetInfo.name;
                bush.transform.localPosition = assetInfo.pos;
                bush.GetComponent<RectTransform>().sizeDelta = assetInfo.size;
                // The sprite is set from SaveManager's BushSprite rather than looked up from the
                // saved name.
                bush.GetComponent<Image>().sprite = _savemanager.BushSprite;
                bush.GetComponent<ShapeScript>().code = assetInfo.code;

                bush.transform.rotation = Quaternion.Euler(0, 0, assetInfo.rotation.z);
            }
        }

        return bush;
    }
    string SaveTextData(GameObject Text, string textInput)
    {
        string text = "";
        TextBoxScript textBoxScript = Text.GetComponent<TextBoxScript>();
        // A non-null textInput (from InputTextAction) takes precedence over the field's current
        // text, so the snapshot can hold text that the field does not show at this moment.
        if (textInput != null)
        {
            text = textInput;
        }
        else
        {
            text = textBoxScript.TextBoxField.text;
        }
        // The highlight opacity saved here is the alpha of the input field's Image;
        // LoadTextFromData writes it back to the same Image.
        SaveManager.TextBoxInfo textInfo = new SaveManager.TextBoxInfo(textBoxScript.code, text, Text.transform.localPosition, Text.GetComponent<RectTransform>().sizeDelta, Text.transform.rotation.eulerAngles,
            textBoxScript.HasBold(), textBoxScript.HasItalic(), textBoxScript.HasUnderline(), textBoxScript.HasHighlight(), textBoxScript.GetHighlightColasHex(), textBoxScript.TextBoxField.gameObject.GetComponent<Image>().color.a,
            textBoxScript.GetHexColor(), textBoxScript.GetTextAlpha(), textBoxScript.GetFontSize());
        return JsonUtility.ToJson(textInfo, true);
    }
    GameObject LoadTextFromData(string data, GameObject textobject)
    {
        SaveManager.TextBoxInfo textInfo = JsonUtility.FromJson<SaveManager.TextBoxInfo>(data);
        GameObject textBox = null;

        // A missing text box is instantiated under TextBoxParent; the saved local position set
        // below replaces the instantiate position.
        if (textobject == null)
        {
            textBox = Instantiate(_savemanager.TextBoxPrefab, textInfo.position, Quaternion.identity, _savemanager.TextBoxParent.transform);
        }
        else
        {
            textBox = textobject;
        }

        textBox.transform.localPosition = textInfo.position;
        textBox.transform.rotation = Quaternion.Euler(0, 0, textInfo.rotation.z);
        textBox.GetComponent<RectTransform>().sizeDelta = textInfo.size;
        TextBoxScript textboxScript = textBox.GetComponent<TextBoxScript>();
        textboxScript.code = textInfo.code;
        textboxScript.TextBoxField.text = textInfo.text;
        textboxScript.TextBoxField.textComponent.fontSize = textInfo.fontsize;

        // The box's Button normal colour is set to fully transparent black on every load, whatever
        // it was before.
        Button button = textboxScript.gameObject.GetComponent<Button>();
        ColorBlock cb = button.colors;
        Color colorWithAlphaZero = Color.black;

        colorWithAlphaZero.a = 0f;
        cb.normalColor = colorWithAlphaZero;
        button.colors = cb;

        // Validate hex color format before parsing
        Color color;
        // An invalid hex string leaves the text colour as it was and only logs a warning. On
        // success, the saved alpha replaces the parsed one.
        if (ColorUtility.TryParseHtmlString(textInfo.hexcolour, out color))
        {
            color.a = textInfo.textalpha;
            textboxScript.TextBoxField.textComponent.color = color;
        }
        else
        {
            Debug.LogWarning("Invalid hex color format");
        }

        // Styles are rebuilt from Normal each time, so a flag saved as false clears that style on
        // the restored box.
        FontStyles currentStyle = FontStyles.Normal;

        // Combine only the active styles
        if (textInfo.isbold == true)
        {
            currentStyle |= FontStyles.Bold;
        }

        if (textInfo.isitalic == true)
        {
            currentStyle |= FontStyles.Italic;
        }

        if (textInfo.isunderline == true)
        {
            currentStyle |= FontStyles.Underline;
        }

        // The highlight is applied only when both the flag and a colour were saved; otherwise the
        // field Image keeps whatever colour it has.
        if (textInfo.ishighlight == true && textInfo.highlightcol != null)
        {
            textboxScript.SetHighlightColFromHex(textInfo.highlightcol);
            Color highlightColor = textboxScript.TextBoxField.gameObject.GetComponent<Image>().color;
            highlightColor.a = textInfo.highlightopacity;
            textboxScript.TextBoxField.gameObject.GetComponent<Image>().color = highlightColor;
        }

        textboxScript.TextBoxField.textComponent.fontStyle = currentStyle;
        // The size and layout refresh run last, after text, font size and style are in place.
        textboxScript.UpdateSize();
        textboxScript.UpdateTextBox();

        return textBox;
    }
    string SaveLineData(GameObject line)
    {
        // Null means the chamber's snapshot carries no line, and SaveDrainageData then returns the
        // chamber JSON alone.
        if (line == null)
        {
            return null;
        }

        lineController linecontrol = line.GetComponent<lineController>();

        List<SaveManager.RefOverlayInfo> overlayList = new List<SaveManager.RefOverlayInfo>();

        // Only direct children of ReferenceParent that have a ReferenceScript become overlay
        // entries; other children are skipped.
        foreach (Transform child in linecontrol.ReferenceParent)
        {
            ReferenceScript refscript = child.gameObject.GetComponent<ReferenceScript>();
            if (refscript != null)
            {
                SaveManager.RefOverlayInfo info = new SaveManager.RefOverlayInfo(refscript.gameObject.name, refscript.gameObject.transform.localPosition, refscript.gameObject.GetComponent<RectTransform>().sizeDelta, refscript.Reference.gameObject.GetComponent<RectTransform>().sizeDelta, refscript.Reference.gameObject.transform.localPosition, 
                refscript.PipeReference.textComponent.fontSize,refscript.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Bold), refscript.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Italic), refscript.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Underline), 
                refscript.IsHighlight(), refscript.GetHighlightColAsHex(), refscript.PipeReference.gameObject.GetComponent<Image>().color.a,
                refscript.GetTextColAsHex(), refscript.PipeReference.textComponent.color.a,
                refscript.Size, refscript.Material, refscript.Length);
                overlayList.Add(info);
            }
        }

        // The flip flag is stored as the string "true" or "false", and isCreate below via
        // bool.ToString as "True" or "False". LoadDrainageFromData compares against exactly these
        // spellings.
        string isFlipped = "";
        if (linecontrol.arrowlinerenderer.flipDirection == true)
        {
            isFlipped = "true";
        }
        else
        {
            isFlipped = "false";
        }

        List<string> texthighlights = new List<string>();

        SaveManager.LineInfo lineInfo = new SaveManager.LineInfo(linecontrol.gameObject.name, linecontrol.gameObject.transform.localPosition, linecontrol.GetLineColorAsHEX(), linecontrol.LineType, linecontrol.isbranched, linecontrol.isDownStream, linecontrol.blindline, linecontrol.isgullyline,overlayList,texthighlights, isFlipped,linecontrol.GetLineStyleType(),linecontrol.arrowlinerenderer.isCreate.ToString());
        return JsonUtility.ToJson(lineInfo, true);
    }
    /// <summary>
    /// Chamber snapshot in the DotInfo format. It includes the chamber's index on its line, which
    /// LoadDrainageFromData uses to insert a new chamber back at that place.
    /// </summary>
    string SaveChamberData(GameObject chamber)
    {
        ChamberProperties chamberprops = chamber.GetComponent<ChamberProperties>();

        SaveManager.DotInfo dotInfo = new SaveManager.DotInfo(
            chamberprops.GetIndexOnLine(),
            chamberprops.Chamber.GetComponent<Button>().colors.normalColor.a,
            chamberprops.GetChamberColorAsHexCode(),
            Vector3.zero,
            Vector3.zero,
            Vector3.zero,
            Vector2.zero,
            chamber.tag,
            chamberprops.ReferenceInputField.text,
            chamberprops.ILInputField.text,
            chamber.transform.localPosition,
            chamberprops.code,
            chamberprops.GetRefColourAsHex(),
            chamberprops.GetILColourAsHex(),
            chamberprops.ReferenceInputField.textComponent.color.a,
            chamberprops.ILInputField.textComponent.color.a,
            chamberprops.isBend,
            chamberprops.ChamberBlind,
            chamberprops.Branchpoint,
            chamberprops.Chamber.transform.localRotation.eulerAngles,
            chamberprops.ReferenceText.transform.localPosition,
            chamberprops.ReferenceInputField.textComponent.fontSize,
            chamberprops.ILInputField.textComponent.fontSize,
            chamberprops.IsRefBold(),
            chamberprops.IsILBold(),
            chamberprops.IsRefItalic(),
            chamberprops.IsILItalic(),
            chamberprops.IsRefUnderline(),
            chamberprops.IsILUnderline(),
            chamberprops.isHighlight(),
            chamberprops.GethighlightColAsHex(),
            chamberprops.GetHighlightColOpacity(),
            chamberprops.GetSewerType(),
            chamberprops.GetChamberType(),
            chamberprops.AttachPointA.transform.localPosition,
            chamberprops.AttachPointB.transform.localPosition);

        return JsonUtility.ToJson(dotInfo, true);
    }
    /// <summary>
    /// Splices the line JSON into the chamber JSON as a LineData field, just before the chamber's
    /// closing brace. Example: chamber {"a":1} and line {"b":2} give {"a":1, "LineData": {"b":2}}.
    /// ExtractLineDataSubstring reverses this by dropping the final brace and cutting from the
    /// first brace after "LineData" to the last brace left.
    /// </summary>
    string SaveDrainageData(GameObject chamber, GameObject line)
    {
        string chamberData = SaveChamberData(chamber);
        string lineData = SaveLineData(line);

        // If the chamber is not attached to a line, return chamber data only.
        if (lineData == null)
        {
            return chamberData;
        }

        // Find the last '}' in chamberData
        int lastBraceIndex = chamberData.LastIndexOf('}');

        // Insert the line data into chamberData before the last '}'
        return chamberData.Substring(0, lastBraceIndex) + ", \"LineData\": " + lineData + "}";
    }

    /// <summary>
    /// Puts a chamber back on a line. It first rebuilds the line when the snapshot carries
    /// LineData, then either re-attaches the existing chamber or creates a fresh one on CurrentLC.
    /// isUndoCall only steers which direction a chained step goes.
    /// </summary>
    GameObject LoadDrainageFromData(string data, GameObject existingDot, bool isUndoCall)
    {
        SaveManager.LineInfo lineInfo = ExtractLineDataSubstring(data);
        if (lineInfo != null)
        {
            // Create a new Line object from the prefab
            GameObject newLine = Instantiate(_savemanager.LinePrefab, _savemanager.LineParent.position, Quaternion.identity, _savemanager.LineParent);
            // Each LineData snapshot creates a new line from LinePrefab under LineParent; no
            // existing line is reused here.
            newLine.name = lineInfo.Line_Name;
            newLine.transform.localPosition = lineInfo.lineobjpos;

            // Set the properties of the new Line object based on the line data
            lineController lc = newLine.GetComponent<lineController>();
            if (lineInfo.Color != null)
            {
                // A '#' is prefixed before parsing, so "FF0000" becomes "#FF0000". An unparsable
                // value logs an error and keeps the prefab colour.
                string newHex = "#" + lineInfo.Color;

                Color newColor;
                if (ColorUtility.TryParseHtmlString(newHex, out newColor))
                {
                    lc.ThisLineRenderer.startColor = newColor;
                    lc.ThisLineRenderer.endColor = newColor;
                }
                else
                {
                    Debug.LogError("Invalid HEX color code: " + newHex);
                }
            }

            if (lineInfo.linetype != null)
            {
                lc.SetLineTypeByString(lineInfo.linetype, lc);
            }

            // Each saved overlay gets a new reference prefab under the line's ReferenceParent,
            // with its positions, sizes, text style and highlight restored.
            foreach (SaveManager.RefOverlayInfo overlayInfo in lineInfo.RefOverlays)
            {
                GameObject newref = Instantiate(_savemanager.refprefab, overlayInfo.refobjposition, Quaternion.identity, lc.ReferenceParent.transform);
                newref.name = overlayInfo.name;
                ReferenceScript refscript = newref.GetComponentInChildren<ReferenceScript>();
                RectTransform reftextrect = refscript.gameObject.GetComponent<RectTransform>();
                refscript.gameObject.transform.localPosition = overlayInfo.refobjposition;
                reftextrect.sizeDelta = overlayInfo.refobjscale;
                refscript.Reference.gameObject.transform.localPosition = overlayInfo.reftextpos;
                refscript.Reference.gameObject.GetComponent<RectTransform>().sizeDelta = overlayInfo.reftextscale;
                // A saved font size of 0 keeps the prefab's size.
                if (overlayInfo.reftextsize != 0)
                {
                    refscript.PipeReference.textComponent.fontSize = overlayInfo.reftextsize;
                }
                // Validate hex color format before parsing
                Color color;
                if (ColorUtility.TryParseHtmlString(overlayInfo.textcolor, out color))
                {
                    color.a = overlayInfo.textalpha;
                    refscript.PipeReference.textComponent.color = color;
                }
                else
                {
                    Debug.LogWarning("Invalid hex color format");
                }

                FontStyles currentStyle = FontStyles.Normal;

                // Combine only the active styles
                if (overlayInfo.isbold == true)
                {
                    currentStyle |= FontStyles.Bold;
                }

                if (overlayInfo.isitalic == true)
                {
                    currentStyle |= FontStyles.Italic;
                }

                if (overlayInfo.isunderline == true)
                {
                    currentStyle |= FontStyles.Underline;
                }

                if (overlayInfo.ishighlight == true && overlayInfo.highlightcol != null)
                {
                    refscript.SetHighlightColFromHex(overlayInfo.highlightcol);
                    Image img = refscript.PipeReference.gameObject.GetComponent<Image>();
                    Color highlightColor = img.color;
                    highlightColor.a = overlayInfo.highlightopacity;
                    img.color = highlightColor;
                }

                refscript.PipeReference.textComponent.fontStyle = currentStyle;
                refscript.UpdateOverlay();
                refscript.Size = overlayInfo.size;
                refscript.Material = overlayInfo.material;
                refscript.Length = overlayInfo.length;
                refscript.UpdateReferences();

                // Each restored overlay is left inactive; RebuildOverlays below runs once all of
                // them are in place.
                newref.SetActive(false);
            }

            // These flags are only set here, never cleared; the new line otherwise keeps its
            // prefab defaults.
            if (lineInfo.isgullyline == true)
            {
                lc.isgullyline = true;
            }

            if (lineInfo.blindline == true)
            {
                lc.blindline = true;
            }

            // A saved arrowflip string decides the arrow direction: "true" flips it and any other
            // string does not. Only when the string is missing does a branched line get flipped.
            if (lineInfo.arrowflip != null)
            {
                if (lineInfo.arrowflip == "true")
                {
                    lc.arrowlinerenderer.flipDirection = true;
                }
                else
                {
                    lc.arrowlinerenderer.flipDirection = false;
                }
            }
            else if (lineInfo.branchedline == true)
            {
                lc.arrowlinerenderer.flipDirection = true;
            }

            // Only the exact string "False" turns isCreate off; "True", null or any other value
            // turns it on.
            if (lineInfo.isCreate == "False")
            {
                lc.arrowlinerenderer.isCreate = false;
            }
            else
            {
                lc.arrowlinerenderer.isCreate = true;
            }

            if (lineInfo.branchedline == true)
            {
                lc.isbranched = true;
            }

            if (lineInfo.isDownStream == true)
            {
                lc.isDownStream = true;
            }

            lc.LineType = lineInfo.Type;
            lc.RebuildOverlays();

            // The rebuilt line becomes the target for the chamber placed below and for any chained
            // steps.
            CurrentLC = lc;
            Debug.Log("Created Line With Data!");
        }

        // Create a new Dot object and set its properties based on the extracted JSON data
        SaveManager.DotInfo dotInfo = JsonUtility.FromJson<SaveManager.DotInfo>(data);

        // Without a current line there is nowhere to put the chamber, so nothing is created and
        // null is returned.
        if (CurrentLC != null)
        {

            if (existingDot != null)
            {
                Debug.Log("Existing Chamber exists!");
                ChamberProperties chamber = existingDot.GetComponent<ChamberProperties>();
                // An existing chamber is only listed on CurrentLC and appended as its last dot;
                // its looks are not reloaded.
                chamber.LineControllers.Add(CurrentLC);
                CurrentLC.dots.Add(chamber);
                CurrentLC.RebuildOverlays();

                // When it is now the line's only dot, one more step in the same direction is
                // chained 0.1 s later: Undo while undoing, Redo while redoing. The entry that is
                // next on that list then runs as well.
                if (CurrentLC.dots.Count == 1)
                {
                    if (isUndoCall == true)
                    {
                        StartCoroutine(CallUndo());
                    }
                    else
                    {
                        StartCoroutine(CallRedo());
                    }
                }

                return existingDot;
            }
            else
            {
                Debug.Log("Creating New Dot From Data!");
                GameObject DotPrefab = _savemanager.DotPrefab;
                // Aco chambers use AcoPrefab. Their ChamberProperties sit on the DrainScript's
                // Point child, which is activated and receives the settings below.
                if (dotInfo.objTag == "Aco")
                {
                    DotPrefab = _savemanager.AcoPrefab;
                }
                // Instantiate's position is world space; the local position is set from the
                // snapshot further down.
                GameObject dotObject = Instantiate(DotPrefab, dotInfo.position, Quaternion.identity, _savemanager.DotParent.transform);
                dotObject.name = dotInfo.reference;
                if (dotInfo.objTag != null)
                {
                    dotObject.tag = dotInfo.objTag;
                }   // Set the properties of the new Dot object

                ChamberProperties chamberProp = dotObject.GetComponent<ChamberProperties>();

                if (dotInfo.objTag != null && dotInfo.objTag == "Aco")
                {
                    DrainScript ds = dotObject.GetComponent<DrainScript>();
                    if (ds != null)
                    {
                        ds.Point.SetActive(true);
                        chamberProp = ds.Point.GetComponent<ChamberProperties>();
                    }
                    else
                    {
                        Debug.LogWarning("DrainScript Not Found!");
                    }
                }

                dotObject.transform.localPosition = dotInfo.position;
                // The new chamber records CurrentLC as its line but is not added to its
                // LineControllers, so ActionLine falls back to this field for it.
                chamberProp.line = CurrentLC;
                chamberProp.ReferenceInputField.text = dotInfo.reference;
                chamberProp.ILInputField.text = dotInfo.invertlevel;
                chamberProp.code = dotInfo.code;

                // Font sizes of 0 leave the prefab's sizes.
                if (dotInfo.refsize != 0)
                {
                    chamberProp.ReferenceInputField.textComponent.fontSize = dotInfo.refsize;
                }

                if (dotInfo.ilsize != 0)
                {
                    chamberProp.ILInputField.textComponent.fontSize = dotInfo.ilsize;
                }

                chamberProp.ReferenceText.transform.localPosition = dotInfo.refpos;

                chamberProp.SetRefColourFromHex(dotInfo.RefHexColour);
                chamberProp.SetILColourFromHex(dotInfo.ILHexColour);

                // A blind point is restyled with NoneStyle and renamed, which overrides the
                // reference name set above.
                if (dotInfo.isblindpoint == true)
                {
                    chamberProp.ChamberBlind = true;
                    dotObject.GetComponent<ChamberProperties>().NoneStyle();
                    dotObject.name = "BlindPoint";
                    chamberProp.LineControllers.Reverse();
                }

                if (dotInfo.isbranchMh == true)
                {
                    chamberProp.Branchpoint = true;
                }

                // The sewer type marks both the chamber and CurrentLC. "Foul", "Storm" and
                // "Combined" are matched exactly, and any other value sets nothing.
                if (dotInfo.Sewertype == "Foul")
                {
                    chamberProp.ChamberFoul = true;
                    CurrentLC.Foul = true;
                }
                if (dotInfo.Sewertype == "Storm")
                {
                    chamberProp.ChamberStorm = true;
                    CurrentLC.Storm = true;
                }
                if (dotInfo.Sewertype == "Combined")
                {
                    chamberProp.ChamberCombined = true;
                    CurrentLC.Combined = true;
                }

                int indexofpoint = dotInfo.indexOnLine;
                // Out-of-range indexes append instead of throwing: with 3 dots, an index of 5 or
                // -1 becomes 3, while an index of 1 puts the chamber between the first and second
                // dots.
                if (indexofpoint < 0 || indexofpoint > CurrentLC.dots.Count)
                {
                    indexofpoint = CurrentLC.dots.Count;
                }
                CurrentLC.dots.Insert(indexofpoint, chamberProp);

                string chambertype = dotInfo.chambertype;
                // The older names (such as "CircleClosed") and the dotted names (such as
                // "FMH.Circle") select the same style. Each string appears in only one test, so at
                // most one style call runs, and an unknown type keeps the prefab's style.
                if (chambertype == "CircleClosed" || chambertype == "FMH.Circle")
                {

                    chamberProp.FMH_Circle();
                }
                if (chambertype == "CircleOpen" || chambertype == "SMH.Circle")
                {
                    chamberProp.SMH_Circle();
                }

                if (chambertype == "SquareClosed" || chambertype == "FMH.Square")
                {
                    chamberProp.FMH_Square();
                }
                if (chambertype == "SquareOpen" || chambertype == "SMH.Square")
                {
                    chamberProp.SMH_Square();
                }
                if (chambertype == "FMH.Triangle")
                {
                    chamberProp.FMH_Triangle();
                }
                if (chambertype == "SMH.Triangle")
                {
                    chamberProp.SMH_Triangle();
                }
                if (chambertype == "FIC.Circle")
                {
                    chamberProp.FIC_Circle();
                }
                if (chambertype == "SIC.Circle")
                {
                    chamberProp.SIC_Circle();
                }
                if (chambertype == "FIC.Square")
                {
                    chamberProp.FIC_Square();
                }
                if (chambertype == "SIC.Square")
                {
                    chamberProp.SIC_Square();
                }
                if (chambertype == "FIC.Rect")
                {
                    chamberProp.FIC_Rect();
                }
                if (chambertype == "SIC.Rect")
                {
                    chamberProp.SIC_Rect();
                }
                if (chambertype == "Gully")
                {
                    chamberProp.gully();
                }
                // Outfall and RectOpen are styled here directly: fixed RectTransform sizes of 300
                // and 400, sprites from ChamberStyleManager, and the saved rotation on the Chamber
                // object.
                if (chambertype == "Outfall")
                {
                    chamberProp.outfall_style = true;
                    chamberProp.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 300);
                    chamberProp.ChamberStyle.sprite = CSM.Outfall;
                    chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
                }
                if (chambertype == "RectOpen")
                {
                    chamberProp.rect_open = true;
                    chamberProp.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
                    chamberProp.ChamberStyle.sprite = CSM.RectOpen;

                    chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
                }
                if (chambertype == "Node")
                {
                    chamberProp.Node();
                }
                if (chambertype == "RWP")
                {
                    chamberProp.RWP();
                }
                if (chambertype == "SVP")
                {
                    chamberProp.SVP();
                }
                if (chambertype == "Point")
                {
                    chamberProp.Point();
                }
                if (chambertype == "SinkGully")
                {
                    chamberProp.SinkGully();
                }

                if (chambertype == "None")
                {
                    chamberProp.NoneStyle();
                }

                if (chambertype == "Blind")
                {
                    chamberProp.NoneStyle();
                }

                // The HydroBrake, Interceptor, SepticTank, Soakaway and RE styles get the saved
                // rotation back after their style call.
                if (chambertype == "HydroBrake")
                {
                    chamberProp.HydroBrake();
                    chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
                }

                if (chambertype == "Interceptor")
                {
                    chamberProp.Interceptor();
                    chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
                }

                if (chambertype == "SepticTank")
                {
                    chamberProp.SepticTank();
                    chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
                }

                if (chambertype == "Soakaway")
                {
                    chamberProp.Soakaway();
                    chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
                }

                if (chambertype == "RE")
                {
                    chamberProp.RoddingEye();
                    chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
                }

                // A bend is restyled with NoneStyle after the type style, so it overrides whatever
                // chambertype applied.
                if (dotInfo.isbend == true)
                {
                    chamberProp.isBend = true;
                    dotObject.GetComponent<ChamberProperties>().NoneStyle();
                }

                // Attach points may be absent on the prefab; null ones are skipped.
                if (chamberProp.AttachPointA != null)
                {
                    chamberProp.AttachPointA.transform.localPosition = dotInfo.AttachPosA;
                }

                if (chamberProp.AttachPointB != null)
                {
                    chamberProp.AttachPointB.transform.localPosition = dotInfo.AttachPosB;
                }

                // The reference style starts as Bold, so it is bold whether or not isRefbold is
                // set. The IL style starts as Normal and takes each saved flag.
                FontStyles topstyle = FontStyles.Bold;
                FontStyles bottomstyle = FontStyles.Normal;

                if (dotInfo.isRefbold == true)
                {
                    topstyle |= FontStyles.Bold;
                }

                if (dotInfo.isILbold == true)
                {
                    bottomstyle |= FontStyles.Bold;
                }

                if (dotInfo.isRefitalic == true)
                {
                    topstyle |= FontStyles.Italic;
                }

                if (dotInfo.isILitalic == true)
                {
                    bottomstyle |= FontStyles.Italic;
                }

                if (dotInfo.isRefunderline == true)
                {
                    topstyle |= FontStyles.Underline;
                }

                if (dotInfo.isILunderline == true)
                {
                    bottomstyle |= FontStyles.Underline;
                }

                // The highlight object is switched on only when a highlight and its colour were
                // saved, and its alpha then takes the saved opacity.
                if (dotInfo.ishighlight == true && dotInfo.highlightcol != null)
                {
                    chamberProp.TextSelected.SetActive(true);
                    chamberProp.SetHighlightColFromHex(dotInfo.highlightcol);
                    Color highlightColor = chamberProp.TextSelected.GetComponent<Image>().color;
                    highlightColor.a = dotInfo.highlightopacity;
                    chamberProp.TextSelected.GetComponent<Image>().color = highlightColor;
                }

                chamberProp.ReferenceInputField.textComponent.fontStyle = topstyle;
                chamberProp.ILInputField.textComponent.fontStyle = bottomstyle;

                // For Aco chambers, the drain body's own layout is restored on dotObject: its
                // connection point, size and z rotation, followed by the drain point style.
                if (dotInfo.objTag != null && dotInfo.objTag == "Aco")
                {
                    DrainScript ds = dotObject.GetComponent<DrainScript>();
                    ds.Point.GetComponent<RectTransform>().anchoredPosition = dotInfo.ConnectionPoint;
                    dotObject.GetComponent<RectTransform>().sizeDelta = dotInfo.DrainSize;
                    dotObject.transform.localRotation = Quaternion.Euler(0, 0, dotInfo.DrainRotation.z);
                    chamberProp.DrainPointStlye();
                }

                return dotObject;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Restores a chamber's position, texts and style from a snapshot onto the given object,
    /// instantiating one under DotParent when it is null. Unlike LoadDrainageFromData, it does not
    /// change line membership or set a line; it only rebuilds the overlays of the lines already
    /// listed on the chamber.
    /// </summary>
    GameObject LoadDotFromData(string data, GameObject Dot)
    {
        SaveManager.DotInfo dotInfo = JsonUtility.FromJson<SaveManager.DotInfo>(data);
        GameObject DotPrefab = _savemanager.DotPrefab;
        if (dotInfo.objTag == "Aco")
        {
            DotPrefab = _savemanager.AcoPrefab;
        }
        GameObject dotObject = null;

        if (Dot == null)
        {
            dotObject = Instantiate(DotPrefab, dotInfo.position, Quaternion.identity, _savemanager.DotParent.transform);
        }
        else
        {
            dotObject = Dot;
        }

        dotObject.name = dotInfo.reference;
        if (dotInfo.objTag != null)
        {
            dotObject.tag = dotInfo.objTag;
        }
        ChamberProperties chamberProp = dotObject.GetComponent<ChamberProperties>();

        if (dotInfo.objTag != null && dotInfo.objTag == "Aco")
        {
            DrainScript ds = dotObject.GetComponent<DrainScript>();
            if (ds != null)
            {
                ds.Point.SetActive(true);
                chamberProp = ds.Point.GetComponent<ChamberProperties>();
            }
            else
            {
                Debug.LogWarning("DrainScript Not Found!");
            }
        }

        dotObject.transform.localPosition = dotInfo.position;
        chamberProp.ReferenceInputField.text = dotInfo.reference;
        chamberProp.ILInputField.text = dotInfo.invertlevel;
        chamberProp.code = dotInfo.code;

        if (dotInfo.refsize != 0)
        {
            chamberProp.ReferenceInputField.textComponent.fontSize = dotInfo.refsize;
        }

        if (dotInfo.ilsize != 0)
        {
            chamberProp.ILInputField.textComponent.fontSize = dotInfo.ilsize;
        }

        chamberProp.ReferenceText.transform.localPosition = dotInfo.refpos;

        chamberProp.SetRefColourFromHex(dotInfo.RefHexColour);
        chamberProp.SetILColourFromHex(dotInfo.ILHexColour);

        if (dotInfo.isblindpoint == true)
        {
            chamberProp.ChamberBlind = true;
            dotObject.GetComponent<ChamberProperties>().NoneStyle();
            dotObject.name = "BlindPoint";
            chamberProp.LineControllers.Reverse();
        }

        if (dotInfo.isbranchMh == true)
        {
            chamberProp.Branchpoint = true;
        }

        // Same style table as in LoadDrainageFromData. A type string not listed here leaves the
        // chamber with the style it already has.
        string chambertype = dotInfo.chambertype;
        if (chambertype == "CircleClosed" || chambertype == "FMH.Circle")
        {

            chamberProp.FMH_Circle();
        }
        if (chambertype == "CircleOpen" || chambertype == "SMH.Circle")
        {
            chamberProp.SMH_Circle();
        }

        if (chambertype == "SquareClosed" || chambertype == "FMH.Square")
        {
            chamberProp.FMH_Square();
        }
        if (chambertype == "SquareOpen" || chambertype == "SMH.Square")
        {
            chamberProp.SMH_Square();
        }
        if (chambertype == "FMH.Triangle")
        {
            chamberProp.FMH_Triangle();
        }
        if (chambertype == "SMH.Triangle")
        {
            chamberProp.SMH_Triangle();
        }
        if (chambertype == "FIC.Circle")
        {
            chamberProp.FIC_Circle();
        }
        if (chambertype == "SIC.Circle")
        {
            chamberProp.SIC_Circle();
        }
        if (chambertype == "FIC.Square")
        {
            chamberProp.FIC_Square();
        }
        if (chambertype == "SIC.Square")
        {
            chamberProp.SIC_Square();
        }
        if (chambertype == "FIC.Rect")
        {
            chamberProp.FIC_Rect();
        }
        if (chambertype == "SIC.Rect")
        {
            chamberProp.SIC_Rect();
        }
        if (chambertype == "Gully")
        {
            chamberProp.gully();
        }
        if (chambertype == "Outfall")
        {
            chamberProp.outfall_style = true;
            chamberProp.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 300);
            chamberProp.ChamberStyle.sprite = CSM.Outfall;
            chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
        }
        if (chambertype == "RectOpen")
        {
            chamberProp.rect_open = true;
            chamberProp.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
            chamberProp.ChamberStyle.sprite = CSM.RectOpen;

            chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
        }
        if (chambertype == "Node")
        {
            chamberProp.Node();
        }
        if (chambertype == "RWP")
        {
            chamberProp.RWP();
        }
        if (chambertype == "SVP")
        {
            chamberProp.SVP();
        }
        if (chambertype == "Point")
        {
            chamberProp.Point();
        }
        if (chambertype == "SinkGully")
        {
            chamberProp.SinkGully();
        }

        if (chambertype == "None")
        {
            chamberProp.NoneStyle();
        }

        if (chambertype == "Blind")
        {
            chamberProp.NoneStyle();
        }

        if (chambertype == "HydroBrake")
        {
            chamberProp.HydroBrake();
            chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
        }

        if (chambertype == "Interceptor")
        {
            chamberProp.Interceptor();
            chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
        }

        if (chambertype == "SepticTank")
        {
            chamberProp.SepticTank();
            chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
        }

        if (chambertype == "Soakaway")
        {
            chamberProp.Soakaway();
            chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
        }

        if (chambertype == "RE")
        {
            chamberProp.RoddingEye();
            chamberProp.Chamber.transform.rotation = Quaternion.Euler(dotInfo.rotation);
        }

        if (dotInfo.isbend == true)
        {
            chamberProp.isBend = true;
            dotObject.GetComponent<ChamberProperties>().NoneStyle();
        }

        if (chamberProp.AttachPointA != null)
        {
            chamberProp.AttachPointA.transform.localPosition = dotInfo.AttachPosA;
        }

        if (chamberProp.AttachPointB != null)
        {
            chamberProp.AttachPointB.transform.localPosition = dotInfo.AttachPosB;
        }

        FontStyles topstyle = FontStyles.Bold;
        FontStyles bottomstyle = FontStyles.Normal;

        if (dotInfo.isRefbold == true)
        {
            topstyle |= FontStyles.Bold;
        }

        if (dotInfo.isILbold == true)
        {
            bottomstyle |= FontStyles.Bold;
        }

        if (dotInfo.isRefitalic == true)
        {
            topstyle |= FontStyles.Italic;
        }

        if (dotInfo.isILitalic == true)
        {
            bottomstyle |= FontStyles.Italic;
        }

        if (dotInfo.isRefunderline == true)
        {
            topstyle |= FontStyles.Underline;
        }

        if (dotInfo.isILunderline == true)
        {
            bottomstyle |= FontStyles.Underline;
        }

        if (dotInfo.ishighlight == true && dotInfo.highlightcol != null)
        {
            chamberProp.TextSelected.SetActive(true);
            chamberProp.SetHighlightColFromHex(dotInfo.highlightcol);
            Color highlightColor = chamberProp.TextSelected.GetComponent<Image>().color;
            highlightColor.a = dotInfo.highlightopacity;
            chamberProp.TextSelected.GetComponent<Image>().color = highlightColor;
        }

        chamberProp.ReferenceInputField.textComponent.fontStyle = topstyle;
        chamberProp.ILInputField.textComponent.fontStyle = bottomstyle;

        if (dotInfo.objTag != null && dotInfo.objTag == "Aco")
        {
            DrainScript ds = dotObject.GetComponent<DrainScript>();
            ds.Point.GetComponent<RectTransform>().anchoredPosition = dotInfo.ConnectionPoint;
            dotObject.GetComponent<RectTransform>().sizeDelta = dotInfo.DrainSize;
            dotObject.transform.localRotation = Quaternion.Euler(0, 0, dotInfo.DrainRotation.z);
            chamberProp.DrainPointStlye();
        }

        // The overlays of every line the chamber belongs to are rebuilt after its position and
        // style change.
        if (chamberProp.LineControllers != null)
        {
            foreach (lineController line in chamberProp.LineControllers)
            {
                line.RebuildOverlays();
            }
        }

        return dotObject;
    }

    /// <summary>
    /// Runs Redo 0.1 s later in scaled time, after the current Undo or Redo has finished updating
    /// both lists. It pops whatever is newest on RedoList at that moment.
    /// </summary>
    IEnumerator CallRedo()
    {
        yield return new WaitForSeconds(0.1f);
        Debug.Log("Calling Redo [x1]");
        Redo();
    }

    /// <summary>
    /// Same as CallRedo, but for Undo; TakeAway and LoadDrainageFromData use it to chain one more
    /// undo.
    /// </summary>
    IEnumerator CallUndo()
    {
        yield return new WaitForSeconds(0.1f);
        Debug.Log("Calling Undo [x1]");
        Undo();
    }

    /// <summary>
    /// Pulls the LineData object back out of a chamber snapshot built by SaveDrainageData and
    /// parses it. Returns null when there is no LineData key or parsing throws ArgumentException.
    /// </summary>
    SaveManager.LineInfo ExtractLineDataSubstring(string data)
    {
        // Drop the final character, the closing '}' of the outer object
        if (!string.IsNullOrEmpty(data) && data.Length > 0)
        {
            // Without this step, LastIndexOf('}') below would find the outer object's brace, and
            // the substring would carry one brace too many.
            data = data.Substring(0, data.Length - 1); // Remove the last character '}'
        }

        int lineDataIndex = data.IndexOf("\"LineData\"");
        if (lineDataIndex != -1)
        {
            // The first '{' after the key opens the line object; the braces of nested overlay
            // objects come later and do not affect it.
            int startIndex = data.IndexOf('{', lineDataIndex); // Find the first '{' after "LineData"
            if (startIndex != -1)
            {
                // Once the outer brace is dropped, the last '}' left is the line object's own
                // closing brace.
                int endIndex = data.LastIndexOf('}');
                if (endIndex != -1)
                {
                    string lineDataSubstring = data.Substring(startIndex, endIndex - startIndex + 1);
                    try
                    {
                        return JsonUtility.FromJson<SaveManager.LineInfo>(lineDataSubstring);
                    }
                    catch (ArgumentException ex)
                    {
                        Debug.LogError("Failed to parse LineData: " + ex.Message);
                        return null;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Parses the code out of a snapshot using the info type for its tag, then scans the direct
    /// children of that tag's parent objects for a matching code. Tags other than Shape, TextBox,
    /// Asset and Chamber return null.
    /// </summary>
    GameObject FindObjectByCode(string ObjectData, string ObjectTag)
    {
        GameObject found = null;

        string code = "";
        if (ObjectTag == "Shape")
        {
            code = JsonUtility.FromJson<SaveManager.ShapeInfo>(ObjectData).code;
            Transform squareparent = _savemanager.SquareParent;
            Transform circleparent = _savemanager.CircleParent;
            foreach (Transform child in squareparent)
            {
                if (child != null)
                {
                    ShapeScript ss = child.gameObject.GetComponent<ShapeScript>();
                    if (ss != null && ss.code == code)
                    {
                        // There is no break: when several children share a code, the last one
                        // scanned wins.
                        found = child.gameObject;
                    }
                }
            }
            foreach (Transform child in circleparent)
            {
                if (child != null)
                {
                    ShapeScript ss = child.gameObject.GetComponent<ShapeScript>();
                    if (ss != null && ss.code == code)
                    {
                        found = child.gameObject;
                    }
                }
            }
        }
        else if (ObjectTag == "TextBox")
        {
            code = JsonUtility.FromJson<SaveManager.TextBoxInfo>(ObjectData).code;
            Transform textparent = _savemanager.TextBoxParent;

            foreach (Transform child in textparent)
            {
                if (child != null)
                {
                    TextBoxScript ts = child.gameObject.GetComponent<TextBoxScript>();
                    if (ts != null && ts.code == code)
                    {
                        found = child.gameObject;
                    }
                }
            }
        }
        else if (ObjectTag == "Asset")
        {
            code = JsonUtility.FromJson<SaveManager.AssetInfo>(ObjectData).code;
            Transform bushparent = _savemanager.BushParent;
            Transform roadparent = _savemanager.RoadParent;

            foreach (Transform child in bushparent)
            {
                if (child != null)
                {
                    ShapeScript ss = child.gameObject.GetComponent<ShapeScript>();
                    if (ss != null && ss.code == code)
                    {
                        found = child.gameObject;
                    }
                }
            }

            // Roads are scanned after bushes, using RoadScript's code, so a road with the same
            // code as a bush is the one returned.
            foreach (Transform child in roadparent)
            {
                if (child != null)
                {
                    RoadScript rs = child.gameObject.GetComponent<RoadScript>();
                    if (rs != null && rs.code == code)
                    {
                        found = child.gameObject;
                    }
                }
            }
        }
        else if (ObjectTag == "Chamber")
        {
            // Chambers are searched for only among the direct children of DotParent; one placed
            // anywhere else is not found and counts as missing.
            code = JsonUtility.FromJson<SaveManager.DotInfo>(ObjectData).code;

            Transform dotparent = _savemanager.DotParent;

            foreach (Transform child in dotparent)
            {
                if (child != null)
                {
                    ChamberProperties cs = child.gameObject.GetComponent<ChamberProperties>();
                    if (cs != null && cs.code == code)
                    {
                        found = child.gameObject;
                    }
                }
            }
        }

        return found;
    }
}
