using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Public fields are assigned in the Inspector, while DrainageTool, PanScript, Toolbar,
/// TextEditorScript and HelperTextScript are looked up in Start, so the methods that use those
/// references expect Start to have run first.
/// </summary>
public class PropertiesManager : MonoBehaviour
{
    [Header("Properties Tabs")]
    public GameObject ChamberPropertiesUI;
    /// <summary>
    /// Panel opened by InitLineProperties and placed by CalculatePosition.
    /// </summary>
    public GameObject LineProperties;

    [Header("Chamber Properties")]
    public TMP_InputField ReferenceField;
    /// <summary>
    /// Mirrors the chamber's ILInputField; OnILFieldChange forwards edits in the same way as the
    /// reference field.
    /// </summary>
    public TMP_InputField ILField;

    [Header("Line Properties")]
    public TMP_InputField SizeField;
    public TMP_InputField MaterialField;
    public TMP_InputField LengthField;
    /// <summary>
    /// Shown only while SizeField holds text; hidden in Start and by OnSizeChange whenever the size
    /// is empty.
    /// </summary>
    public GameObject Symbol;
    public Button LineColorButton;
    public Button ChamberColorButton;
    /// <summary>
    /// Shared by line and chamber colour editing; linecolorMode and chamberColorMode decide which
    /// object a picked colour is applied to.
    /// </summary>
    public ColorSelector colorSelector;

    // UI Toggles
    public Toggle isArrowsToggle;
    /// <summary>
    /// Supplies currentDot, DefectParent, CurrentLine, LineSegment and the default Foul, Storm and
    /// Combined colours used below.
    /// </summary>
    DrainageTool draintool;
    TextEditorScript texteditor;



    /// <summary>
    /// Style buttons are matched to the chamber's style by GameObject name in GetCurrentFoulStyle,
    /// so a button's name must equal the string GetStyleName returns for it to be shown as the
    /// current style.
    /// </summary>
    [Header(" Foul Chamber Styles (Buttons)")]
    public List<Button> FoulStyles = new List<Button>();

    /// <summary>
    /// Matched by name in the same way in GetCurrentStormStyle; a button named "Soakaway" gets the
    /// same end-of-line check that "SepticTank" gets on the foul side.
    /// </summary>
    [Header(" Storm Chamber Styles (Buttons)")]
    public List<Button> StormStyles = new List<Button>();

    [Header("")]
    public GameObject CurrentChamber;
    /// <summary>
    /// Read by CloseLineProperties to unhighlight the overlay; InitLineProperties keeps the clicked
    /// overlay in tempOverlay.
    /// </summary>
    public GameObject CurrentOverlay;
    /// <summary>
    /// GameObject bound to the selected overlay (its BindedRef); the ReferenceScript found under it
    /// receives size, material and length edits.
    /// </summary>
    public GameObject CurrentLineSegment;
    PanScript Panner;
    Toolbar toolbar;
    public Color AvailableColor;
    public Color Disabled;
    public Button AddChamberBttn;
    public LineTypeScript linetypescript;
    /// <summary>
    /// Set true when the chamber panel opens and false when it is closed or its chamber deleted.
    /// </summary>
    public bool ishovering_Chamberproperties;
    
    HelperTextScript helptext;
    /// <summary>
    /// Set by ChangeLineColor and cleared by ChangeChamberColor and SetColor; while set, Update
    /// previews the picked colour on LineColorButton.
    /// </summary>
    bool linecolorMode;
    /// <summary>
    /// Set by ChangeChamberColor and cleared by ChangeLineColor, SetColor and CloseAll; while set,
    /// Update applies the picked colour to the chamber live.
    /// </summary>
    public bool chamberColorMode;
    /// <summary>
    /// Last committed colour; CloseAll compares the chamber's button colour with it and restores it
    /// when chamber colour mode is left without committing.
    /// </summary>
    Color currentColor;

    
    /// <summary>
    /// Line object that owns the selected overlay, taken as the overlay's grandparent; after a
    /// colour or type rebuild it is replaced with the new line.
    /// </summary>
    public GameObject Templine;
    /// <summary>
    /// Overlay of the segment being edited; colour and type rebuilds remove this segment, and
    /// FindReference points it at the new line's first overlay.
    /// </summary>
    public GameObject tempOverlay;
    /// <summary>
    /// Snapshot of the three line fields taken just before a segment rebuild, written onto the
    /// rebuilt segment's ReferenceScript by FindReference.
    /// </summary>
    [Header("")]
    public string size = "size";
    public string Material = "material";
    public string Length = "length";

    [Header("")]
    public GameObject DefectPrefab;
    /// <summary>
    /// Defect that follows the mouse along the line in Update until a click places it or Return
    /// destroys it.
    /// </summary>
    public GameObject CurrentDefect;
    /// <summary>
    /// Taken from draintool only when a line is selected; the value stays from earlier calls, so
    /// AddLineDefect can still spawn under the last parent without a current line.
    /// </summary>
    Transform DefectParent;
    /// <summary>
    /// Turns on the per-frame snapping in Update; cleared by PlaceDefect or by Return.
    /// </summary>
    public bool defectactive;
    /// <summary>
    /// Result of the last FindReference search, or null when no reference lay between the two dots.
    /// </summary>
    public GameObject currentReference;    
    /// <summary>
    /// Chambers at the two ends of the segment being rebuilt, found with FindNearByDotsByPoint at
    /// indices 0 and 1 and read again by FindReference after its wait.
    /// </summary>
    GameObject dot1;
    GameObject dot2;

    /// <summary>
    /// LineRenderer that the active defect snaps to, set from Templine in AddLineDefect.
    /// </summary>
    public LineRenderer Line;
    /// <summary>
    /// Start index of the line piece nearest the mouse, written by FindClosest; nearestPointIndex2
    /// is always this plus one.
    /// </summary>
    int nearestPointIndex1;
    int nearestPointIndex2;

    /// <summary>
    /// Tab buttons and content roots for the two style lists; the shown tab's button is made
    /// non-interactable and the other one interactable.
    /// </summary>
    [Header("Style Tabs")]

    public GameObject FoulButton;
    public GameObject StormButton;
    public GameObject FoulStyleContent;
    public GameObject StormStyleContent;

    /// <summary>
    /// The field listeners are added once here. Assigning new text to a TMP_InputField from code
    /// also raises onValueChanged, so the Init methods that fill the fields also run these
    /// handlers.
    /// </summary>
    public void Start()
    {
        // Hides the size symbol when the size field starts empty, matching the rule OnSizeChange
        // keeps afterwards.
        if (SizeField.text == string.Empty)
            Symbol.SetActive(false);

        // FindFirstObjectByType takes the first instance found, so each of these lookups relies on
        // one such component being in the scene.
        draintool = FindFirstObjectByType<DrainageTool>();
        Panner = FindFirstObjectByType<PanScript>();
        toolbar = FindFirstObjectByType<Toolbar>();
        texteditor = FindFirstObjectByType<TextEditorScript>();
        helptext = FindFirstObjectByType<HelperTextScript>();

        // Both panels start hidden; the chamber panel being inactive is what lets
        // InitChamberProperties position it on its first use.
        ChamberPropertiesUI.SetActive(false);
        ishovering_Chamberproperties = false;
        LineProperties.SetActive(false);

        ReferenceField.onValueChanged.AddListener(onRefFieldChange);
        ILField.onValueChanged.AddListener(OnILFieldChange);
        SizeField.onValueChanged.AddListener(OnSizeChange);
        MaterialField.onValueChanged.AddListener(OnMaterialChange);
        LengthField.onValueChanged.AddListener(OnLengthChange);
        // Both style lists start hidden, so the first FoulStyleTab or StormStyleTab call passes
        // its activeSelf check and switches tabs.
        FoulStyleContent.SetActive(false);
        StormStyleContent.SetActive(false);
    }
    /// <summary>
    /// Closes both panels; in chamber colour mode it first reverts the chamber to currentColor,
    /// dropping the live preview Update had applied.
    /// </summary>
    public void CloseAll()
    {

        if (chamberColorMode == true && CurrentChamber != null)
        {
            ChamberProperties chamber = CurrentChamber.gameObject.GetComponent<ChamberProperties>();
            ColorBlock colorBlock = chamber.Chamber.GetComponent<Button>().colors;

            // The colour is written back only when the preview left the button at a different
            // colour from the last committed one.
            if (colorBlock.normalColor != currentColor)
                SetChamberColor(chamber, currentColor);
            chamberColorMode = false;
        }
        CloseChamberProperties();
        CloseLineProperties();
    }

    /// <summary>
    /// Refreshes the DrainageTool, PanScript and Toolbar references; TextEditorScript and
    /// HelperTextScript keep the values found in Start.
    /// </summary>
    public void GetAllComponents()
    {
        draintool = FindFirstObjectByType<DrainageTool>();
        Panner = FindFirstObjectByType<PanScript>();
        toolbar = FindFirstObjectByType<Toolbar>();
    }

    public void CloseChamberProperties()
    {
        ishovering_Chamberproperties = false;
        // The colour selector is hidden only when a chamber is set; the panel itself is hidden in
        // either case.
        if (CurrentChamber != null)
        {
            if (colorSelector.gameObject.activeSelf == true)
                colorSelector.gameObject.SetActive(false);
        }

        ChamberPropertiesUI.SetActive(false);
    }
    public void CloseLineProperties()
    {

        if (CurrentOverlay != null)
        {
            // Ends the overlay highlight turned on by InitLineProperties before the panel is
            // hidden.
            CurrentOverlay.GetComponent<OverlayLine>().Unhighlight();
            if (colorSelector.gameObject.activeSelf == true)
                colorSelector.gameObject.SetActive(false);
        }
        LineProperties.SetActive(false);
    }


    /// <summary>
    /// Hides the panel and clears the chamber's selected flag before
    /// ChamberProperties.DeleteChamber(true) removes it.
    /// </summary>
    public void DeleteChamber()
    {

        if (CurrentChamber != null)
        {
            ishovering_Chamberproperties = false;
            ChamberPropertiesUI.SetActive(false);

            ChamberProperties chamberProp = CurrentChamber.GetComponent<ChamberProperties>();
            chamberProp.isSelected = false;
            chamberProp.DeleteChamber(true);
        }

    }

    /// <summary>
    /// Both Templine and tempOverlay must be set, which holds after InitLineProperties until a
    /// delete clears them.
    /// </summary>
    public void DeleteLine()
    {

        if (tempOverlay != null && Templine != null)
        {

            LineProperties.gameObject.SetActive(false);
            // lineController removes the segment represented by the overlay from its line.
            Templine.GetComponent<lineController>().RemoveLineSegment(tempOverlay.gameObject);
            // Clearing both references makes later line actions skip their work until another
            // overlay is selected.
            Templine = null;
            tempOverlay = null;
        }
    }


    //INITIALIZE PROPERTIES OFF SPECIFIC CHAMBER
    #region Chamber Properties

    public void InitChamberProperties(GameObject chamber)
    {
        // Hides the line panel and the colour selector so only the chamber panel is open.
        LineProperties.SetActive(false);
        colorSelector.gameObject.SetActive(false);
        // Update the UI position and set it active
        ishovering_Chamberproperties = true;
        // The panel is placed only when it is hidden; selecting another chamber while it is open
        // keeps it in place and just reloads the fields.
        if (ChamberPropertiesUI.activeSelf == false)
        {
            float screenWidth = Screen.width;    // Width of the screen
            float screenHeight = Screen.height;  // Height of the screen
            // Positions below are worked out in screen pixels from the chamber's world position,
            // with z dropped.
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(chamber.transform.position);  // Position of the chamber
            screenPosition.z = 0;

            // The horizontal gap grows as the zoom value falls: CurrentZoom 500 gives 100 + 500 ×
            // 0.16 = 180 px, 1000 gives 100 px, and 1500 gives 100 − 80 = 20 px.
            float peakingofffset = 100 + (1000 - Panner.CurrentZoom) * 0.16f;
            // Place the chamber's UI to the right if it fits on screen, otherwise to the left
            RectTransform chamberRect = chamber.GetComponent<RectTransform>();

            float chamberWidth = chamberRect.rect.width;
            float chamberPropertiesWidth = ChamberPropertiesUI.GetComponent<RectTransform>().rect.width;

            // Example with a 1920 px screen, chamber at x 1700, gap 180, chamber width 50 and
            // panel width 300: 1700 + 180 + 50 + 300 = 2230 overflows, and 1700 − 180 − 300 = 1220
            // is positive, so the panel goes left at x 1220.
            if (screenPosition.x + peakingofffset + chamberWidth + chamberPropertiesWidth > screenWidth)
            {
                if (screenPosition.x - peakingofffset - chamberPropertiesWidth > 0)
                {
                    screenPosition.x -= peakingofffset + chamberPropertiesWidth;
                }
                else
                {
                    // When the panel fits on neither side it is pinned to the gap distance from
                    // the screen's left edge.
                    screenPosition.x = peakingofffset;
                }
            }
            else
            {
                screenPosition.x += peakingofffset;
            }


            // With the vertical gap at 0, the panel is placed flush against the chamber
            // vertically.
            float peakingofffsetY = 0;

            // Adjust the position of the chamber's UI to the top/down if there's less than the screen height
            float chamberHeight = chamberRect.rect.height;
            float chamberPropertiesHeight = ChamberPropertiesUI.GetComponent<RectTransform>().rect.height;

            // Example on a 1080 px screen with a 400 px panel and 50 px chamber: y 800 is in the
            // top half and 800 − 400 = 400 > 0, so y becomes 400; y 300 gives 300 + 50 + 400 = 750
            // < 1080, so y becomes 350.
            if (screenPosition.y > screenHeight / 2)
            {
                if (screenPosition.y - peakingofffsetY - chamberPropertiesHeight > 0)
                {
                    screenPosition.y -= peakingofffsetY + chamberPropertiesHeight;
                }
                else
                {
                    screenPosition.y = peakingofffsetY;
                }
            }
            else if (screenPosition.y + peakingofffsetY + chamberHeight + chamberPropertiesHeight < screenHeight)
            {
                screenPosition.y += peakingofffsetY + chamberHeight;
            }
            else
            {
                // When the panel fits neither below nor above, it is pinned so its height ends at
                // the top of the screen.
                screenPosition.y = screenHeight - peakingofffsetY - chamberPropertiesHeight;
            }




            // The panel is activated before its position is set.
            ChamberPropertiesUI.SetActive(true);
            ChamberPropertiesUI.transform.position = screenPosition;


        }
        // Set before the fields are filled, since the tab and style methods called below read
        // CurrentChamber.
        CurrentChamber = chamber.gameObject;
        ChamberProperties prop = chamber.GetComponent<ChamberProperties>();
        // The text editor is pointed at the chamber's reference field only when that field already
        // holds text.
        if (prop.ReferenceInputField.text != string.Empty)
        {
            ReferenceField.text = prop.ReferenceInputField.text;
            texteditor.SendInputField(prop.ReferenceInputField);
        }
        else
            ReferenceField.text = string.Empty;

        if (prop.ILInputField.text != string.Empty)

            ILField.text = prop.ILInputField.text;
        else
            ILField.text = string.Empty;

        // A sewer type of exactly "Storm" opens the storm tab; any other value opens the foul tab.
        if (chamber != null)
        {
            if (prop.GetSewerType() == "Storm")
                StormStyleTab();
            else
                FoulStyleTab();

        }
        // Focus on the reference field is set 0.1 s later by a coroutine, not in this frame.
        StartCoroutine(ActivateRefInput());

        // The chamber's current colour becomes the panel swatch and currentColor, the point
        // CloseAll reverts to if a colour preview is abandoned.
        Color clr = CurrentChamber.GetComponent<ChamberProperties>().Chamber.GetComponent<Button>().colors.normalColor;
        ColorBlock colorBlock = ChamberColorButton.colors;
        colorBlock.normalColor = clr;
        ChamberColorButton.colors = colorBlock;
        currentColor = clr;

        prop.ShowSelected();
    }

    /// <summary>
    /// Waits 0.1 s after the panel opens before focusing the reference field.
    /// </summary>
    IEnumerator ActivateRefInput()
    {
        yield return new WaitForSeconds(0.1f);
        ReferenceField.ActivateInputField();

    }

    /// <summary>
    /// Writes the new reference into the chamber's own input field; a null chamber only logs a
    /// warning.
    /// </summary>
    public void Updatereference(string newref, GameObject chamber)
    {
        if (chamber != null)
        {
            ChamberProperties prop = chamber.GetComponent<ChamberProperties>();
            prop.ReferenceInputField.text = newref;

        }
        else
        {
            Debug.LogWarning("Chamber is null");
        }
    }

    /// <summary>
    /// Writes the new IL into the chamber's own ILInputField.
    /// </summary>
    public void UpdateIL(string newIL, GameObject chamber)
    {
        ChamberProperties prop = chamber.GetComponent<ChamberProperties>();
        prop.ILInputField.text = newIL;
    }

    /// <summary>
    /// Setting the field raises onRefFieldChange, which forwards the value to draintool.currentDot
    /// when one is set.
    /// </summary>
    public void UpdateReferenceField(string newref)
    {
        ReferenceField.text = newref;
    }
    /// <summary>
    /// Setting the field raises OnILFieldChange, which forwards the value in the same way.
    /// </summary>
    public void UpdateILField(string newIL)
    {
        ILField.text = newIL;
    }


    #endregion
    //INITIALIZE PROPERTIES OFF OVERLAY LINE

    #region Line Properties
    public void InitLineProperties(GameObject overlay)
    {
        // Closes the chamber panel and colour selector so only the line panel is open.
        ChamberPropertiesUI.SetActive(false);
        colorSelector.gameObject.SetActive(false);
        // Expects the overlay to sit two levels below the line object, whose transform is the
        // overlay's grandparent.
        Templine = overlay.transform.parent.parent.gameObject;
        tempOverlay = overlay;

        // The position depends only on the overlay's screen position and the panel's RectTransform
        // size, so it can be worked out before the panel is shown.
        Vector3 overlayPos = CalculatePosition(overlay);

        OverlayLine olLine = overlay.GetComponent<OverlayLine>();
        CurrentLineSegment = olLine.BindedRef.gameObject;

        // Highlight stays on until CloseLineProperties calls Unhighlight.
        olLine.SetHighlighted();

        LineProperties.SetActive(true);
        LineProperties.transform.position = overlayPos;

        // Fields are filled first; the colour button and line type preview then read the same
        // Templine.
        SetReferenceFields();
        SetupLineColorButton();
        ConfigureLineType();

    }

    /// <summary>
    /// Puts the panel beside the overlay, away from the nearer screen edge, clamped so its centre
    /// keeps half its size from the edges, then pushes it clear if it would still overlap.
    /// </summary>
    private Vector3 CalculatePosition(GameObject overlay)
    {
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        // Minimum gaps in pixels between the overlay and the panel centre, horizontally and
        // vertically.
        float minHorizontalOffset = 100f;
        float minVerticalOffset = 15f;

        // Convert overlay's position to screen position
        Vector3 overlayScreenPos = Camera.main.WorldToScreenPoint(overlay.transform.position);
        overlayScreenPos.z = 0;

        Vector3 adjustedPos = overlayScreenPos;

        // Half widths/heights of the LineProperties UI element in pixels
        float halfWidth = LineProperties.GetComponent<RectTransform>().rect.width / 2;
        // Half sizes give the clamp range: a 400 × 300 panel on a 1920 × 1080 screen keeps x in
        // [200, 1720] and y in [150, 930].
        float halfHeight = LineProperties.GetComponent<RectTransform>().rect.height / 2;

        // Determine placement for LP
        if (overlayScreenPos.x < screenWidth / 2)
        {
            // Overlay is on the left side of the screen, position LP to the right
            adjustedPos.x = Mathf.Clamp(overlayScreenPos.x + minHorizontalOffset, halfWidth, screenWidth - halfWidth);
        }
        else
        {
            // Overlay is on the right side of the screen, position LP to the left
            adjustedPos.x = Mathf.Clamp(overlayScreenPos.x - minHorizontalOffset, halfWidth, screenWidth - halfWidth);
        }

        // Determine vertical placement for LP
        if (overlayScreenPos.y < screenHeight / 2)
        {
            // Overlay is in the lower half of the screen, position LP above it
            adjustedPos.y = Mathf.Clamp(overlayScreenPos.y + minVerticalOffset, halfHeight, screenHeight - halfHeight);
        }
        else
        {
            // Overlay is in the upper half of the screen, position LP below it
            adjustedPos.y = Mathf.Clamp(overlayScreenPos.y - minVerticalOffset, halfHeight, screenHeight - halfHeight);
        }

        // Ensure LP doesn't cover the overlay
        if (Mathf.Abs(adjustedPos.x - overlayScreenPos.x)
            < (halfWidth + minHorizontalOffset))
        {
            // Example: overlay x 400 with halfWidth 200 is first placed at clamp(500) = 500; the
            // distance of 100 is below 300, so x moves right by 300 to 800.
            adjustedPos.x += overlayScreenPos.x < screenWidth / 2 ? (halfWidth + minHorizontalOffset) : -(halfWidth + minHorizontalOffset);
        }
        if (Mathf.Abs(adjustedPos.y - overlayScreenPos.y)
            < (halfHeight + minVerticalOffset))
        {
            // Example: overlay y 700 with halfHeight 150 is first placed at 685; the distance of
            // 15 is below 165, so y moves down by 165 to 520.
            adjustedPos.y += overlayScreenPos.y < screenHeight / 2 ? (halfHeight + minVerticalOffset) : -(halfHeight + minVerticalOffset);
        }
        return adjustedPos;
    }

    /// <summary>
    /// Copies the segment's size, material and length into the panel, turning null into an empty
    /// string.
    /// </summary>
    private void SetReferenceFields()
    {
        ReferenceScript referenceText = CurrentLineSegment.GetComponentInChildren<ReferenceScript>();

        // Each assignment raises its field's listener, which writes the same value back to the
        // ReferenceScript and, for size, sets whether Symbol is shown.
        SizeField.text = string.IsNullOrEmpty(referenceText.Size) ? string.Empty : referenceText.Size;
        MaterialField.text = string.IsNullOrEmpty(referenceText.Material) ? string.Empty : referenceText.Material;
        LengthField.text = string.IsNullOrEmpty(referenceText.Length) ? string.Empty : referenceText.Length;

        // Focus starts on the size field, the first field in the Tab cycle handled in Update.
        SizeField.ActivateInputField();
    }

    /// <summary>
    /// Builds the line swatch's ColorBlock from the line's start colour: normal at the colour's own
    /// alpha, highlighted at 0.8, pressed and selected at 1, disabled at 0.3.
    /// </summary>
    private void SetupLineColorButton()
    {
        if (Templine != null)
        {
            Color clr = Templine.GetComponent<LineRenderer>().startColor;
            ColorBlock colorBlock = LineColorButton.colors;

            colorBlock.normalColor = clr;

            clr.a = 0.8f;
            colorBlock.highlightedColor = clr;

            clr.a = 1f;
            colorBlock.pressedColor = clr;
            colorBlock.selectedColor = clr;

            clr.a = 0.3f;
            colorBlock.disabledColor = clr;

            LineColorButton.colors = colorBlock;
            currentColor = clr;

            lineController lc = Templine.GetComponent<lineController>();
            if (lc != null)
            {
                // SetIsOnWithoutNotify matches the toggle to the line's arrow state without
                // raising the toggle's onValueChanged event.
                isArrowsToggle.SetIsOnWithoutNotify(lc.arrowlinerenderer.isCreate);
                
            }

        }
    }
    /// <summary>
    /// Shows the selected line's colour and type in the line type picker, with its scroll list
    /// closed.
    /// </summary>
    void ConfigureLineType()
    {
        if (linetypescript != null)
        {
            if (Templine != null)
            {
                lineController lineController = Templine.GetComponent<lineController>();
                linetypescript.CurrentLineType.color = Templine.GetComponent<LineRenderer>().startColor;
                linetypescript.GetLineType(lineController);

                // The first ScrollRect under the picker is hidden so the list starts collapsed
                // each time a line is selected.
                ScrollRect scrollRect = linetypescript.GetComponentInChildren<ScrollRect>();
                if (scrollRect != null)
                {
                    scrollRect.gameObject.SetActive(false);
                }

            }
        }
    }

    /// <summary>
    /// Finds the first ReferenceScript under the selected segment, sets its size and has it refresh
    /// its labels.
    /// </summary>
    public void UpdateSizeReference(string size)
    {

        ReferenceScript referenceScript = CurrentLineSegment.GetComponentInChildren<ReferenceScript>();
        // GetComponentInChildren on the found component returns that same component, since Unity
        // checks the object itself before its children.
        referenceScript.GetComponentInChildren<ReferenceScript>().Size = size;
        referenceScript.UpdateReferences();

    }
    public void UpdateMaterialReference(string material)
    {

        ReferenceScript referenceScript = CurrentLineSegment.GetComponentInChildren<ReferenceScript>();
        referenceScript.GetComponentInChildren<ReferenceScript>().Material = material;
        referenceScript.UpdateReferences();
    }
    public void UpdateLengthReference(string length)
    {


        ReferenceScript referenceScript = CurrentLineSegment.GetComponentInChildren<ReferenceScript>();
        referenceScript.GetComponentInChildren<ReferenceScript>().Length = length;
        referenceScript.UpdateReferences();
    }


    /// <summary>
    /// Called for every change to the size field, whether typed or assigned by SetReferenceFields.
    /// </summary>
    private void OnSizeChange(string value)
    {
        SizeField.text = value;
        // An empty size hides Symbol; any other text shows it.
        if (value == string.Empty)
            Symbol.SetActive(false);
        else
            Symbol.SetActive(true);

        // Each keystroke is written straight onto the segment's ReferenceScript.
        UpdateSizeReference(value);
    }

    private void OnMaterialChange(string material)
    {
        MaterialField.text = material;
        UpdateMaterialReference(material);
    }

    private void OnLengthChange(string length)
    {
        LengthField.text = length;
        UpdateLengthReference(length);
    }


    /// <summary>
    /// Edits go to draintool.currentDot, and CurrentChamber is reassigned to that dot; without a
    /// current dot the text stays only in the panel field.
    /// </summary>
    private void onRefFieldChange(string value)
    {
        ReferenceField.text = value;
        if (draintool.currentDot != null)
        {
            CurrentChamber = draintool.currentDot;
            Updatereference(value, CurrentChamber.gameObject);

        }

    }
    /// <summary>
    /// Same routing as the reference field, for the IL value.
    /// </summary>
    private void OnILFieldChange(string value)
    {
        ILField.text = value;
        if (draintool.currentDot != null)
        {
            CurrentChamber = draintool.currentDot;
            UpdateIL(value, CurrentChamber.gameObject);
        }
    }

    #endregion

    //Functions

    #region Featured Options
    //DEFECT

    public void AddLineDefect()
    {
        // Hides the line panel, spawns a defect at the mouse and turns on defectactive so Update
        // slides it along the line until a click places it or Return cancels it.
        LineProperties.SetActive(false);
        if (Templine != null && tempOverlay != null)
        {
            Line = Templine.gameObject.GetComponent<LineRenderer>();
            // DefectParent comes from DrainageTool and is kept for later calls.
            DefectParent = draintool.DefectParent.transform;


        }
        if (DefectParent != null)
        {
            // The defect is spawned at the mouse position; Update snaps it onto the line from the
            // next frame.
            GameObject Defect = Instantiate(DefectPrefab, GetMousePosition(), Quaternion.identity, DefectParent.transform);
            CurrentDefect = Defect;
            DefectScript Defectprop = Defect.gameObject.GetComponent<DefectScript>();

            // The defect keeps a reference to the line it was placed on when it has a
            // DefectScript.
            if (Defectprop != null)
                Defectprop.Drainline = Line;
        }

        defectactive = true;
        // Toolbar enters edit focus here; Update calls EditFocusExit when the defect is placed or
        // cancelled.
        toolbar.EditFocus();
        //Helper text
        helptext.AddHelpText(
            new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Place Label]"),
            new KeyValuePair<Sprite, string>(helptext.EnterKey, "[Finish / Cancel]")
            );
    }

    /// <summary>
    /// Flips the arrow direction flag of the selected line and rebuilds its overlays so the change
    /// is drawn.
    /// </summary>
    public void ChangeLineDirection()
    {
        if (Templine != null)
        {
            
            if(Templine.GetComponent<lineController>() != null)
            {
                lineController lineController = Templine.GetComponent<lineController>();

                if (lineController.arrowlinerenderer.flipDirection == true)
                {
                    lineController.arrowlinerenderer.flipDirection = false;
                }
                else
                {
                    lineController.arrowlinerenderer.flipDirection = true;
                }

                // RebuildOverlays is called after the flag changes, so the overlays are rebuilt
                // with the new direction.
                lineController.RebuildOverlays();
            }
                

        }
    }

    /// <summary>
    /// Opens the picker beside the line panel with the line's current colour and enters line colour
    /// mode; Update previews on the swatch and SetColor commits once the picker closes.
    /// </summary>
    public void ChangeLineColor()
    {
        if (colorSelector != null && Templine != null)
        {
            colorSelector.OpenColorPicker(LineProperties.transform.position, Templine.gameObject.GetComponent<LineRenderer>().startColor);
            Color clr = Templine.GetComponent<LineRenderer>().startColor;
            ColorBlock colorBlock = LineColorButton.colors;
            

            colorBlock.normalColor = clr;

            clr.a = 0.8f;
            colorBlock.highlightedColor = clr;

            clr.a = 1f;
            colorBlock.pressedColor = clr;
            colorBlock.selectedColor = clr;

            clr.a = 0.3f;
            colorBlock.disabledColor = clr;

            LineColorButton.colors = colorBlock;

            // Only one colour mode is active at a time.
            chamberColorMode = false;
            linecolorMode = true;
        }

    }
    /// <summary>
    /// Opens the picker at the chamber's screen position with its current colour and enters chamber
    /// colour mode, in which Update recolours the chamber live.
    /// </summary>
    public void ChangeChamberColor()
    {
        if (colorSelector != null)
        {
            if (CurrentChamber != null)
            {
                ChamberProperties chamProps = CurrentChamber.GetComponent<ChamberProperties>();
                Button chamberButton = chamProps.Chamber.GetComponent<Button>();

                Vector3 screenPosition = Camera.main.WorldToScreenPoint(CurrentChamber.transform.position);
                screenPosition.z = 0;
                // StopSelected is called on the chamber before the picker opens.
                chamProps.StopSelected();
                colorSelector.OpenColorPicker(screenPosition, chamberButton.colors.normalColor);

                chamberColorMode = true;
                linecolorMode = false;
            }

        }
    }


    /// <summary>
    /// Commits the colour from the picker. In line mode the segment is removed and rebuilt between
    /// its two end dots in the new colour; in chamber mode the colour is set on the chamber. Both
    /// modes are cleared at the end.
    /// </summary>
    public void SetColor()
    {

        if (colorSelector != null)
        {
            if (linecolorMode == true)
            {
                if (tempOverlay != null && Templine != null)
                {
                    // The picked colour becomes currentColor and the line type preview colour.
                    Color clr = colorSelector.selectedCol;
                    currentColor = clr;
                    if (linetypescript != null)
                    {
                        linetypescript.CurrentLineType.color = clr;

                    }

                    lineController LC = Templine.GetComponent<lineController>();
                    // Field values are saved before the rebuild, since FindReference writes them
                    // onto the new segment's reference after its wait.
                    size = SizeField.text;
                    Material = MaterialField.text;
                    Length = LengthField.text;

                    if (LC != null)
                    {


                        // Point index 0 and 1 give the chambers at the two ends of the overlay's
                        // segment.
                        if (LC.FindNearByDotsByPoint(tempOverlay.gameObject, 0).gameObject != null)
                            dot1 = LC.FindNearByDotsByPoint(tempOverlay.gameObject, 0).GetComponent<ChamberProperties>().gameObject;
                        if (LC.FindNearByDotsByPoint(tempOverlay.gameObject, 1).gameObject != null)
                            dot2 = LC.FindNearByDotsByPoint(tempOverlay.gameObject, 1).GetComponent<ChamberProperties>().gameObject;


                        // The old segment is removed before the new one is created between the
                        // same two dots with the new colour.
                        LC.RemoveLineSegment(tempOverlay);

                        lineController newLC = draintool.LineSegment(dot1.gameObject.GetComponent<ChamberProperties>(), dot2.gameObject.GetComponent<ChamberProperties>(), clr);

                        // The arrow direction is copied from the old line so the rebuilt segment
                        // keeps its flow direction.
                        newLC.arrowlinerenderer.flipDirection = LC.arrowlinerenderer.flipDirection;


                        // Templine now refers to the new line, so later panel actions work on it.
                        Templine = newLC.gameObject;
                        Debug.Log("Created New Line Segment Between: " + dot1.gameObject.gameObject.name + " : " + dot2.gameObject.gameObject.name);
                        // FindReference is started but not awaited; overlays are rebuilt now and
                        // the reference fields are written 0.2 s later.
                        StartCoroutine(FindReference());

                        newLC.RebuildOverlays();
                    }
                }
            }
            //chamber button
            else
            {
                if (ChamberColorButton && CurrentChamber != null)
                {
                    Color clr = colorSelector.selectedCol;
                    currentColor = clr;
                    // Chamber mode applies the colour through SetChamberColor, which also stores
                    // it on ChamberColor.
                    SetChamberColor(CurrentChamber.GetComponent<ChamberProperties>(), clr);
                   
                }

            }
        }

        // Both flags are cleared whichever branch ran, so Update calls SetColor only once after
        // the picker closes.
        chamberColorMode = false;
        linecolorMode = false;
    }

    /// <summary>
    /// The wait of 0.2 s lets the rebuilt segment create its reference before it is searched for.
    /// It reads dot1, dot2 and the saved text fields, so these must not change during the wait.
    /// The still open panel then edits the rebuilt segment's reference and overlay.
    /// </summary>
    IEnumerator FindReference()
    {
        yield return new WaitForSeconds(0.2f);

        // The search runs through draintool.CurrentLine between the two saved dots.
        currentReference = draintool.CurrentLine.FindReferenceBetweenDots(dot1.gameObject, dot2.gameObject);
        if (currentReference != null)
        {
            CurrentLineSegment = currentReference;
            // The first overlay of that line becomes the overlay the panel edits.
            tempOverlay = draintool.CurrentLine.AddOverlaysScript.overlays[0];
            ReferenceScript referenceScript = currentReference.GetComponent<ReferenceScript>();
            if (referenceScript != null)
            {
                referenceScript.Size = size;
                referenceScript.Material = Material;
                referenceScript.Length = Length;
                referenceScript.UpdateReferences();
            }

        }

    }

    /// <summary>
    /// Starts the type change as a coroutine because it waits for the rebuilt segment's reference.
    /// </summary>
    public void ChangeLineSegmentType()
    {
        StartCoroutine(LineSegmentSequence());

    }

    /// <summary>
    /// Rebuilds the selected segment like SetColor but keeps its colour, waits for FindReference to
    /// finish, then applies the chosen line type to the new line and cleans up the old line's
    /// overlays later.
    /// </summary>
    public IEnumerator LineSegmentSequence()
    {
        if (Templine != null && tempOverlay != null && linetypescript != null)
        {
            lineController lc = Templine.GetComponent<lineController>();
            // The old line's colour is reused for the rebuilt segment.
            Color clr = lc.ThisLineRenderer.startColor;

            // Field values are saved before the rebuild, for FindReference to restore.
            size = SizeField.text;
            Material = MaterialField.text;
            Length = LengthField.text;

            if (lc != null)
            {
                if (lc.FindNearByDotsByPoint(tempOverlay.gameObject, 0).gameObject != null)
                    dot1 = lc.FindNearByDotsByPoint(tempOverlay.gameObject, 0).GetComponent<ChamberProperties>().gameObject;
                if (lc.FindNearByDotsByPoint(tempOverlay.gameObject, 1).gameObject != null)
                    dot2 = lc.FindNearByDotsByPoint(tempOverlay.gameObject, 1).GetComponent<ChamberProperties>().gameObject;

                // The old segment is removed before the new one is created between the same dots.
                lc.RemoveLineSegment(tempOverlay);

                lineController newLC = draintool.LineSegment(dot1.gameObject.GetComponent<ChamberProperties>(), dot2.gameObject.GetComponent<ChamberProperties>(), clr);

                // The new line takes the old line's arrow direction.
                if (lc.arrowlinerenderer.flipDirection == true)
                {
                    newLC.arrowlinerenderer.flipDirection = true;
                }
                else
                {
                    newLC.arrowlinerenderer.flipDirection = false;
                }

                Templine = newLC.gameObject;
                Debug.Log("Created New Line Segment Between: " + dot1.gameObject.gameObject.name + " : " + dot2.gameObject.gameObject.name);

                // Waiting for FindReference here means the line type is applied only after the
                // reference and overlay fields point at the new segment.
                yield return StartCoroutine(FindReference()); //Wait for Reference Script to find reference
                linetypescript.ChangeLineType(newLC);
                // Old overlay cleanup is delayed by one second and not awaited.
                StartCoroutine(CleanUpOverlays(lc));

                // Overlays are rebuilt right after the line type is applied.
                newLC.RebuildOverlays();
            }
        }
    }

    /// <summary>
    /// Waits one second, then clears leftover overlays on the old line controller.
    /// </summary>
    IEnumerator CleanUpOverlays(lineController lc)
    {
        yield return new WaitForSeconds(1f);
        lc.AddOverlaysScript.CleanUp();
        Debug.Log("CleanUp Overlays!");
    }



    /// <summary>
    /// Resets the selected line to the DrainageTool default for its sewer type and restyles the
    /// swatch to match. The three checks are separate, so if several flags are true the last one
    /// (Combined, then Storm, then Foul) decides the colour.
    /// </summary>
    public void SetDefaultLineCol()
    {
        if (Templine != null && colorSelector != null && draintool != null)
        {
            lineController lc = Templine.GetComponent<lineController>();
            // Foul lines take FoulColour on the line and on the swatch ColorBlock.
            if (lc.Foul == true)
            {

                lc.SetColor(draintool.FoulColour);
                Color clr = draintool.FoulColour;
                ColorBlock colorBlock = LineColorButton.colors;

                colorBlock.normalColor = clr;

                clr.a = 0.8f;
                colorBlock.highlightedColor = clr;

                clr.a = 1f;
                colorBlock.pressedColor = clr;
                colorBlock.selectedColor = clr;

                clr.a = 0.3f;
                colorBlock.disabledColor = clr;

                LineColorButton.colors = colorBlock;

            }
            // Storm lines take StormColour.
            if (lc.Storm == true)
            {

                lc.SetColor(draintool.StormColour);
                Color clr = draintool.StormColour;
                ColorBlock colorBlock = LineColorButton.colors;

                colorBlock.normalColor = clr;

                clr.a = 0.8f;
                colorBlock.highlightedColor = clr;

                clr.a = 1f;
                colorBlock.pressedColor = clr;
                colorBlock.selectedColor = clr;

                clr.a = 0.3f;
                colorBlock.disabledColor = clr;

                LineColorButton.colors = colorBlock;

            }
            // Combined lines take CombinedColour.
            if (lc.Combined == true)
            {

                lc.SetColor(draintool.CombinedColour);
                Color clr = draintool.CombinedColour;
                ColorBlock colorBlock = LineColorButton.colors;

                colorBlock.normalColor = clr;

                clr.a = 0.8f;
                colorBlock.highlightedColor = clr;

                clr.a = 1f;
                colorBlock.pressedColor = clr;
                colorBlock.selectedColor = clr;

                clr.a = 0.3f;
                colorBlock.disabledColor = clr;

                LineColorButton.colors = colorBlock;
            }
        }
    }
    /// <summary>
    /// Resets the selected chamber's button colour and the panel swatch to black by editing their
    /// ColorBlocks directly.
    /// </summary>
    public void SetDefaultChamberCol()
    {
        if (CurrentChamber != null)
        {
            Button chamberButton = CurrentChamber.GetComponent<ChamberProperties>().Chamber.GetComponent<Button>();


            ColorBlock chamberColors = chamberButton.colors;
            chamberColors.normalColor = Color.black;
            chamberButton.colors = chamberColors;


            ColorBlock colorBlock = ChamberColorButton.colors;
            colorBlock.normalColor = Color.black;
            ChamberColorButton.colors = colorBlock;


        }
    }

    /// <summary>
    /// Leaves the defect where Update last snapped it; clearing CurrentDefect and defectactive
    /// stops the snapping.
    /// </summary>
    public void PlaceDefect()
    {
        CurrentDefect = null;
        defectactive = false;
    }
    /// <summary>
    /// Applies the style named by type to the selected chamber, then reopens the chamber panel so
    /// the style buttons show the new current style. A string that matches no case changes no style
    /// but still re-enables the buttons, rebuilds overlays and refreshes the panel.
    /// </summary>
    public void ChangeStyle(string type)
    {
        if (CurrentChamber != null)
        {
            ChamberProperties chamberProp = CurrentChamber.gameObject.GetComponent<ChamberProperties>();


            // Each case is a separate check on the exact string; at most one can match, since the
            // names differ.
            if (type == "Foul_MH_Square")
            {
                chamberProp.FMH_Square();

            }
            if (type == "Storm_MH_Square")
            {
                chamberProp.SMH_Square();

            }

            if (type == "Foul_MH_Circle")
            {
                chamberProp.FMH_Circle();

            }
            if (type == "Storm_MH_Circle")
            {
                chamberProp.SMH_Circle();

            }

            if (type == "Foul_MH_Triangle")
            {
                chamberProp.FMH_Triangle();

            }
            if (type == "Storm_MH_Triangle")
            {
                chamberProp.SMH_Triangle();

            }

            if (type == "Foul_IC_Square")
            {
                chamberProp.FIC_Square();

            }
            if (type == "Storm_IC_Square")
            {
                chamberProp.SIC_Square();

            }

            if (type == "Foul_IC_Circle")
            {
                chamberProp.FIC_Circle();

            }
            if (type == "Storm_IC_Circle")
            {
                chamberProp.SIC_Circle();

            }
            if (type == "Foul_IC_Rect")
            {
                chamberProp.FIC_Rect();

            }
            if (type == "Storm_IC_Rect")
            {
                chamberProp.SIC_Rect();

            }


            if (type == "Node")
            {
                chamberProp.Node();

            }
            if (type == "Gully")
            {
                chamberProp.gully();

            }
            if (type == "RWP")
            {
                chamberProp.RWP();

            }
            if (type == "SVP")
            {
                chamberProp.SVP();

            }
            if (type == "Point")
            {
                chamberProp.Point();

            }
            if (type == "SK")
            {
                chamberProp.SKStyle();

            }
            if (type == "WC")
            {
                chamberProp.WCStyle();

            }
            if (type == "SinkGully")
            {
                chamberProp.SinkGully();

            }
            if (type == "Interceptor")
            {
                chamberProp.Interceptor();

            }
            if (type == "SepticTank")
            {
                chamberProp.SepticTank();

            }
            if (type == "HydroBrake")
            {
                chamberProp.HydroBrake();

            }
            if (type == "Soakaway")
            {
                chamberProp.Soakaway();

            }
            if (type == "RE")
            {
                chamberProp.RoddingEye();

            }
            if (type == "Outfall")
            {
                chamberProp.Outfall();

            }
            // "None" removes the chamber's style.
            if (type == "None")
            {
                chamberProp.NoneStyle();

            }

            // Every style button is re-enabled; the refresh through InitChamberProperties then
            // disables the one for the new current style.
            foreach (Button fstyle in FoulStyles)
            {
                if (fstyle != null)
                {
                    fstyle.interactable = true;
                }
            }
            foreach (Button sstyle in StormStyles)
            {
                if (sstyle != null)
                {
                    sstyle.interactable = true;
                }
            }

            // The chamber's line rebuilds its overlays after the style change.
            chamberProp.line.RebuildOverlays();
            // The panel is already open here, so InitChamberProperties reloads the fields and tabs
            // without moving the panel.
            InitChamberProperties(chamberProp.gameObject);

        }
    }

    /// <summary>
    /// Runs as a coroutine so the panel can close before branching starts.
    /// </summary>
    public void AddBranch()
    {
        StartCoroutine(AddBranchFromChamber());
    }

    /// <summary>
    /// Closes the chamber panel, waits 0.1 s, then asks the toolbar to start a branch.
    /// </summary>
    IEnumerator AddBranchFromChamber()
    {
        CloseChamberProperties();
        yield return new WaitForSeconds(.1f);
        toolbar.StartBranch();
    }
    /// <summary>
    /// Reads the toggle after it changed: turning it off clears the drawn arrows before toggling,
    /// turning it on toggles and then redraws the arrows.
    /// </summary>
    public void ToggleArrows()
    {
        if (Templine != null)
        {
            if (isArrowsToggle.isOn == false)
            {
                lineController lc = Templine.GetComponent<lineController>();
                lc.arrowlinerenderer.ClearArrows();
                lc.arrowlinerenderer.ToggleArrows();
            }
            else
            {
                lineController lc = Templine.GetComponent<lineController>();
                lc.arrowlinerenderer.ToggleArrows();
                lc.arrowlinerenderer.UpdateArrows();
            }
        }

    }
    #endregion

    //Update Code
    public void Update()
    {
        // Defect placement runs only while a defect is active and both the defect and its line are
        // set.
        if (defectactive == true && CurrentDefect != null && Line != null)
        {
            // FindClosest finds the nearest line piece, stores its two point indices and moves the
            // defect there.
            FindClosest();

            // Get the two closest points

            Vector3 point1 = Line.GetPosition(nearestPointIndex1);
            // The projection below is repeated with the stored indices, so the defect ends on the
            // nearest piece.
            Vector3 point2 = Line.GetPosition(nearestPointIndex2);

            // Calculate the vector representing the line segment

            Vector3 lineSegment = (point2 - point1).normalized;

            // Project the mouse position onto the line segment
            float projection = Vector3.Dot(GetMousePosition() - point1, lineSegment);
            // Example: piece from (0,0) to (10,0), mouse at (12,3): projection 12 clamps to 10,
            // placing the defect at (10,0); mouse at (−2,1) clamps to 0, giving (0,0).
            float lineLength = Vector3.Distance(point1, point2);
            float clampedProjection = Mathf.Clamp(projection, 0, lineLength);

            // Calculate the position of CurrentDefect along the line segment
            Vector3 positionOnLine = point1 + lineSegment * clampedProjection;

            // The defect is kept on the line; it never leaves the nearest piece's two end points.
            CurrentDefect.transform.position = positionOnLine;

            // A left click places the defect unless the view is being panned.
            if (Input.GetMouseButtonDown(0) && Panner.isPanning == false)
            {
                PlaceDefect();

                toolbar.EditFocusExit();
                helptext.ClearHelpTexts();
            }

            // Holding Return cancels placement and destroys the defect.
            if (Input.GetKey(KeyCode.Return) == true)
            {
                defectactive = false;
                Destroy(CurrentDefect);

                toolbar.EditFocusExit();
                helptext.ClearHelpTexts();
            }
        }



        // quick fucntion to head to Input field
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Tab moves focus from the reference field to the IL field and back.
            if (ReferenceField.isFocused == true)
            {
                ILField.ActivateInputField();
                ReferenceField.DeactivateInputField();
            }
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (ILField.isFocused == true)
                {
                    ReferenceField.ActivateInputField();
                    ILField.DeactivateInputField();
                }
            }
            // With Left Shift held, Tab moves backward: size to length, material to size, length
            // to material.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                if (SizeField.isFocused == true)
                {
                    SizeField.DeactivateInputField();
                    LengthField.ActivateInputField();
                }
                if (MaterialField.isFocused == true)
                {
                    MaterialField.DeactivateInputField();
                    SizeField.ActivateInputField();
                }
                if (LengthField.isFocused == true)
                {
                    LengthField.DeactivateInputField();
                    MaterialField.ActivateInputField();
                }

            }
            else
            {
                // Without Shift, Tab moves forward: size to material, material to length, length
                // back to size.
                if (SizeField.isFocused == true)
                {
                    SizeField.DeactivateInputField();
                    MaterialField.ActivateInputField();
                }
                if (MaterialField.isFocused == true)
                {
                    MaterialField.DeactivateInputField();
                    LengthField.ActivateInputField();
                }
                if (LengthField.isFocused == true)
                {
                    LengthField.DeactivateInputField();
                    SizeField.ActivateInputField();
                }
            }
        }


        // While the picker is open, each frame previews the picked colour: chamber mode updates
        // both the swatch and the chamber, line mode only the swatch.
        if (colorSelector.gameObject.activeSelf)
        {


            if (chamberColorMode == true)
            {
                Color clr = colorSelector.selectedCol;
                ColorBlock colorBlock = ChamberColorButton.colors;
                colorBlock.normalColor = clr;
                ChamberColorButton.colors = colorBlock;


                // The chamber is recoloured live; CloseAll restores currentColor if the panel
                // closes before a commit.
                if (CurrentChamber != null)
                    SetChamberColor(CurrentChamber.gameObject.GetComponent<ChamberProperties>(), clr);
            }

            else if (linecolorMode == true)
            {
                // The line swatch ColorBlock is rebuilt with the same alpha rules as
                // SetupLineColorButton; the line itself changes only when SetColor commits.
                Color clr = colorSelector.selectedCol;
                ColorBlock colorBlock = LineColorButton.colors;
                colorBlock.normalColor = clr;

                clr.a = 0.8f;
                colorBlock.highlightedColor = clr;

                clr.a = 1f;
                colorBlock.pressedColor = clr;
                colorBlock.selectedColor = clr;

                clr.a = 0.3f;
                colorBlock.disabledColor = clr;

                LineColorButton.colors = colorBlock;
                

            }

        }
        else if (chamberColorMode == true || linecolorMode == true)
        {
            // The picker is closed while a colour mode is still set, so the pick has ended and
            // SetColor commits it and clears both modes.
            SetColor();
        }


    }

    /// <summary>
    /// Converts the mouse from screen to world space and drops z so positions stay on the drawing
    /// plane.
    /// </summary>
    private Vector3 GetMousePosition()
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePos.z = 0; // Ensure 2D positioning
        return mousePos;
    }

    /// <summary>
    /// Finds the line piece nearest the mouse, snaps CurrentDefect onto it and stores its two end
    /// indices for Update. It needs a line with at least two positions.
    /// </summary>
    public void FindClosest()
    {

        // Find the two closest points on the line renderer
        float minDistance = float.MaxValue;

        // Starts at piece 0 so a result exists even before any distance is compared.
        int minIndex = 0;



        // Piece i runs from position i to i + 1, so positionCount − 1 pieces are checked.
        for (int i = 0; i < Line.positionCount - 1; i++)
        {
            Vector3 p0 = Line.GetPosition(i);
            Vector3 p1 = Line.GetPosition(i + 1);

            float distance = DistanceToLineSegment(GetMousePosition(), p0, p1);

            // Strict less-than keeps the earlier piece on a tie. Example: points (0,0), (10,0),
            // (10,10), mouse (11,5): piece 0 is about 5.10 away, piece 1 is 1 away, so minIndex
            // becomes 1.
            if (distance < minDistance)
            {
                minDistance = distance;
                minIndex = i;
            }
        }



        // The chosen piece's two end points are used for the projection below.
        Vector3 point1 = Line.GetPosition(minIndex);
        Vector3 point2 = Line.GetPosition(minIndex + 1);


        // Calculate the vector representing the line segment
        Vector3 lineSegment = (point2 - point1).normalized;


        //find closest point
        // Project the mouse position onto the line segment
        float projection = Vector3.Dot(GetMousePosition() - point1, lineSegment);
        float lineLength = Vector3.Distance(point1, point2);
        float clampedProjection = Mathf.Clamp(projection, 0, lineLength);

        // Calculate the position of CurrentDefect along the line segment
        Vector3 positionOnLine = point1 + lineSegment * clampedProjection;


        // transform the position to the line
        CurrentDefect.transform.position = positionOnLine;

        // The stored indices let Update redo the projection on the same piece.
        nearestPointIndex1 = minIndex;
        nearestPointIndex2 = minIndex + 1;
    }

    /// <summary>
    /// Distance from a point to a finite piece: a projection outside the piece's length falls back
    /// to the distance to the nearer end point.
    /// </summary>
    private float DistanceToLineSegment(Vector3 point, Vector3 linePoint1, Vector3 linePoint2)
    {
        Vector3 lineVec = linePoint2 - linePoint1;
        float lineLength = lineVec.magnitude;
        // Unit direction along the piece, so the dot product below gives a distance along it.
        Vector3 lineUnitVec = lineVec / lineLength;

        float projection = Vector3.Dot(point - linePoint1, lineUnitVec);

        // A projection of zero or less lies before the first point.
        if (projection <= 0)
            return Vector3.Distance(point, linePoint1);
        // A projection at or beyond the length lies past the second point.
        if (projection >= lineLength)
            return Vector3.Distance(point, linePoint2);

        // Otherwise the foot of the perpendicular lies on the piece.
        Vector3 projectionPoint = linePoint1 + projection * lineUnitVec;
        return Vector3.Distance(point, projectionPoint);
    }


    /// <summary>
    /// Shows the foul style list and disables its tab button unless the list is already showing,
    /// then marks the chamber's current style in it.
    /// </summary>
    public void FoulStyleTab()
    {
        if (FoulStyleContent.activeSelf == false)
        {
            StormStyleContent.SetActive(false);
            StormButton.GetComponent<Button>().interactable = true;

            FoulStyleContent.SetActive(true);
            FoulButton.GetComponent<Button>().interactable = false;
        }
        // Runs on every call, so the buttons reflect the current chamber even when the tab was
        // already open.
        GetCurrentFoulStyle();

    }
    public void StormStyleTab()
    {
        if (StormStyleContent.activeSelf == false)
        {
            FoulStyleContent.SetActive(false);
            FoulButton.GetComponent<Button>().interactable = true;

            StormStyleContent.SetActive(true);
            StormButton.GetComponent<Button>().interactable = false;

        }
        GetCurrentStormStyle();
    }
    /// <summary>
    /// Disables the button whose name equals the chamber's style and enables the rest, with a
    /// special rule for the septic tank button.
    /// </summary>
    void GetCurrentFoulStyle()
    {
        if (CurrentChamber != null)
        {
            ChamberProperties chamberProp = CurrentChamber.GetComponent<ChamberProperties>();


            // Buttons are compared with the style name by their GameObject names.
            string style = chamberProp.GetStyleName();
            foreach (Button fstyle in FoulStyles)
            {
                if (fstyle != null)
                {
                    // The septic tank style is offered only to a chamber at either end of its
                    // line.
                    if (fstyle.gameObject.name == "SepticTank")
                    {
                        // Example: line dots [A, B, C]: for B the button gets a red outline and is
                        // disabled; for A or C the outline is black and the usual name match
                        // applies.
                        if (chamberProp.line.dots[0].gameObject != chamberProp.gameObject && chamberProp.line.dots[chamberProp.line.dots.Count - 1].gameObject != chamberProp.gameObject)
                        {

                            // The outline colour is set on the Outline component of the button's
                            // target graphic.
                            Image buttonImage = fstyle.targetGraphic as Image; // This gets the Image attached to the button

                            if (buttonImage != null)
                            {
                                // Change the color of the button
                                buttonImage.gameObject.GetComponent<Outline>().effectColor = Color.red;
                                fstyle.interactable = false;
                            }
                        }
                        else
                        {
                            Image buttonImage = fstyle.targetGraphic as Image; // This gets the Image attached to the button
                            if (buttonImage != null)
                            {
                                // Change the color of the button
                                buttonImage.gameObject.GetComponent<Outline>().effectColor = Color.black;
                            }
                            // At an end of the line the septic tank button follows the same name
                            // rule as the other buttons.
                            if (fstyle.gameObject.name == style)
                            {
                                fstyle.interactable = false;
                            }
                            else
                            {
                                fstyle.interactable = true;
                            }
                        }
                    }

                    else
                    {
                        if (fstyle.gameObject.name == style)
                        {
                            fstyle.interactable = false;
                        }
                        else
                        {
                            fstyle.interactable = true;
                        }
                    }


                }

            }
        }
    }

    /// <summary>
    /// Mirror of GetCurrentFoulStyle for the storm list, with the soakaway button limited to
    /// chambers at either end of their line.
    /// </summary>
    void GetCurrentStormStyle()
    {

        if (CurrentChamber != null)
        {
            ChamberProperties chamberProp = CurrentChamber.GetComponent<ChamberProperties>();

     

            string style = chamberProp.GetStyleName();

            foreach (Button sstyle in StormStyles)
            {
                if (sstyle != null)
                {
                    // The soakaway button gets the end-of-line check, matching the septic tank
                    // check in the foul list.
                    if (sstyle.gameObject.name == "Soakaway")
                    {
                        // A chamber that is neither the first nor the last dot of its line gets a
                        // red outline and a disabled soakaway button.
                        if (chamberProp.line.dots[0].gameObject != chamberProp.gameObject && chamberProp.line.dots[chamberProp.line.dots.Count - 1].gameObject != chamberProp.gameObject)
                        {

                            Image buttonImage = sstyle.targetGraphic as Image; // This gets the Image attached to the button

                            if (buttonImage != null)
                            {
                                // Change the color of the button
                                buttonImage.gameObject.GetComponent<Outline>().effectColor = Color.red;
                                sstyle.interactable = false;
                            }
                        }
                        else
                        {
                            Image buttonImage = sstyle.targetGraphic as Image; // This gets the Image attached to the button
                            if (buttonImage != null)
                            {
                                // Change the color of the button
                                buttonImage.gameObject.GetComponent<Outline>().effectColor = Color.black;
                            }

                            if (sstyle.gameObject.name == style)
                            {
                                sstyle.interactable = false;
                            }
                            else
                            {
                                sstyle.interactable = true;
                            }

                        }
                    }

                    else
                    {
                        if (sstyle.gameObject.name == style)
                        {
                            sstyle.interactable = false;
                        }
                        else
                        {
                            sstyle.interactable = true;
                        }
                    }

                }

            }
        }
    }

    /// <summary>
    /// Sets the chamber's button normal colour and stores the same colour on
    /// ChamberProperties.ChamberColor; used by the live preview, SetColor and CloseAll.
    /// </summary>
    void SetChamberColor(ChamberProperties chamber, Color color)
    {
        Button chamberButton = chamber.Chamber.GetComponent<Button>();
        ColorBlock chamberColors = chamberButton.colors;
        chamberColors.normalColor = color;
        chamberButton.colors = chamberColors;
        // The colour is stored on ChamberColor as well as on the button's ColorBlock.
        chamber.ChamberColor = color;
    }
}
