/*
 * Manages one placed drainage item on a drawing canvas. It covers the style it is drawn as, its
 * sewer type, its reference and IL labels, and the lines (lineController) that pass through it as
 * a dot. Scene services are looked up once, in Awake and Start, and shared through private fields.
 * Each style method clears every style flag through SetAllFalse before setting its own, and
 * GetChamberType and GetStyleName read that flag back as a name. Hover, select, drag and rotate
 * begin in public methods, while Update does the per-frame work: turning toward the mouse, moving
 * with the drain tool, carrying contained dots, recomputing isLastMH and handling Enter, Tab and
 * Delete. DeleteChamber takes the dot off each line and destroys lines left too short before
 * destroying itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Xml.Linq;

/// <summary>
/// One of these sits on each dot GameObject; lineController.dots holds these components in path
/// order, so dots[index - 1] and dots[index + 1] are a dot's neighbours in the rotation code below.
/// </summary>
public class ChamberProperties : MonoBehaviour
{
    [Header("")]
    public string code;
    
    [Header("")]
    public GameObject Chamber;
    /// <summary>
    /// The primary line of this dot. Start adds it to LineControllers, and the gully flag, the
    /// hover help text and the Update branch for isLastMH look at this line alone.
    /// </summary>
    public lineController line; 

    [Header("Linecontrollers")]
    public List<lineController> LineControllers = new List<lineController>();

    [Header("")]
    public int index;
    /// <summary>
    /// Argument for SetSewerType, which turns each value into exactly one of the ChamberFoul,
    /// ChamberStorm and ChamberCombined flags.
    /// </summary>
    public enum SewerType
    {
        Foul,
        Storm,
        Combined
    }

    [HideInInspector] public System.Action<ChamberProperties> OnDragEvent;


    [Header("")]
    public bool isSelected = false;
    /// <summary>
    /// True while the pointer is over the chamber; InitChamberPrompts checks it after its delay, so
    /// prompts open only if the pointer stayed.
    /// </summary>
    public bool ChamberHovering = false;
    /// <summary>
    /// True between Drag and Drop. While it is set, Update moves the dot through the drain tool
    /// each frame and carries the dots captured inside it.
    /// </summary>
    public bool isdragging = false;

    [Header("")]
	public bool ChamberFoul = false;
    public bool ChamberStorm = false;
    public bool ChamberCombined = false;

    [Header("")]
    public bool ChamberBlind = false;
    public bool Branchpoint = false;

    /// <summary>
    /// Bends share the transparent look of blind chambers and use the square snap mode while
    /// dragged.
    /// </summary>
    public bool isBend = false;
    public bool IslastbfBlind = false;

    /// <summary>
    /// Recomputed every frame in Update. It is true when this dot ends every line it is on or has
    /// no line at all, and false for outfalls.
    /// </summary>
    public bool isLastMH = false;


    [Header("")]
    public Image ChamberStyle;


    [Header("MH's")]
    public bool SMH_Square_Style = false;
    public bool FMH_Square_Style = false;
    public bool SMH_Circle_Style = false;
    public bool FMH_Circle_Style = false;

    public bool FMH_Triangle_Style = false;
    public bool SMH_Triangle_Style = false;



    [Header("IC's")]
    public bool SIC_Square_Style = false;
    public bool FIC_Square_Style = false;
    public bool SIC_Circle_Style = false;
    public bool FIC_Circle_Style = false;
    public bool SIC_Rect_Style = false;
    public bool FIC_Rect_Style = false;



    [Header("Other")]
    public bool gully_style = false;
    public bool rect_open = false;
    public bool outfall_style = false;
    public bool RWP_Style = false;
    public bool Node_Style = false;
    public bool SVP_Style = false;
    public bool Point_Style = false;
    public bool SinkGully_Style = false;
    public bool HydroBrake_Style = false;
    public bool Interceptor_Style = false;
    public bool SepticTank_Style = false;
    public bool Soakaway_Style = false;
    public bool RE_Style = false;
    public bool none_style = false;


    [Header("")]
	public GameObject Area;
    public GameObject TextSelected;

    [Header("")]
    public Color ChamberSelectedColor;
    public Color ChamberColor;

    [Header("")]
    public GameObject ReferenceText;

    [Header("")]
    public GameObject Borders;
    

    [Header("")]
    public TMP_InputField ReferenceInputField;
    public TMP_InputField ILInputField;

    /// <summary>
    /// Filled by GetAllDotsWithin at drag start with each dot lying inside this chamber's rect and
    /// its world offset. MoveChambersWithin replays those offsets so the dots follow. The list is
    /// replaced, not appended, on each drag.
    /// </summary>
    private List<ChamberData> ChambersWithinData = new List<ChamberData>();

    
    [Header("")]
    public GameObject RotatePrompt;
    public GameObject rotateArea;
    public Image rotateButton;
    public Transform PivotPoint;

    [Header("AttachPoints")]
    public GameObject AttachPointA;
    public GameObject AttachPointB;
    public bool isPointA = false;

    public bool isPointB = false;

    [Header("")]
    public Sprite DrainSprite;
    public ColorBlock ButtonColors;

    /// <summary>
    /// Length of the string GenerateRandomString builds for code.
    /// </summary>
    public int codelength = 25;

    private GameObject _prevdot;
    
    /// <summary>
    /// CSM, Draintool and ghostMHScript are found in Awake, so style methods called right after
    /// instantiation, before Start, can already use them. The other services are found in Start.
    /// Each lookup takes the first instance of that type in the scene.
    /// </summary>
    private ChamberStyleManager CSM;
    private Image RotateShell;
    private PanScript pannerscript;
    private PenCanvas pencanvas;
    private CursorManager cursorManager;
    private DrainageTool Draintool;
    private PropertiesManager Propertiesmanager;
    private Toolbar toolbar;
    private ChambersManager chambermanager;
    private DimensionTool dimtool;
    private GhostMH ghostMHScript;
    private MessagePromptScript Message;
    private SelectionManager selectionManager;
    private ObjectSelectManager objectSelectManager;
    private MenuManager menuManager;
    private GridManager grid;
    private ShapeTool shapeTool;
    private ActionManager actionmanager;
    private HelperTextScript helptext;
    private TextEditorScript textEditor;

    public System.Action OnLeftClickEvent;
    public System.Action OnRightClickEvent;

    /// <summary>
    /// A dot captured inside this chamber at drag start, stored with its offset in world space: the
    /// child's position minus this chamber's position, not a local position.
    /// </summary>
    public class ChamberData
    {
        public GameObject chamberObject;
        public Vector3 relativePosition;

        public ChamberData(GameObject chamberObject, Vector3 relativePosition)
        {
            this.chamberObject = chamberObject;
            this.relativePosition = relativePosition;
        }
    }

    public void Awake(){
        // A code that is already set survives Awake, and only an empty one is replaced.
        if (code == string.Empty){
            code = GenerateRandomString();
        }
        CSM = FindFirstObjectByType<ChamberStyleManager>();
        Draintool = FindFirstObjectByType<DrainageTool>();
        ghostMHScript = FindFirstObjectByType<GhostMH>();
    }

    public void Start(){
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
        Propertiesmanager = FindFirstObjectByType<PropertiesManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        shapeTool = FindFirstObjectByType<ShapeTool>();
        pannerscript = FindFirstObjectByType<PanScript>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        chambermanager = FindFirstObjectByType<ChambersManager>();
        dimtool = FindFirstObjectByType<DimensionTool>();
        Message = FindFirstObjectByType<MessagePromptScript>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        menuManager = FindFirstObjectByType<MenuManager>();
        helptext = FindFirstObjectByType<HelperTextScript>();
        textEditor = FindFirstObjectByType<TextEditorScript>();
        grid = FindFirstObjectByType<GridManager>();
        actionmanager = FindFirstObjectByType<ActionManager>();
        TextSelected.SetActive(false);
        Area.SetActive(false);
        // The primary line is added only if it is absent, so it is listed once in LineControllers.
        if (line != null && !LineControllers.Contains(line)){
            LineControllers.Add(line);
        }
        // Clicking on the pen canvas runs Deselect on every chamber subscribed this way.
        pencanvas.OnPenCanvasLeftClickEvent += Deselect;

        // An Aco item with no line creates its own line through the drain tool, unless it is being
        // opened: LoadLines gives it its saved line.
        if (gameObject.tag == "Aco" && line == null && !FindFirstObjectByType<SaveManager>().isLoading){
            Draintool.CreateLine(this);
        }

        // A chamber with no reference and no IL text starts with its label block hidden. ShowRefs
        // reveals it again on selection.
        if (ReferenceInputField.text == string.Empty && ILInputField.text == string.Empty){
            ReferenceText.gameObject.SetActive(false);
        }

        // Cached here so that SetShellOpacity can change the handle's alpha without a lookup on
        // every hover.
        RotateShell = RotatePrompt.GetComponent<Image>();
    }

    /// <summary>
    /// Deselect releases the pan script's interacting object and the object-select manager's
    /// selection if they still point at this chamber.
    /// </summary>
    private void OnDestroy() {
        Deselect();
    }


    /// <summary>
    /// Works only with the select tool. In dimension mode the click goes to the dimension tool. In
    /// line mode only a right click while a line is drawn has any effect. Otherwise the chamber
    /// becomes the selected chamber and the drain tool's current dot.
    /// </summary>
    public void ChamberSelect(){

        // These two are set before any tool check, so this object counts as the one under
        // interaction even when the select tool is off.
        pannerscript.InteractingObj = gameObject;

        objectSelectManager.Selected = gameObject;

        if (selectionManager.is_selecttool){

            if (dimtool.isDimensionTool){
                dimtool.AddDimension(gameObject);
            } else{

                // Other selected objects are cleared, except when an Aco item is clicked, which
                // leaves them selected.
                if (menuManager != null && gameObject.tag != "Aco"){
                    menuManager.DeselectObjectsExcept(gameObject);
                }

                if (!toolbar.linemode){
				    isSelected = true;

                    // The chamber is added to SelectedChambers only once, and the manager is then
                    // asked to drop every other selected chamber.
                    if (!chambermanager.SelectedChambers.Contains(gameObject)){
                        chambermanager.SelectedChambers.Add(gameObject);
                    }

                    chambermanager.RemoveOtherSelected(gameObject);
                    Draintool.currentindex = index;
                    Draintool.currentDot = gameObject;

                    toolbar.ExitMenu();

                    // A right click that selects also opens the properties panel. The rotate
                    // handle stays hidden then, because the check below tests whether the right
                    // button is held.
                    if (Input.GetMouseButtonDown(1)){
                        Propertiesmanager.InitChamberProperties(gameObject);
                    }

                    helptext.AddHelpText(new KeyValuePair<Sprite, string>[]{
                    new KeyValuePair<Sprite, string>(helptext.DeleteKey, "[Delete]")});
                    
                    if (RotatePrompt != null && !Input.GetMouseButton(1)){
                        EnableRotate();
                    }

                    // ShowRefs reveals and focuses the label fields, and ShowSelected tints the
                    // button.
                    ShowRefs();
                    ShowSelected();
                }
                else{
                    // In line mode a right click on a chamber while a line is drawn finishes that
                    // line, opens this chamber's properties and shows an exit prompt.
                    if (Input.GetMouseButtonDown(1) && Draintool != null && Draintool.CurrentLine != null && Propertiesmanager != null){
                        Draintool.EndCurrentLine();
                        Propertiesmanager.InitChamberProperties(gameObject);
                        Message.SendPrompt("Exited Edit Mode", false);
                    }
                }
            }
            
        }
    }

    /// <summary>
    /// Can be called when the chamber is not selected: it still closes the text editor tab and
    /// releases the pan script, then returns before touching any selection visuals.
    /// </summary>
    public void Deselect(){

        // Unity overloads the equality operator, so a destroyed component compares equal to null
        // and this test can be made on this itself.
        if (this == null)
        {
            return; // Exit early if the object is already destroyed
        }

        textEditor.CloseTab();

        if (pannerscript.InteractingObj == gameObject){
            pannerscript.InteractingObj = null;
        }
        
        if (!isSelected){
            return;
        }

        if (Borders != null){
            Borders.SetActive(false);
        }

        if (objectSelectManager != null && objectSelectManager.Selected == gameObject){
            objectSelectManager.Selected = null;
        }
        
        Draintool.ChamberIsSelect = false;
		toolbar.ExitMenu();

        isSelected = false;
        ChamberHovering = false;
        Draintool.ChamberHovering = false;

        // An Aco item is a child of a drain, and the parent's DrainScript is deselected along with
        // it. A parent without a DrainScript is skipped by the null-conditional call.
        if (gameObject.tag == "Aco"){
            DrainScript parentdrain = gameObject.transform.parent.GetComponent<DrainScript>();
            parentdrain?.Deselect();
        }

        HideRefs();
        StopSelected();
        helptext?.ClearHelpTexts();
        DisableRotate();
    }

    /// <summary>
    /// Returns at once in dimension mode or without the select tool. It sets help text for the
    /// current tool state, shows attach points on the larger fittings and marks the hover here and
    /// on the drain tool. It also starts the delayed prompt and, in line mode, offers this chamber
    /// as the attach target.
    /// </summary>
    public void ChamberHover(){

        if (dimtool.isDimensionTool){
            return;
        }

        if (!selectionManager.is_selecttool){
            return;
        }
        // Help text and attach points appear only when no line is being drawn, line mode is off
        // and the item is not an Aco.
        if (Draintool.Drawing == false && toolbar.linemode == false && gameObject.tag != "Aco"){

            if (!isdragging){

                // A selected chamber that is the current dot offers Delete only. Any other chamber
                // offers select, move and properties.
                if (gameObject == Draintool.currentDot && isSelected){
                    helptext.AddHelpText(new KeyValuePair<Sprite, string>[]{
                        new KeyValuePair<Sprite, string>(helptext.DeleteKey, "[Delete]")});
                } else{
                    helptext.AddHelpText(new KeyValuePair<Sprite, string>[]{
                        new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Select] / [Move]"),
                        new KeyValuePair<Sprite, string>(helptext.RightMouseButton, "[Properties]")});
                }
            }

            if (HydroBrake_Style || Soakaway_Style || SepticTank_Style || Interceptor_Style){
                if (AttachPointA != null){
                    AttachPointA.GetComponent<Image>().enabled = true;
                }
                // Point B is shown only for HydroBrake and Interceptor.
                if ((HydroBrake_Style || Interceptor_Style) && AttachPointB != null){
                    AttachPointB.GetComponent<Image>().enabled = true;
                }
            }
        }
        // In line mode with no line in progress the hint is Shift to combine. While a line other
        // than this chamber's primary line is drawn, the hint is left click to attach.
        if (toolbar.linemode){
            if (Draintool.CurrentLine == null){
                helptext.AddHelpText(new KeyValuePair<Sprite, string>[]{
                    new KeyValuePair<Sprite, string>(helptext.Shift, "[Combine Chamber]")});
            } else if (Draintool.CurrentLine != line){
                helptext.AddHelpText(new KeyValuePair<Sprite, string>[]{   
                    new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Attach To Chamber]")});
            }

        }

        ChamberHovering = true;
	    Draintool.ChamberHovering = true;

        // InitChamberPrompts waits before opening prompts, so the pointer merely crossing the
        // chamber opens nothing.
        if (!toolbar.linemode){
            if (!isdragging && !isSelected){
                StartCoroutine(InitChamberPrompts());
            }
        }
        

        // The ghost manhole preview is hidden over any chamber other than the current dot, and
        // ChamberHoverExit shows it again.
        if (toolbar.linemode){
            Draintool.ChamberToAttach = gameObject;

            if (gameObject != Draintool.currentDot){
                ghostMHScript.Hide();
                ghostMHScript.GhostMH_.SetActive(false);
            }
        }

        // While drawing, a chamber not yet on the current line switches the cursor to add mode. A
        // septic tank or soakaway also sets isChamberPointBranch.
        if (Draintool.Drawing){
            if (!Draintool.CurrentLine.dots.Contains(this)){
                cursorManager.AddMode();

            
                if (!Draintool.isChamberPointBranch){
                    if (SepticTank_Style || Soakaway_Style){
                        Draintool.isChamberPointBranch = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Undoes ChamberHover. It clears both hover flags and restores the cursor while drawing. In
    /// line mode it brings back the ghost preview and the placing help text. Otherwise it clears
    /// the help text, unless the pen canvas is hovered, in which case the canvas sets its own.
    /// </summary>
    public void ChamberHoverExit(){
        Draintool.ChamberHovering = false;
        ChamberHovering = false;
        if (Draintool.Drawing){
            cursorManager.Default();
         }
        // An FMH square gets its sprite set again from the style manager when the pointer leaves.
        if (FMH_Square_Style){
            Chamber.GetComponent<Image>().sprite = CSM.FMH_Square;
        }
        if (toolbar.linemode) {
            ghostMHScript.Show();
            ghostMHScript.GhostMH_.SetActive(true);
            if (Draintool.CurrentLine != line){
                helptext.ClearHelpTexts();
                 helptext.AddHelpText(new KeyValuePair<Sprite, string>[]{
                            new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Place]"),
                            new KeyValuePair<Sprite, string>(helptext.RightMouseButton, "[Add Bend]"),
                            new KeyValuePair<Sprite, string>(helptext.RotateKey, "[Rotate]"),
                            new KeyValuePair<Sprite, string>(helptext.EnterKey, "[Finish Line]")});
            }
        } else {
            if (!isSelected && !dimtool.isDimensionTool && !isdragging){
                if (!pencanvas.ishovering){
                    helptext.ClearHelpTexts();
                } else {
                    pencanvas.SetHelpTexts();
                }
            }

            // Outside line mode, leaving a septic tank or soakaway keeps isChamberPointBranch set,
            // while leaving any other style clears it.
            if (Draintool.isChamberPointBranch){
                if (!SepticTank_Style &&  !Soakaway_Style){
                    Draintool.isChamberPointBranch = false;
                }
            }
        }
    }

    /// <summary>
    /// Makes the label block visible and both fields editable, and chooses which placeholders show.
    /// The IL placeholder shows when both fields are empty, or when the reference has text and the
    /// IL field is focused. The reference placeholder shows whenever its own text is empty. The
    /// reference field is focused one frame later.
    /// </summary>
    public void ShowRefs(){
        bool inputsEmpty = string.IsNullOrEmpty(ReferenceInputField.text);
        bool ILEmpty = string.IsNullOrEmpty(ILInputField.text);

        // Determine which prompt needs to be shown
        if (inputsEmpty && ILEmpty){
            // Both are empty, default to showing ILInputField prompt
            ILInputField.placeholder.gameObject.SetActive(true);
        } else if (!inputsEmpty && ILInputField.isFocused){
            // ReferenceInputField has content and ILInputField is focused, show ILInputField prompt
            ILInputField.placeholder.gameObject.SetActive(true);
        } else{
            ILInputField.placeholder.gameObject.SetActive(false);
        }

        // Show the reference input field prompt
        ReferenceInputField.placeholder.gameObject.SetActive(inputsEmpty);
        // Ensure the base text is visible
        ReferenceText.gameObject.SetActive(true);

        // Set interactable state for both input fields
        ReferenceInputField.interactable = true;
        ILInputField.interactable = true;

        if (ReferenceText.gameObject.activeSelf){
            StartCoroutine(ActivateInputFieldDelayed(ReferenceInputField));
        }
    }

    /// <summary>
    /// Reverses ShowRefs but keeps filled fields: an empty field becomes non-interactive, and the
    /// block hides only when both are empty. Example: reference "MH1" with an empty IL leaves the
    /// block visible, the reference field editable and the IL field locked.
    /// </summary>
    public void HideRefs(){
        bool inputsEmpty = string.IsNullOrEmpty(ReferenceInputField.text);
        bool ILEmpty= string.IsNullOrEmpty(ILInputField.text);


        if (inputsEmpty){   
            ReferenceInputField.interactable = false;
            if (ILEmpty) {
                ReferenceText.gameObject.SetActive(false);
            }
        }

        if (ILEmpty) {
            ILInputField.interactable = false;
        }
        ReferenceInputField.placeholder.gameObject.SetActive(false);
        ILInputField.placeholder.gameObject.SetActive(false);
    }

    private IEnumerator ActivateInputFieldDelayed(TMP_InputField inputField){
        yield return null; // Wait for one frame to ensure the GameObject is active
        inputField.ActivateInputField();
    }

    /// <summary>
    /// Replaces the primary line only; LineControllers is not updated here.
    /// </summary>
    public void SetLine(lineController line){
        this.line = line;
    }

    /// <summary>
    /// ishighlighted records the tint, so StopSelected restores the colour only after a highlight.
    /// </summary>
    public void ShowSelected(){
        ishighlighted = true;
        var button = Chamber.GetComponent<Button>();
        var colors = button.colors;
        colors.normalColor = ChamberSelectedColor;   
        button.colors = colors;
    }

    private bool ishighlighted = false;

    /// <summary>
    /// Blind chambers, bends and the none style return to fully transparent; every other kind
    /// returns to ChamberColor.
    /// </summary>
    public void StopSelected()
    {
        if (ishighlighted){
            var button = Chamber.GetComponent<Button>();
            var colors = button.colors;

            if (ChamberBlind  || isBend || none_style){
                Color transparent = new Color(0, 0, 0, 0);

                colors.normalColor = transparent;
            }
            else{
                colors.normalColor = ChamberColor;

            }

            button.colors = colors;
            ishighlighted = false;
        }
    }
    
    /// <summary>
    /// Detaches this chamber from every line, destroys the lines that are left too short, then
    /// destroys this object. A line with more than two dots only loses this dot. A line with two or
    /// fewer dots depends on its kind: an ordinary line is detached from all its dots and
    /// destroyed, while a blind line loses this dot and, if it had two, its other dot is deleted
    /// too.
    /// </summary>
    public void DeleteChamber(bool isAction = false)
    {
        // Deselect runs first, so the shared services drop their references to this chamber before
        // it goes.
        Deselect();
         // Reset hover states that might linger
        if (Draintool.ChamberHovering || Draintool.isoverlayhover){
            Draintool.ChamberHovering = false;
            Draintool.isoverlayhover = false;
        }

        // The null-conditional call lets deletion go on even when no toolbar was found.
        toolbar?.ExitMenu();

        List<lineController> linesToDestroy = new List<lineController>();

        // The loop walks a copy, because detaching a line from its dots also removes it from this
        // chamber's own LineControllers while iterating.
        foreach (lineController line in new List<lineController>(LineControllers))
        {
            if (line != null && line.dots != null)
            {
                int dotsCount = line.dots.Count;

                if (dotsCount > 2){
                    UnassignDot(line, this);
                }
                else{
                    if (!line.blindline){
                        foreach (var dot in line.dots){
                            if (dot != null){
                                // Each dot loses the line from its list and, where it was that
                                // dot's primary line, its primary reference as well.
                                dot.LineControllers.Remove(line);
                                if (dot.line == line){
                                    dot.line = null;
                                }
                            }
                        }

                        if (!linesToDestroy.Contains(line)){
                            linesToDestroy.Add(line);
                        }
                    }
                    else{
                        UnassignDot(line, this);

                        if (dotsCount == 2){
                            // After UnassignDot this index points at the dot that remains.
                            // Example: a blind line [A, B] deleting A leaves [B], and B is deleted
                            // through this same method.
                            line.dots[line.dots.Count - 1].DeleteChamber();
                            if (!linesToDestroy.Contains(line)){
                                linesToDestroy.Add(line);
                            }
                        }
                    }
                }
            }
        }

        // Destroy the lines after the loop completes
        foreach (lineController line in linesToDestroy){
            if (LineControllers.Contains(line)){
                LineControllers.Remove(line);
            }
            Destroy(line.gameObject);
            Debug.Log("Destroyed Line!");
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Removes the dot from the line and shrinks the line renderer by one point, so the point count
    /// drops with the dot count, then rebuilds the line's overlays. A blind dot leaving a blind
    /// line clears the line's blind flag. A dot that is not on the line changes nothing.
    /// </summary>
    private void UnassignDot(lineController line, ChamberProperties dot){
        if (line.dots.Contains(dot)){
            line.dots.Remove(dot);
            line.ThisLineRenderer.positionCount--;
            line.RebuildOverlays();

            if (dot.ChamberBlind && line.blindline){
                line.blindline = false;
            }
        }
    }


    /// <summary>
    /// Style methods follow one pattern: set the size, the sprite and an opaque black colour, clear
    /// the line's gully flag, call SetAllFalse, set this style's flag, call ResetReferenceFormat,
    /// then set a sewer type. SetAllFalse must come before the flag and before any drain tool type
    /// flag, because it clears both.
    /// </summary>
    public void SMH_Square(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        ChamberStyle.sprite = CSM.SMH_Square;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        SMH_Square_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Storm);
    }

    public void FMH_Square(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        ChamberStyle.sprite = CSM.FMH_Square;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        FMH_Square_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Foul);
    }

    public void SMH_Circle(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);
        ChamberStyle.sprite = CSM.SMH_Circle;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        SMH_Circle_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Storm);
    }

    

    /// <summary>
    /// A blind chamber keeps its current size; only the look and flags change.
    /// </summary>
    public void FMH_Circle(){
        if (!ChamberBlind){
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        }
        SetChamberColorWithHex("#000000",1);
        ChamberStyle.sprite = CSM.FMH_Circle;
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        FMH_Circle_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Foul);
    }

    public void FMH_Triangle(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        ChamberStyle.sprite = CSM.FMH_Triangle;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        FMH_Triangle_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Foul);
    }
    public void SMH_Triangle(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        ChamberStyle.sprite = CSM.SMH_Triangle;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        SMH_Triangle_Style = true;
        ResetReferenceFormat();
        SetSewerType(SewerType.Storm);
    }






    /// <summary>
    /// Inspection chamber styles use a 70 by 70 body instead of the manholes' 100 by 100.
    /// </summary>
    public void SIC_Square(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(70, 70);
        ChamberStyle.sprite = CSM.SIC_Square;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        SIC_Square_Style = true;
        ResetReferenceFormat();
        SetSewerType(SewerType.Storm);

    }

    public void FIC_Square(){


        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(70, 70);
        ChamberStyle.sprite = CSM.FIC_Square;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        FIC_Square_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Foul);
    }

    public void SIC_Circle(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(70, 70);
        ChamberStyle.sprite = CSM.SIC_Circle;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        SIC_Circle_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Storm);
    }

    public void FIC_Circle(){
        if (!ChamberBlind){
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(70, 70);
        }
        ChamberStyle.sprite = CSM.FIC_Circle;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        FIC_Circle_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Foul);
    }

    /// <summary>
    /// The attach points sit at plus and minus 52.5, half of the 105 width, so they land on the
    /// short ends of the body.
    /// </summary>
    public void FIC_Rect(){
        if (!ChamberBlind){
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(105, 70);
        }
        SetChamberColorWithHex("#000000",1);
        ChamberStyle.sprite = CSM.FIC_Rect;
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        
        if (AttachPointA != null && AttachPointB != null){
            AttachPointA.SetActive(true);
            AttachPointB.SetActive(true);
            float distance = 52.5f;
            Vector3 posA = new Vector3(-distance, 0.0f, 0.0f);
            Vector3 posB = new Vector3(distance, 0.0f, 0.0f);
            AttachPointA.transform.localPosition = posA;
            AttachPointB.transform.localPosition = posB;
        }
        FIC_Rect_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Foul);
    }

    public void SIC_Rect(){
        if (!ChamberBlind){
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(105, 70);
        }
        ChamberStyle.sprite = CSM.SIC_Rect;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        
        if (AttachPointA != null && AttachPointB != null){
            AttachPointA.SetActive(true);
            AttachPointB.SetActive(true);
            float distance = 52.5f;
            Vector3 posA = new Vector3(-distance, 0.0f, 0.0f);
            Vector3 posB = new Vector3(distance, 0.0f, 0.0f);
            AttachPointA.transform.localPosition = posA;
            AttachPointB.transform.localPosition = posB;
        }
        SIC_Rect_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Storm);
    }


    /// <summary>
    /// This is the only style that marks its line as a gully line. It puts "G" into an empty
    /// reference at font 50, offset to the upper left. ResetReferenceFormat, which the other styles
    /// call, removes exactly that "G" again.
    /// </summary>
    public void gully(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        SetChamberColorWithHex("#000000",1);
        isLastMH = false;

        if (line != null){
            line.isgullyline = true;
        }
        ChamberStyle.sprite = CSM.Gully;
        SetAllFalse();
        gully_style = true;
        Draintool.isgully = true;
        if (ReferenceInputField.text == string.Empty){
            ReferenceInputField.text = "G";
            ReferenceText.transform.localPosition = new Vector3(-60, 60, 0);
            ReferenceInputField.textComponent.fontSize = 50;
        }

        SetSewerType(SewerType.Storm);
    }

    /// <summary>
    /// Points the drain tool at this outfall as the branched chamber and the dot to continue from,
    /// with ContinueLine set. The body is 300 by 300, and for an empty reference the label moves to
    /// 250 above at font 100.
    /// </summary>
    public void Outfall(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 300);
        SetChamberColorWithHex("#000000",1);
        SetAllFalse();
        outfall_style = true;
        Draintool.isOutfall = true;
        // The two flags set above and below are cleared again by the next SetAllFalse, so these
        // drain tool values are the ones that persist from this call.
        if (Draintool != null){
            Draintool.ContinueLine = true;
            Draintool.BranchedChamber = gameObject;
            Draintool.ContinueDot = gameObject;
        }
        if (line != null){
            line.isgullyline = false;
        }
        ResetReferenceFormat();
        if (ReferenceInputField.text == string.Empty){
            ReferenceText.transform.localPosition = new Vector3(0, 250, 0);
            ReferenceInputField.textComponent.fontSize = 100;
        }
        
        ChamberStyle.sprite = CSM.Outfall;

        SetSewerType(SewerType.Storm);
    }

    /// <summary>
    /// Drain tool type flags such as isRWP are set after SetAllFalse, which clears them through
    /// UncheckDrainBools.
    /// </summary>
    public void RWP(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        ChamberStyle.sprite = CSM.RWP;
        SetAllFalse();
        RWP_Style = true;
        Draintool.isRWP = true;
        ResetReferenceFormat();
        SetSewerType(SewerType.Storm);
    }

    public void Node(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        ChamberStyle.sprite = CSM.Node;
        SetAllFalse();

        Node_Style = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Foul);
    }

    public void SVP(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
        SetChamberColorWithHex("#000000",1);
        ChamberStyle.sprite = CSM.SVP;
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        SVP_Style = true;
        Draintool.isSVP = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Foul);
    }

    /// <summary>
    /// Point, SKStyle and WCStyle share Point_Style and the point sprite. This plain version sets
    /// no sewer type, so the earlier sewer flags stay.
    /// </summary>
    public void Point(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
        SetChamberColorWithHex("#000000",1);
        ChamberStyle.sprite = CSM.Point;
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        Point_Style = true;
        ResetReferenceFormat();
    }

    /// <summary>
    /// ResetReferenceFormat runs before the default label, so a leftover "G" is cleared and then
    /// replaced. A gully restyled this way reads "SK".
    /// </summary>
    public void SKStyle(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
        SetChamberColorWithHex("#000000",1);
        ChamberStyle.sprite = CSM.Point;
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        Point_Style = true;
        Draintool.isSK = true;
        ResetReferenceFormat();
        if (ReferenceInputField.text == string.Empty){
            ReferenceInputField.text = "SK";
            ReferenceText.transform.localPosition = new Vector3(80, 60, 0);
            ReferenceInputField.textComponent.fontSize = 60;
        }

        SetSewerType(SewerType.Foul);
    }
    /// <summary>
    /// The same as SKStyle except for the drain tool flag and the "WC" default label.
    /// </summary>
    public void WCStyle(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
        ChamberStyle.sprite = CSM.Point;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        Point_Style = true;
        Draintool.isWC = true;
        ResetReferenceFormat();
        if (ReferenceInputField.text == string.Empty){
            ReferenceInputField.text = "WC";
            ReferenceText.transform.localPosition = new Vector3(80, 60, 0);
            ReferenceInputField.textComponent.fontSize = 60;
        }

        SetSewerType(SewerType.Foul);
    }

    public void SinkGully(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
        SetChamberColorWithHex("#000000",1);
        ChamberStyle.sprite = CSM.SinkGully;
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        SinkGully_Style = true;
        Draintool.isSinkGully = true;
        ResetReferenceFormat();

        SetSewerType(SewerType.Foul);

    }

    /// <summary>
    /// The fitting is turned to follow the pipe. The first dot faces toward the next dot, the last
    /// dot faces away from the previous one, and a middle dot follows the direction from its
    /// previous dot to its next dot. A chamber on no line yet (as a drawing opens) keeps its
    /// rotation.
    /// </summary>
    public void HydroBrake(){
        // The rotation to the line sits inside the attach point block, so the fitting turns only
        // when both attach points are assigned.
        float size = 300f;
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(size,size);
        ChamberStyle.sprite = CSM.HydroBrake;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        if (AttachPointA != null && AttachPointB != null){
            AttachPointA.SetActive(true);
            AttachPointB.SetActive(true);
            AttachPointA.GetComponent<Image>().enabled = true;
            AttachPointB.GetComponent<Image>().enabled = true;
            // With size 300, distance is 150: A goes to x = -75 and B to x = 150.
            float distance = size / 2;
            Vector3 posA = new Vector3(-distance / 2, 0.0f, 0.0f);
            Vector3 posB = new Vector3(distance, 0.0f, 0.0f);
            AttachPointA.transform.localPosition = posA;
            AttachPointB.transform.localPosition = posB;

			// index is -1 when there is no line or this dot is not on it, and either case ends in
			// the warning below.
			int index = line != null ? line.dots.IndexOf(this) : -1;

			if (index != -1){
            
                if (index < line.dots.Count - 1){
                    // SignedAngle from the direction to the x axis, negated, gives the direction's
                    // own angle from the x axis. Example: next dot straight above gives -90,
                    // negated to 90 degrees.
                    if (index == 0){
                        Vector3 currentPosition = transform.localPosition;
                        Vector3 nextPosition = line.dots[index + 1].transform.localPosition;
                        Vector3 direction = nextPosition - currentPosition;
                        float angle = Vector3.SignedAngle(direction, Vector3.right, Vector3.forward);
                        float finalAngle = angle * -1;
                        Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                        Debug.Log(angle.ToString() + " degrees");
                        line.RebuildOverlays();
                    } else {
                        if (index == line.dots.Count - 1) {

                            Vector3 previousDotPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 currentDotPosition = transform.localPosition;

                            float angleToP1 = Vector3.SignedAngle(currentDotPosition - previousDotPosition, Vector3.right, Vector3.forward);
               
                            float finalAngle = angleToP1 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);

                            Debug.Log(angleToP1.ToString() + " degrees");

                            line.RebuildOverlays();
                        } else {

                            // A middle dot follows the chord between its neighbours. Example:
                            // previous at (0, 0) and next at (10, 10) give 45 degrees.
                            Vector3 previousPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 nextDotPosition = line.dots[index + 1].transform.localPosition;
                            
                            
                            float angleToP3 = Vector3.SignedAngle(nextDotPosition - previousPosition, Vector3.right, Vector3.forward);
                            

                            float finalAngle = angleToP3 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                            line.RebuildOverlays();
                        }
                    }
                } 
                else if (line != null && line.dots != null && line.dots[0].gameObject != gameObject && line.dots[index - 1] != null){
                            
                            Vector3 previousDotPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 currentDotPosition = transform.localPosition;

                            float angleToP1 = Vector3.SignedAngle(currentDotPosition - previousDotPosition, Vector3.right, Vector3.forward);
               
                            float finalAngle = angleToP1 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);

                            Debug.Log(angleToP1.ToString() + " degrees");

                            line.RebuildOverlays();
                } 
            } else {
				Debug.LogWarning("This dot is not in the line's list of dots.");
			}
        }

        

        // The flag is set only after SetAllFalse; the rotation above does not read it.
        HydroBrake_Style = true;


        ResetReferenceFormat();
        if (ReferenceInputField.text == string.Empty){
            ReferenceInputField.text = "HydroBrake";
            ReferenceText.transform.localPosition = new Vector3(0, 275, 0);
            ReferenceInputField.textComponent.fontSize = 100;
        }
        SetSewerType(SewerType.Storm);
    }

    /// <summary>
    /// Rotates to the line as HydroBrake does, with a 172 by 110 body and attach points at plus and
    /// minus 86, half the width. It sets no sewer type or default label and only moves the label
    /// for an empty reference.
    /// </summary>
    public void Interceptor(){
        float size = 172f;
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(size,110f);
        ChamberStyle.sprite = CSM.Interceptor;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        if (AttachPointA != null && AttachPointB != null){
            AttachPointA.SetActive(true);
            AttachPointB.SetActive(true);
            AttachPointA.GetComponent<Image>().enabled = true;
            AttachPointB.GetComponent<Image>().enabled = true;
            float distance = size / 2;
            Vector3 posA = new Vector3(-distance, 0.0f, 0.0f);
            Vector3 posB = new Vector3(distance, 0.0f, 0.0f);
            AttachPointA.transform.localPosition = posA;
            AttachPointB.transform.localPosition = posB;


			int index = line != null ? line.dots.IndexOf(this) : -1;

			if (index != -1){
            
                if (index < line.dots.Count - 1){
                    if (index == 0){
                        Vector3 currentPosition = transform.localPosition;
                        Vector3 nextPosition = line.dots[index + 1].transform.localPosition;
                        Vector3 direction = nextPosition - currentPosition;
                        // The sign is flipped in the same expression here, which gives the same
                        // result as the separate step in the other branches.
                        float angle = Vector3.SignedAngle(direction, Vector3.right, Vector3.forward) * -1;
                        Chamber.transform.rotation = Quaternion.Euler(0, 0, angle);
                        line.RebuildOverlays();
                    } else {
                        if (index == line.dots.Count - 1) {

                            Vector3 previousDotPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 currentDotPosition = transform.localPosition;

                            float angleToP1 = Vector3.SignedAngle(currentDotPosition - previousDotPosition, Vector3.right, Vector3.forward);
               
                            float finalAngle = angleToP1 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);

                            Debug.Log(angleToP1.ToString() + " degrees");

                            line.RebuildOverlays();
                        } else {

                            Vector3 previousPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 nextDotPosition = line.dots[index + 1].transform.localPosition;

                            
                            float angleToP3 = Vector3.SignedAngle(nextDotPosition - previousPosition, Vector3.right, Vector3.forward);

                            float finalAngle = angleToP3 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                            line.RebuildOverlays();
                        }
                    }
                } 
                else if (line != null && line.dots != null && line.dots[0].gameObject != gameObject && line.dots[index - 1] != null){
                            
                            Vector3 previousDotPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 currentDotPosition = transform.localPosition;

                            float angleToP1 = Vector3.SignedAngle(currentDotPosition - previousDotPosition, Vector3.right, Vector3.forward);
               
                            float finalAngle = angleToP1 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                            line.RebuildOverlays();
                } 
            } else {
				Debug.LogWarning("This dot is not in the line's list of dots.");
			}
        }

        

        Interceptor_Style = true;


        // An empty reference gets its label moved to 100 above at font 100, but no text is filled
        // in.
        ResetReferenceFormat();
        if (ReferenceInputField.text == string.Empty){
            ReferenceText.transform.localPosition = new Vector3(0, 100, 0);
            ReferenceInputField.textComponent.fontSize = 100;
        }
    }

    /// <summary>
    /// A 750 by 425 body with attach points at plus and minus 375, half the width. Only A's image
    /// is enabled here, as on hover for this style.
    /// </summary>
    public void SepticTank(){
        float size = 750f;
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(size,425f);
        ChamberStyle.sprite = CSM.SepticTank;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        if (AttachPointA != null && AttachPointB != null){
            AttachPointA.SetActive(true);
            AttachPointB.SetActive(true);

            float distance = size / 2;
            Vector3 posA = new Vector3(-distance, 0.0f, 0.0f);
            Vector3 posB = new Vector3(distance, 0.0f, 0.0f);
            AttachPointA.transform.localPosition = posA;
            AttachPointB.transform.localPosition = posB;

            AttachPointA.GetComponent<Image>().enabled = true;

            int index = line != null ? line.dots.IndexOf(this) : -1;

			if (index != -1){
            
                if (index < line.dots.Count - 1){
                    if (index == 0){
                        Vector3 currentPosition = transform.localPosition;
                        Vector3 nextPosition = line.dots[index + 1].transform.localPosition;
                        Vector3 direction = nextPosition - currentPosition;
                        float angle = Vector3.SignedAngle(direction, Vector3.right, Vector3.forward);
                        float finalAngle = angle * -1;
                        Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                        Debug.Log(angle.ToString() + " degrees");
                        line.RebuildOverlays();
                    } else {
                        if (index == line.dots.Count - 1) {

                            Vector3 previousDotPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 currentDotPosition = transform.localPosition;

                            float angleToP1 = Vector3.SignedAngle(currentDotPosition - previousDotPosition, Vector3.right, Vector3.forward);
               
                            float finalAngle = angleToP1 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);

                            Debug.Log(angleToP1.ToString() + " degrees");

                            line.RebuildOverlays();
                        } else {

                            Vector3 previousPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 nextDotPosition = line.dots[index + 1].transform.localPosition;

                            
                            float angleToP3 = Vector3.SignedAngle(nextDotPosition - previousPosition, Vector3.right, Vector3.forward);

                            float finalAngle = angleToP3 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);

                            line.RebuildOverlays();
                        }
                    }
                } 
                else if (line != null && line.dots != null && line.dots[0].gameObject != gameObject && line.dots[index - 1] != null){
                            
                            Vector3 previousDotPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 currentDotPosition = transform.localPosition;

                            float angleToP1 = Vector3.SignedAngle(currentDotPosition - previousDotPosition, Vector3.right, Vector3.forward);
               
                            float finalAngle = angleToP1 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                            line.RebuildOverlays();
                }
            } else {
				Debug.LogWarning("This dot is not in the line's list of dots.");
			}
        }

        

        SepticTank_Style = true;

        ResetReferenceFormat();
        if (ReferenceInputField.text == string.Empty){
            ReferenceInputField.text = "Septic Tank";
            ReferenceText.transform.localPosition = new Vector3(0, 350, 0);
            ReferenceInputField.textComponent.fontSize = 100;
        }
    }

    /// <summary>
    /// Identical in layout to SepticTank apart from the sprite, the default label and the Storm
    /// sewer type.
    /// </summary>
    public void Soakaway(){
        float size = 750f;
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(size,425f);
        ChamberStyle.sprite = CSM.Soakway;
        SetChamberColorWithHex("#000000",1);
        if (line != null){
            line.isgullyline = false;
        }
        SetAllFalse();
        if (AttachPointA != null && AttachPointB != null){
            AttachPointA.SetActive(true);
            AttachPointB.SetActive(true);
            float distance = size / 2;
            Vector3 posA = new Vector3(-distance, 0.0f, 0.0f);
            Vector3 posB = new Vector3(distance, 0.0f, 0.0f);
            AttachPointA.transform.localPosition = posA;
            AttachPointB.transform.localPosition = posB;
            AttachPointA.GetComponent<Image>().enabled = true;

            int index = line != null ? line.dots.IndexOf(this) : -1;

			if (index != -1){
            
                if (index < line.dots.Count - 1){
                    if (index == 0){
                        Vector3 currentPosition = transform.localPosition;
                        Vector3 nextPosition = line.dots[index + 1].transform.localPosition;
                        Vector3 direction = nextPosition - currentPosition;
                        float angle = Vector3.SignedAngle(direction, Vector3.right, Vector3.forward);
                        float finalAngle = angle * -1;
                        Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                        Debug.Log(angle.ToString() + " degrees");
                        line.RebuildOverlays();
                    } else {
                        if (index == line.dots.Count - 1) {

                            Vector3 previousDotPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 currentDotPosition = transform.localPosition;

                            float angleToP1 = Vector3.SignedAngle(currentDotPosition - previousDotPosition, Vector3.right, Vector3.forward);
               
                            float finalAngle = angleToP1 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);

                            Debug.Log(angleToP1.ToString() + " degrees");

                            line.RebuildOverlays();
                        } else {

                            Vector3 previousPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 nextDotPosition = line.dots[index + 1].transform.localPosition;

                            
                            float angleToP3 = Vector3.SignedAngle(nextDotPosition - previousPosition, Vector3.right, Vector3.forward);

                            float finalAngle = angleToP3 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);

                            line.RebuildOverlays();
                        }
                    }
                } 
                else if (line != null && line.dots != null && line.dots[0].gameObject != gameObject && line.dots[index - 1] != null){
                            
                            Vector3 previousDotPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 currentDotPosition = transform.localPosition;

                            float angleToP1 = Vector3.SignedAngle(currentDotPosition - previousDotPosition, Vector3.right, Vector3.forward);
               
                            float finalAngle = angleToP1 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                            line.RebuildOverlays();
                }
            } else {
				Debug.LogWarning("This dot is not in the line's list of dots.");
			}
        }

        

        Soakaway_Style = true;
        ResetReferenceFormat();
        if (ReferenceInputField.text == string.Empty){
            ReferenceInputField.text = "Soakaway";
            ReferenceText.transform.localPosition = new Vector3(0, 350, 0);
            ReferenceInputField.textComponent.fontSize = 100;
        }
        SetSewerType(SewerType.Storm);
    }

    /// <summary>
    /// Rotation runs whenever there is a line, not only when attach points exist. It adds a quarter
    /// turn because 90 is subtracted before the sign flip. Example: next dot straight above gives
    /// -90, which becomes -180 and then 180, where other fittings would turn to 90.
    /// </summary>
    public void RoddingEye(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
        ChamberStyle.sprite = CSM.RE;
        // Unlike every other style, the rodding eye is coloured dark grey rather than black, at
        // full alpha.
        SetChamberColorWithHex("#444444",1);

        if (line != null){
            line.isgullyline = false;

            int index = line.dots.IndexOf(this);
			if (index != -1){
            
                if (index < line.dots.Count - 1){
                    if (index == 0){
                        Vector3 currentPosition = transform.localPosition;
                        Vector3 nextPosition = line.dots[index + 1].transform.localPosition;
                        Vector3 direction = nextPosition - currentPosition;
                        float angle = Vector3.SignedAngle(direction, Vector3.right, Vector3.forward);
                        angle -= 90;
                        float finalAngle = angle * -1;
                        Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                        line.RebuildOverlays();
                    } else {
                        if (index == line.dots.Count - 1) {

                            Vector3 previousDotPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 currentDotPosition = transform.localPosition;

                            float angleToP1 = Vector3.SignedAngle(currentDotPosition - previousDotPosition, Vector3.right, Vector3.forward);
                            
                            angleToP1 -= 90;
                            float finalAngle = angleToP1 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);

                            Debug.Log(angleToP1.ToString() + " degrees");

                            line.RebuildOverlays();
                        } else {

                            Vector3 previousPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 nextDotPosition = line.dots[index + 1].transform.localPosition;

                            float angleToP3 = Vector3.SignedAngle(nextDotPosition - previousPosition, Vector3.right, Vector3.forward);
                            angleToP3 -= 90;
                            float finalAngle = angleToP3 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                            line.RebuildOverlays();
                        }
                    }
                } 
                else if (line != null && line.dots != null && line.dots[0].gameObject != gameObject && line.dots[index - 1] != null){
                            
                            Vector3 previousDotPosition = line.dots[index - 1].transform.localPosition;
                            Vector3 currentDotPosition = transform.localPosition;

                            float angleToP1 = Vector3.SignedAngle(currentDotPosition - previousDotPosition, Vector3.right, Vector3.forward);
                            
                            angleToP1 -= 90;
                            float finalAngle = angleToP1 * -1;

                            Chamber.transform.rotation = Quaternion.Euler(0, 0, finalAngle);
                            line.RebuildOverlays();
                }
            } else {
				Debug.LogWarning("This dot is not in the line's list of dots.");
			}
        }

        // SetAllFalse runs after the rotation here, so the overlay rebuild inside it sees the new
        // angle.
        SetAllFalse();
        RE_Style = true;

        ResetReferenceFormat();
        if (ReferenceInputField.text == string.Empty){
            ReferenceInputField.text = "RE";
            ReferenceText.transform.localPosition = new Vector3(80, 60, 0);
            ReferenceInputField.textComponent.fontSize = 60;
        }
    }

    /// <summary>
    /// An alpha of 0 makes the chamber button invisible, and the rotation resets to identity. No
    /// sewer type is set.
    /// </summary>
    public void NoneStyle(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
        Chamber.gameObject.transform.rotation = Quaternion.identity;
        ChamberStyle.sprite = CSM.Point;
        if (line != null){
            line.isgullyline = false;
        }
        SetChamberColorWithHex("#000000",0);
        SetAllFalse();
        none_style = true;
        ResetReferenceFormat();
    }

    /// <summary>
    /// Every style method must call this, so that exactly one style flag is left true. It also
    /// hides the attach points, resets the drain tool's type flags and rebuilds overlays. Any new
    /// style flag must be added here, in GetChamberType and in GetStyleName.
    /// </summary>
    void SetAllFalse(){
		SMH_Square_Style = false;
		FMH_Square_Style = false;
		SMH_Circle_Style = false;
		FMH_Circle_Style = false;

		FMH_Triangle_Style = false;
		SMH_Triangle_Style = false;

		SIC_Square_Style = false;
		FIC_Square_Style = false;
		SIC_Circle_Style = false;
		FIC_Circle_Style = false;
		SIC_Rect_Style = false;
		FIC_Rect_Style = false;

		gully_style = false;
		rect_open = false;
		outfall_style = false;
		RWP_Style = false;
		Node_Style = false;
		SVP_Style = false;
		SinkGully_Style = false;
        none_style = false;
        Point_Style = false;
        HydroBrake_Style = false;
        Interceptor_Style = false;
        SepticTank_Style = false;
        Soakaway_Style = false;
        RE_Style = false;

        // The points are hidden only when both are assigned. Styles with attach points activate
        // them again after this call.
        if (AttachPointA != null && AttachPointB != null){
            AttachPointA.gameObject.SetActive(false);
            AttachPointB.gameObject.SetActive(false);
        }

        // UncheckDrainBools clears the drain tool's type flags, which is why style methods set
        // isgully, isRWP and the like only after this call.
        Draintool.UncheckDrainBools();
        
        PopulateOverlays();
	}

    /// <summary>
    /// Undoes only the exact text "G" left by gully, moving the label back to (0, 150) at font 100.
    /// Any other text is left alone. Example: gully then FMH_Square clears "G", while SKStyle then
    /// gully keeps "SK", because gully labels only an empty field.
    /// </summary>
    void ResetReferenceFormat(){
        if (ReferenceInputField.text == "G"){
            ReferenceInputField.text = string.Empty;
            ReferenceText.transform.localPosition = new Vector3(0, 150, 0);
            ReferenceInputField.textComponent.fontSize = 100;
        }
    }

    /// <summary>
    /// Unlike the style methods, this sets no style flag and does not call SetAllFalse. It shrinks
    /// the body to 35 by 35, resets the rotation of both the chamber image and this object, and
    /// swaps in the whole ButtonColors block.
    /// </summary>
    public void DrainPointStlye(){
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(35, 35);
        Chamber.gameObject.transform.rotation = Quaternion.identity;
        ChamberStyle.sprite = DrainSprite;
        Chamber.GetComponent<Button>().colors = ButtonColors;
        gameObject.transform.rotation = Quaternion.Euler(Vector3.zero);

    }


    /// <summary>
    /// Position at drag start, recorded by Drag.
    /// </summary>
    private Vector3 PreviousPosition;
    /// <summary>
    /// Neighbour dot that a rect_open chamber faces while dragged. It is a field, so the last
    /// neighbour found is kept between frames.
    /// </summary>
    private GameObject prevdot;

    /// <summary>
    /// Starts a move. It marks dragging, claims the pan script, tells the drain tool a chamber is
    /// moving, deselects, hides the overlays on its lines and picks a snap mode. It then captures
    /// the dots inside this chamber so they move with it.
    /// </summary>
    public void Drag(){
        isdragging = true;
        PreviousPosition = gameObject.transform.localPosition;
        pannerscript.InteractingObj = gameObject;
        cursorManager.Move();
        Draintool.ChamberMoving = true;
        Deselect();
        ClearOverlays();

        // Small fittings (SVP, RWP, gully, sink gully, bends and the none style) use the square
        // snap mode, and all others use the default, which Drop restores.
        if (grid != null){
            if (SVP_Style){
                grid.SnapToSquareMode();
            } else if (RWP_Style){
                grid.SnapToSquareMode();
            } else if (gully_style){
                grid.SnapToSquareMode();
            } else if (SinkGully_Style){
                grid.SnapToSquareMode();
            } else if (isBend){
                grid.SnapToSquareMode();
            } else if (none_style){
                grid.SnapToSquareMode();
            } else {
                grid.DefaultSnapMode();
            }
        }

        if (textEditor != null){
            textEditor.CloseTab();
        }

        // Aco items never capture contained dots, so ChambersWithinData keeps whatever an earlier
        // drag left.
        if (gameObject.tag != "Aco"){
            GetAllDotsWithin();
        }
        helptext.ClearHelpTexts();
    }

    /// <summary>
    /// Ends a move. The colour goes back to ChamberColor except for transparent kinds and Aco
    /// items. Overlays rebuild after a short delay, snapping returns to default, and the captured
    /// dots are placed at their offsets one last time with their overlays rebuilt.
    /// </summary>
    public void Drop(){

        isdragging = false;
        Draintool.ChamberMoving = false;
        cursorManager.Default();

        if (pannerscript.InteractingObj == gameObject){
            pannerscript.InteractingObj = null;
        }

        if (!ChamberBlind && !isBend && !none_style && gameObject.tag != "Aco"){
            var button = Chamber.GetComponent<Button>();
            var colors = button.colors;
            colors.normalColor = ChamberColor;
            button.colors = colors;
        }
        
        // The overlays on this chamber's lines come back 0.1 seconds later, through
        // UpdateOverlays.
        StartCoroutine(UpdateOverlays());
        ReferenceInputField.DeactivateInputField();
        Borders.SetActive(false);

        if (textEditor != null){
            textEditor.CloseTab();
        }

        grid.DefaultSnapMode();
        MoveChambersWithin(true);
    }

    private IEnumerator UpdateOverlays(){
        yield return new WaitForSeconds(0.1f); // Adjust delay if necessary
        PopulateOverlays();
    }

    /// <summary>
    /// The bounds come from RectTransformUtility relative to this rect itself, so each child is
    /// turned into this rect's local space before the test. Each match stores its world offset and
    /// hides its overlays for the move. Point and none styles capture nothing, and every child of
    /// dotparent is read as a ChamberProperties.
    /// </summary>
    void GetAllDotsWithin(){
        if (none_style == false && Point_Style == false){
            if (Draintool != null){

                RectTransform rectTransform = GetComponent<RectTransform>();

                Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(rectTransform);

                Rect rect = new Rect(bounds.min.x, bounds.min.y, bounds.size.x, bounds.size.y);

                List<ChamberData> newChambersWithinData = new List<ChamberData>();

                foreach (Transform child in Draintool.dotparent.transform){
                    if (child.gameObject != this.gameObject){
                        Vector3 localPoint = rectTransform.InverseTransformPoint(child.position);

                        if (rect.Contains(new Vector2(localPoint.x, localPoint.y))){
                            Vector3 relativePosition = child.position - transform.position;
                            newChambersWithinData.Add(new ChamberData(child.gameObject, relativePosition));
                            
                            ChamberProperties properties = child.gameObject.GetComponent<ChamberProperties>();
                            properties.ClearOverlays();
                        }
                    }
                }

                ChambersWithinData = newChambersWithinData;
            }
        }
    }
    
    /// <summary>
    /// Uses the offsets captured at drag start, so contained dots keep their place relative to this
    /// chamber, and it skips destroyed or inactive ones. With Rebuildoverlays, as from Drop, their
    /// overlays come back and the arrow renderer's isCreate is reset.
    /// </summary>
    void MoveChambersWithin(bool Rebuildoverlays = false){
        if (!none_style && !Point_Style){
            foreach (var chamberData in ChambersWithinData){
                GameObject child = chamberData.chamberObject;

                if (child != null && child.activeSelf){
                    Vector3 relativePosition = chamberData.relativePosition;
                    child.transform.position = transform.position + relativePosition;
                    ChamberProperties properties = child.GetComponent<ChamberProperties>();

                    if (Rebuildoverlays){
                        properties.PopulateOverlays();
                        if (properties.line != null){
                            properties.line.arrowlinerenderer.isCreate = false;
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Clears the arrows and overlays on every line and deactivates their objects. PopulateOverlays
    /// does the reverse and runs on every style change and after drags and rotations.
    /// </summary>
    public void ClearOverlays(){
        if (LineControllers != null && LineControllers.Count > 0){
            foreach (lineController line in LineControllers){
                if (line != null){
                    line.arrowlinerenderer.ClearArrows();
                    line.arrowlinerenderer.gameObject.SetActive(false);
                    line.AddOverlaysScript.Clear();
                    line.AddOverlaysScript.gameObject.SetActive(false);
                }
            }
        }
    }
    
    public void PopulateOverlays(){
        if (LineControllers != null && LineControllers.Count > 0){
            foreach (lineController line in LineControllers){
                if (line != null){
                    line.arrowlinerenderer.UpdateArrows();
                    line.arrowlinerenderer.gameObject.SetActive(true);
                    line.AddOverlaysScript.UpdateOverlays();
                    line.AddOverlaysScript.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Later checks overwrite earlier ones, so with several flags set Combined wins over Storm and
    /// Storm over Foul, while Update's clean-up keeps Foul. With no flag set the result is an empty
    /// string.
    /// </summary>
    public string GetSewerType(){

		string type = "";

        if (ChamberFoul){
            type = "Foul";
        }

        if (ChamberStorm){
            type = "Storm";           
        }

        if (ChamberCombined){
            type = "Combined";           
        }

        return type;
    }

	/// <summary>
	/// Each later check overwrites the earlier ones, so with several flags set the last wins. Blind
	/// always takes priority. GetStyleName runs the other way and returns the first match, and it
	/// uses different names for some styles, such as "gully" here against "Gully", and "none"
	/// against "None".
	/// </summary>
	public string GetChamberType(){

        string chamberType = "";

		if (FMH_Circle_Style){
			chamberType = "FMH.Circle";
		}

        if (SMH_Circle_Style){
			chamberType = "SMH.Circle";
		}

        if (FMH_Square_Style){
			chamberType = "FMH.Square";
		}

        if (SMH_Square_Style){
			chamberType = "SMH.Square";
		}

        if (FMH_Triangle_Style){
			chamberType = "FMH.Triangle";
		}

        if (SMH_Triangle_Style){
			chamberType = "SMH.Triangle";
		}

        if (FIC_Circle_Style){
            chamberType = "FIC.Circle";           
        }

        if (SIC_Circle_Style){
            chamberType = "SIC.Circle";           
        }  

        if (FIC_Square_Style){
            chamberType = "FIC.Square";           
        }

        if (SIC_Square_Style){
            chamberType = "SIC.Square";           
        } 

        if (FIC_Rect_Style){
            chamberType = "FIC.Rect";           
        } 

        if (SIC_Rect_Style){
            chamberType = "SIC.Rect";           
        } 

        if (rect_open){
            chamberType = "RectOpen";           
        }

        if (gully_style){
            chamberType = "Gully";          
        }

        if (outfall_style){
            chamberType = "Outfall";
        }

        if (Node_Style){
            chamberType = "Node";           
        }

        if (RWP_Style){
            chamberType = "RWP";           
        }
        
        if (SVP_Style){
            chamberType = "SVP";           
        }

        if (Point_Style){
            chamberType = "Point";           
        }
        
        if (SinkGully_Style){
            chamberType = "SinkGully";           
        }

        if (HydroBrake_Style){
            chamberType = "HydroBrake";           
        }

        if (Interceptor_Style){
            chamberType = "Interceptor";           
        }

        if (SepticTank_Style){
            chamberType = "SepticTank";           
        }

        if (none_style){
            chamberType = "None";           
        }

        if (Soakaway_Style){
            chamberType = "Soakaway";           
        }

        if (RE_Style){
            chamberType = "RE";           
        }

        if (ChamberBlind){
           chamberType = "Blind";
        }

        return chamberType;
    }

    /// <summary>
    /// Waits 0.15 seconds and, only if the pointer is still over the chamber, makes it the drain
    /// tool's current dot and opens the toolbar's chamber prompts.
    /// </summary>
    private IEnumerator InitChamberPrompts(){
        yield return new WaitForSeconds(0.15f);
        if (ChamberHovering){
            Draintool.currentDot = gameObject;
            
            toolbar.ChamberPrompts(gameObject);
        }
    }

    /// <summary>
    /// For an Aco item the handle follows the parent's rotation. Otherwise the handle is six times
    /// the chamber width, clamped to 900 to 1500: width 100 gives 900, 172 gives 1032 and 750 gives
    /// 1500.
    /// </summary>
    public void EnableRotate(){
        RotatePrompt.SetActive(true);
        if (gameObject.tag == "Aco"){
            rotateArea.transform.rotation = Quaternion.Euler(0, 0, transform.parent.rotation.eulerAngles.z);
        } else {
            float size = gameObject.GetComponent<RectTransform>().sizeDelta.x * 6;
            size = Mathf.Clamp(size, 900, 1500);
            RotatePrompt.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
            rotateArea.transform.rotation = Quaternion.Euler(0,0,Chamber.transform.rotation.eulerAngles.z);

        }
    }

    public void DisableRotate(){
        RotatePrompt.SetActive(false);
    }

    /// <summary>
    /// Starts rotation; until RotateDrop, Update turns the chamber toward the mouse each frame,
    /// with the overlays hidden meanwhile.
    /// </summary>
    public void RotateDrag(){
        pannerscript.InteractingObj = gameObject;
        rotatedragging = true;
        RotatePrompt.GetComponent<Image>().enabled = true;
        ClearOverlays();
    }

    /// <summary>
    /// Ends rotation, releases the pan script if it still points here, hides the shell and rebuilds
    /// the overlays at the new angle.
    /// </summary>
    public void RotateDrop(){
        rotatedragging = false;
        if (pannerscript.InteractingObj == gameObject){
            pannerscript.InteractingObj = null;
        }
        RotatePrompt.GetComponent<Image>().enabled = false;
        PopulateOverlays();
        cursorManager.Default();

    }

    private bool rotatedragging = false;

    /// <summary>
    /// While hovered, the shell shows at half opacity, and it drops back to 0.2 on exit.
    /// </summary>
    public void RotateHover(){
        Draintool.ChamberHovering = true;
        SetShellOpacity(0.5f);
        helptext.AddHelpText(new KeyValuePair<Sprite, string>[]{
                                new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Rotate Drain]")});
    }

    public void RotateHoverExit(){
        // While the chamber itself is being dragged, leaving the handle changes nothing.
        if (!isdragging){
            Draintool.ChamberHovering = false;
            SetShellOpacity(0.2f);
            helptext.ClearHelpTexts();
            Message.ClearPrompt();
        }
            
        

    }

    private void SetShellOpacity(float opacity){
        Color color = RotateShell.color;
        color.a = opacity;
        RotateShell.color = color;
    }

    public void Update()
    {
        if (rotatedragging == true)
        {
            // The mouse is taken into world space at z 0 and measured from PivotPoint. Atan2 gives
            // the angle from +x, and subtracting 90 makes straight up read 0.
            Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePos.z = 0;  

            Vector3 direction = mousePos - PivotPoint.position;

            float angleRad = Mathf.Atan2(direction.y, direction.x);
            float angleDeg = angleRad * Mathf.Rad2Deg - 90;

            // The angle rounds to 15-degree steps, or 1-degree steps with Shift held. Example: a
            // mouse at 37 degrees gives -53, and -53 / 15 = -3.53 rounds to -4, so the result is
            // -60.
            float snapThreshold = 15f;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)){
                snapThreshold = 1;
            }

            float snappedAngle = Mathf.Round(angleDeg / snapThreshold) * snapThreshold;

            // The rotate button is held level while the area around it turns.
            rotateButton.transform.rotation = Quaternion.Euler(0, 0, 0);

            cursorManager.RotateCursor(snappedAngle);

            // An Aco item turns its parent and keeps its own rotation at zero. Other items turn
            // the rotate area and the chamber image, not this object.
            if (gameObject.tag == "Aco"){
                gameObject.transform.parent.rotation = Quaternion.Euler(new Vector3(0, 0, snappedAngle));
                string txt = Mathf.RoundToInt(snappedAngle).ToString() + "°";
                Message.SendPrompt(txt, true);
                gameObject.transform.rotation = Quaternion.Euler(Vector3.zero);
            } else {

                rotateArea.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, snappedAngle));
                Chamber.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, snappedAngle));
                string txt = Mathf.RoundToInt(snappedAngle).ToString() + "°";
                Message.SendPrompt(txt, true);
            }
        }

        if (isdragging == true){
            
            // An outfall faces away from its neighbour on the line, which is the previous dot, or
            // the next one when it is first. Example: a neighbour straight below gives atan2 of 90
            // degrees, minus 90, so 0.
            if (outfall_style){
                if (line != null && line.dots != null  && line.dots.Count > 1){
                    int index = line.dots.IndexOf(this);
                    GameObject prevdot;
                    if (gameObject != line.dots[0].gameObject){
                        prevdot = line.dots[index - 1].gameObject;
                    } else {
                        prevdot = line.dots[index + 1].gameObject;
                    }
                    Chamber.gameObject.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(gameObject.transform.localPosition.y - prevdot.gameObject.transform.localPosition.y, gameObject.transform.localPosition.x - prevdot.gameObject.transform.localPosition.x) * Mathf.Rad2Deg + -90);
                }
            }

            // rect_open uses the same angle. When it is first on its line, its neighbour comes
            // from the last line in LineControllers. With no neighbour found it rests at -90.
            if (rect_open){
                if (line != null && line.dots != null && line.dots.Count >= 1){
                    int index = line.dots.IndexOf(this);
                    if (gameObject != line.dots[0].gameObject){
                        prevdot = line.dots[index - 1].gameObject;
                    }
                    else{
                        lineController mainLine = LineControllers[LineControllers.Count - 1];
                        if (gameObject != mainLine.dots[0].gameObject)
                        {
                            prevdot = mainLine.dots[index + 1].gameObject;
                        }
                    }
                }
                if (prevdot != null){
                    Chamber.gameObject.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(gameObject.transform.localPosition.y - prevdot.gameObject.transform.localPosition.y, gameObject.transform.localPosition.x - prevdot.gameObject.transform.localPosition.x) * Mathf.Rad2Deg + -90);
                }
                else{
                    Chamber.gameObject.transform.rotation = Quaternion.Euler(0, 0, -90);
                }
            }
           // Contained dots follow every frame, while their overlays wait for Drop.
           MoveChambersWithin();
        }

        // A branched line ends at its first dot and any other line at its last. If every listed
        // line ends here, this is the last manhole. Example: two unbranched lines, one ending here
        // and one starting here, count 1 of 2, so the flag is false. Outfalls are never last, and
        // a dot with no primary line always is.
        if ( line != null){
            if (outfall_style == false){
                if (LineControllers.Count > 0 && LineControllers != null && gameObject.tag != "Aco"){
                    int endingLines = 0;
                    foreach (lineController line in LineControllers) {   
                        if (line != null){
                            if (line.isbranched){
                                if (line.dots != null && line.dots.Count >= 1){
                                    if (this == line.dots[0]) {
                                        endingLines ++;
                                    }
                                }
                            } else {
                                if (line.dots != null && line.dots.Count >= 1){
                                    if (this == line.dots[line.dots.Count - 1]) { 
                                        endingLines ++;
                                    }
                                }
                            }
                        }
                    }
                    if (endingLines == LineControllers.Count){
                        isLastMH = true;
                        IslastbfBlind = false;
                    } else {
                        isLastMH = false;
                    }
                }   
            } else if (isLastMH == true){
                isLastMH = false;
            }
        } else if (line == null){
            isLastMH = true;
        }

        // While the chamber is dragged with the select tool, the drain tool moves the dot each
        // frame and selection stays off.
        if (isdragging && selectionManager.is_selecttool){
            isSelected = false;
            Draintool.MoveDot(this);
        }

        if (isSelected == true){
            // Enter deselects the chamber and hides the chamber properties panel.
            if (Input.GetKeyDown(KeyCode.Return)){
                Deselect();
                Propertiesmanager.ChamberPropertiesUI.SetActive(false);
            }

            // Tab moves focus from one label field to the other.
            if (Input.GetKeyDown(KeyCode.Tab) && ReferenceInputField.isFocused){
                ILInputField.ActivateInputField();
                ReferenceInputField.DeactivateInputField();
            }

            if (Input.GetKeyDown(KeyCode.Tab) && ILInputField.isFocused){
                ReferenceInputField.ActivateInputField();
                ILInputField.DeactivateInputField();
            }

        }



        // Shape draw mode turns off raycasts on the chamber image, so clicks pass through to the
        // drawing surface instead of selecting the chamber.
        if (shapeTool.DrawMode){
            Chamber.gameObject.GetComponent<Image>().raycastTarget = false;
        } else {
            Chamber.gameObject.GetComponent<Image>().raycastTarget = true;
        }

        // Example: Foul and Combined both true leaves Foul only, and Storm with Combined leaves
        // Storm.
        if (ChamberFoul || ChamberStorm || ChamberCombined){
            if (ChamberFoul){
                ChamberStorm = false;
                ChamberCombined = false;
            }
            if (ChamberStorm){
                ChamberFoul = false;
                ChamberCombined = false;
            }
            if (ChamberCombined){
                ChamberFoul = false;
                ChamberStorm = false;
            }
        }
        
        // Delete works only on objects tagged "Chamber", so Aco items and other tags are not
        // deleted here.
        if (isSelected && Input.GetKeyDown(KeyCode.Delete) && gameObject.tag == "Chamber"){
            DeleteChamber(true);
            isSelected = false;
        }

    }

    /// <summary>
    /// ToHtmlStringRGB gives six hex digits without alpha, and a "#" is prefixed, so the opacity of
    /// the colour is lost.
    /// </summary>
    public string GetRefColourAsHex(){
        Color color = ReferenceInputField.textComponent.color;
        string hex =  ColorUtility.ToHtmlStringRGB(color);
        return "#" + hex;
    }

    public string GetILColourAsHex(){
        Color color = ILInputField.textComponent.color;
        string hex =  ColorUtility.ToHtmlStringRGB(color);
        return "#" + hex;
    }

    public void SetRefColourFromHex(string hexcode){
        // An unparsable code leaves the colour unchanged.
        if (ColorUtility.TryParseHtmlString(hexcode, out Color newColor)){
            ReferenceInputField.textComponent.color = newColor;
        }
    }

    public void SetILColourFromHex(string hexcode){
        if (ColorUtility.TryParseHtmlString(hexcode, out Color newColor)){
            ILInputField.textComponent.color = newColor;
        }
    }

    public bool IsRefBold(){
        // Each test reads one flag of the font style mask, so bold, italic and underline can be
        // true together.
        return ReferenceInputField.textComponent.fontStyle.HasFlag(FontStyles.Bold);
    }

    public bool IsILBold(){
        return ILInputField.textComponent.fontStyle.HasFlag(FontStyles.Bold);
    }

    public bool IsRefItalic(){
        return ReferenceInputField.textComponent.fontStyle.HasFlag(FontStyles.Italic); 
    }

    public bool IsILItalic(){
        return ILInputField.textComponent.fontStyle.HasFlag(FontStyles.Italic);
    }

    public bool IsRefUnderline(){
        return ReferenceInputField.textComponent.fontStyle.HasFlag(FontStyles.Underline);
    }

    public bool IsILUnderline(){
        return ILInputField.textComponent.fontStyle.HasFlag(FontStyles.Underline);
    }


    public bool isHighlight(){
        // Reports whether the highlight behind the reference label is shown.
        if (TextSelected.gameObject.activeSelf){
            return true;
        } else {
            return false;
        }
    }

    public string GethighlightColAsHex(){
        // The highlight colour is read from the Image on TextSelected, with its alpha dropped here
        // and read separately below.
        Color color = TextSelected.gameObject.GetComponent<Image>().color;
        string hex =  ColorUtility.ToHtmlStringRGB(color);
        return "#" + hex;
    }

    public float GetHighlightColOpacity(){
        Color color = TextSelected.gameObject.GetComponent<Image>().color;
        return color.a;
    }

    /// <summary>
    /// The highlight is shown at once and shown again by HighlightReference 0.5 seconds later. If
    /// parsing fails, it still shows, in its old colour.
    /// </summary>
    public void SetHighlightColFromHex(string hexColor){
        TextSelected.SetActive(true);
        StartCoroutine(HighlightReference());
        if (ColorUtility.TryParseHtmlString(hexColor, out Color newColor)){
            TextSelected.gameObject.GetComponent<Image>().color = newColor;
        } else {
            Debug.LogError("Failed to parse hex color: " + hexColor);
        }
    }

    private IEnumerator HighlightReference(){
        yield return new WaitForSeconds(0.5f);
        TextSelected.gameObject.SetActive(true);
    }

    /// <summary>
    /// A new System.Random is created on each call, seeded from a new Guid rather than the clock, so
    /// chambers created together within the same tick still get different codes.
    /// </summary>
    public string GenerateRandomString(){
        // There are 62 allowed characters, and each of the codelength positions is drawn
        // independently.
        char[] chars = new char[codelength];
        System.Random random = new System.Random(System.Guid.NewGuid().GetHashCode());
        string allowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        for (int i = 0; i < codelength; i++){
            chars[i] = allowedChars[random.Next(allowedChars.Length)];
        }

        return new string(chars);
    }

    /// <summary>
    /// Checks the flags in groups (MH, IC, then the others) and returns on the first one that is
    /// true, so the order decides the result when several are set. With none set it returns an
    /// empty string.
    /// </summary>
    public string GetStyleName(){
        // MH's
        if (SMH_Square_Style){
            return "SMH.Square";
        }
        if (FMH_Square_Style){
            return "FMH.Square";
        }
        if (SMH_Circle_Style){
            return "SMH.Circle";
        }
        if (FMH_Circle_Style){
            return "FMH.Circle";
        }
        if (SMH_Triangle_Style){
            return "SMH.Triangle";
        }
        if (FMH_Triangle_Style){
            return "FMH.Triangle";
        }

        // IC's
        if (SIC_Square_Style){
            return "SIC.Square";
        }
        if (FIC_Square_Style){
            return "FIC.Square";
        }
        if (SIC_Circle_Style){
            return "SIC.Circle";
        }
        if (FIC_Circle_Style){
            return "FIC.Circle";
        }
        if (FIC_Rect_Style){
            return "FIC.Rect";
        }
        if (SIC_Rect_Style){
            return "SIC.Rect";
        }

        // Others
        if (gully_style){
            return "gully";
        }
        if (rect_open){
            return "rect_open";
        }
        if (outfall_style){
            return "outfall";
        }
        if (RWP_Style){
            return "RWP";
        }
        if (Node_Style){
            return "Node";
        }
        if (SVP_Style){
            return "SVP";
        }
        if (Point_Style){
            return "Point";
        }
        if (SinkGully_Style){
            return "SinkGully";
        }
        if (HydroBrake_Style){
            return "HydroBrake";
        }
        if (Interceptor_Style){
            return "Interceptor";
        }
        if (SepticTank_Style){
            return "SepticTank";
        }
        if (Soakaway_Style){    
            return "Soakaway";
        }
        if (none_style){
            return "none";
        }

        return ""; // Return empty string if none of the conditions are met
    }

    /// <summary>
    /// Returns the zero vector when point A is unassigned; the position is local to the point's
    /// parent.
    /// </summary>
    public Vector3 GetAttachmentPointAPos(){

        Vector3 attpointA = new Vector3();

        if (AttachPointA != null){
            attpointA = AttachPointA.transform.localPosition;
        }
        return attpointA;
    }

    /// <summary>
    /// Mirrors point A's getter: the zero vector when point B is unassigned, otherwise its local
    /// position.
    /// </summary>
    public Vector3 GetAttachmentPointBPos(){

        Vector3 attpointB = new Vector3();

        if (AttachPointB != null){
            attpointB = AttachPointB.transform.localPosition;
        }
        return attpointB;
    }

    /// <summary>
    /// The alpha comes from the argument, not from the hex string. On success the colour becomes
    /// both the button's normal colour and ChamberColor. On failure only a log line is written and
    /// the colours stay.
    /// </summary>
    public void SetChamberColorWithHex(string hexcode, float alpha){
        var button = Chamber.GetComponent<Button>();
        var colors = button.colors;
        if (ColorUtility.TryParseHtmlString(hexcode, out Color newColor)){
            // Adjust the alpha value of the new color
            newColor.a = alpha;
            colors.normalColor = newColor;
            ChamberColor = newColor; // Update the ChamberColor field with the new color
        } else {
            Debug.Log("Failed To Parse: " + hexcode);
        }
        button.colors = colors;
    }


    /// <summary>
    /// Reads the button's normal colour, so during a highlight it returns ChamberSelectedColor.
    /// Alpha is dropped.
    /// </summary>
    public string GetChamberColorAsHexCode(){

        Color color = Chamber.GetComponent<Button>().colors.normalColor;
        string hex =  ColorUtility.ToHtmlStringRGB(color);
        return "#" + hex;
    }

    
    /// <summary>
    /// All three flags are cleared before one is set. The default branch runs only for a value
    /// outside the enum, such as a cast integer.
    /// </summary>
    public void SetSewerType(SewerType sewerType)
    {
        ChamberFoul = false;
        ChamberStorm = false;
        ChamberCombined = false;

        switch (sewerType)
        {
            case SewerType.Foul:
                ChamberFoul = true;
                break;
            case SewerType.Storm:
                ChamberStorm = true;
                break;
            case SewerType.Combined:
                ChamberCombined = true;
                break;
            default:
                Debug.LogWarning("Invalid sewer type specified: " + sewerType);
                break;
        }
    }

     /// <summary>
     /// Returns 0 when there is no line or the line has no dots, the same as for the first dot. It
     /// returns -1 when this dot is not on its line.
     /// </summary>
     public int GetIndexOnLine(){

        int index = 0;

        if (line != null){
            if(line.dots.Count > 0){
                index = line.dots.IndexOf(gameObject.GetComponent<ChamberProperties>());
            }
        }

        return index;
    }
}
