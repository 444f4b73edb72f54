/*
 * Runs a chamber's on-canvas label made of two TMP input fields, a reference and an IL value. Each
 * edit is pushed to the PropertiesManager and the label box is resized to fit the text. The label
 * can be dragged around, kept within the world-space bounds of Area. Hover, click and focus
 * handlers keep the chamber's Borders, the pan script's interacting object, the plot tool's
 * interaction override and the helper texts in step. A drag is Drag (capture offset, start), then
 * Update moving the label each frame, then Drop; bounds are recalculated whenever either
 * RectTransform reports a change.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PropertiesScript : MonoBehaviour
{
    public TMP_InputField RefInputField; // Public variable for the TextMeshPro InputField
    public TMP_InputField ILInputField;
    public ChamberProperties cmproperties;
    public string CurrentReference;
    public bool isDragging = false;
    /// <summary>
    /// The label's drag limit; its world bounds clamp the label's position.
    /// </summary>
    public GameObject Area;
    public GameObject Selected;

    Grid grid;
    private CursorManager cursorManager;
    private RectTransform thisrect;
    private RectTransform areaRectTransform;
    /// <summary>
    /// Label position minus mouse position at drag start, added back each frame so the grab point
    /// stays under the cursor.
    /// </summary>
    private Vector3 offset;
    /// <summary>
    /// World-space x/y rectangle of the label, used to test whether a drag began over it.
    /// </summary>
    private Rect thisBounds;
    private Rect areaBounds;
    private Vector2 thisOffset;
    private Vector3 mousePos;
    private ShapeTool shapeTool;
    private TextEditorScript textscript;
    private PropertiesManager propertiesManager;
    private HelperTextScript helperTextScript;
    private DrainageTool drainageTool;
    private ActionManager actionManager;
    private PanScript panScript;
    private PenCanvas penCanvas;
    private PlotTool plottool;

    /// <summary>
    /// All references are found here, so every handler assumes Start has run.
    /// </summary>
    public void Start()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        shapeTool = FindFirstObjectByType<ShapeTool>();
        textscript = FindFirstObjectByType<TextEditorScript>();
        drainageTool = FindFirstObjectByType<DrainageTool>();
        panScript = FindFirstObjectByType<PanScript>();
        penCanvas = FindFirstObjectByType<PenCanvas>();
        propertiesManager = FindFirstObjectByType<PropertiesManager>();

        grid = FindFirstObjectByType<Grid>();
        areaRectTransform = Area.GetComponent<RectTransform>();
        thisrect = GetComponent<RectTransform>();
        helperTextScript = FindFirstObjectByType<HelperTextScript>();
        actionManager = FindFirstObjectByType<ActionManager>();
        plottool = FindFirstObjectByType<PlotTool>();

        CalculateBounds();
        // Marks the area as changed so the first Update recalculates bounds with a real mouse
        // position; mousePos is still zero during Start.
        areaRectTransform.hasChanged = true;

        // Add listener for the input field value change
        RefInputField.onValueChanged.AddListener(OnInputChange);
        ILInputField.onValueChanged.AddListener(OnInputChange);

        ResizeRectTransform();
    }

    /// <summary>
    /// Typing in one field hides the other field's placeholder, so an empty partner shows no hint
    /// text. Every change is then pushed to the manager and the box is resized.
    /// </summary>
    void OnInputChange(string newText)
    {
        if (RefInputField.isFocused)
        {
            ILInputField.placeholder.gameObject.SetActive(false);
        }

        if (ILInputField.isFocused)
        {
            RefInputField.placeholder.gameObject.SetActive(false);
        }

        SentToPM();
        ResizeRectTransform();
    }

    /// <summary>
    /// Extra width added to the label box beyond the widest text.
    /// </summary>
    private float padding = 25f;

    public void ResizeRectTransform()
    {
        // Does nothing while both fields are empty, so the box keeps its last size.
        if (RefInputField.text != string.Empty || ILInputField.text != string.Empty)
        {
            // Get the preferred size of the text
            Vector2 preferredSize = RefInputField.textComponent.GetPreferredValues();
            Vector2 ILpreferred = new Vector2(0f, 0f);

            if (ILInputField.text != string.Empty)
            {
                ILpreferred = ILInputField.textComponent.GetPreferredValues();
            }

            // Example: reference text 80 wide and IL 60 wide give max(86, 64) + 25 = 111. Height
            // is the sum of both preferred heights, and the IL part adds 0 while it is empty.
            float width = Mathf.Max(preferredSize.x + 6f, ILpreferred.x + 4f) + padding;
            float totalHeight = preferredSize.y + ILpreferred.y;

            float fontheight = RefInputField.textComponent.fontSize;

            // Each field is as tall as its font size, and the IL field sits one reference font
            // height below the reference field.
            RefInputField.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(RefInputField.gameObject.GetComponent<RectTransform>().sizeDelta.x, fontheight);

            float fontheightIL = ILInputField.textComponent.fontSize;

            ILInputField.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(ILInputField.gameObject.GetComponent<RectTransform>().sizeDelta.x, fontheightIL);

            Vector2 pos = ILInputField.gameObject.GetComponent<RectTransform>().anchoredPosition;
            pos.y = -fontheight;

            ILInputField.gameObject.GetComponent<RectTransform>().anchoredPosition = pos;

            // Set the main ChamberProperties RecttransForm height
            this.GetComponent<RectTransform>().sizeDelta = new Vector2(width, totalHeight);

            RectTransform areatextRect = RefInputField.textComponent.gameObject.GetComponent<RectTransform>();

            // Zero offsets make the reference text area fill its field.
            areatextRect.offsetMin = new Vector2(0f, 0f);
            areatextRect.offsetMax = new Vector2(0f, 0f);
        }

        
    }


    /// <summary>
    /// Focusing the reference field claims the pan interaction and the tool's current dot for this
    /// chamber. After 0.5 s it hides the IL field's background image.
    /// </summary>
    public void RefInputSelect()
    {
        panScript.InteractingObj = cmproperties.gameObject;
        if(drainageTool != null)
        {
            drainageTool.currentDot = cmproperties.gameObject;
        }
        
        // Disable image component after half a second
        StartCoroutine(DisableImageAfterDelay(ILInputField, 0.5f));

        
    }

    /// <summary>
    /// Hides the borders, releases the pan claim if it is still this chamber's, and shows the IL
    /// background again after 0.5 s.
    /// </summary>
    public void RefInputDeselect()
    {
        
        if (cmproperties.Borders != null)
        {
            cmproperties.Borders.SetActive(false);
        }

        if (panScript.InteractingObj == cmproperties.gameObject)
        {
            panScript.InteractingObj = null;
        }

        // Enable image component after half a second
        StartCoroutine(EnableImageAfterDelay(ILInputField, 0.5f));

    }

    /// <summary>
    /// Same as the reference select, with the roles of the two fields swapped. It also sends the IL
    /// text to the text editor and makes this chamber the manager's current chamber.
    /// </summary>
    public void ILInputSelect()
    {
        panScript.InteractingObj = cmproperties.gameObject;
        if (drainageTool != null)
        {
            drainageTool.currentDot = cmproperties.gameObject;
        }
        
        SendTextToEditor(ILInputField);

        // Disable image component after half a second
        StartCoroutine(DisableImageAfterDelay(RefInputField, 0.5f));
        propertiesManager.CurrentChamber = cmproperties.gameObject;
    }

    public void ILInputDeselect()
    {
        if (cmproperties.Borders != null)
        {
            cmproperties.Borders.SetActive(false);
        }

        if (panScript.InteractingObj == cmproperties.gameObject)
        {
            panScript.InteractingObj = null;
        }
        // Enable image component after half a second
        StartCoroutine(EnableImageAfterDelay(RefInputField, 0.5f));

    }
    /// <summary>
    /// Both helpers only switch the field's Image after the delay; nothing is cancelled when focus
    /// changes again within it.
    /// </summary>
    IEnumerator DisableImageAfterDelay(TMP_InputField inputField,float delay)
    {
        yield return new WaitForSeconds(delay);
        inputField.gameObject.GetComponent<Image>().enabled = false;
    }

    IEnumerator EnableImageAfterDelay(TMP_InputField inputField, float delay)
    {
        yield return new WaitForSeconds(delay);
        inputField.gameObject.GetComponent<Image>().enabled = true;
    }

    /// <summary>
    /// A click on the box takes over plot interaction and the pan claim. Borders appear only when
    /// some text exists, and help texts are cleared.
    /// </summary>
    public void BoxClick()
    {
        plottool.PlotInteractOverride = true;

        panScript.InteractingObj = cmproperties.gameObject;

        if (RefInputField.text != string.Empty || ILInputField.text != string.Empty)
        {
            cmproperties.Borders.SetActive(true);
        }

        helperTextScript.ClearHelpTexts();
    }

    /// <summary>
    /// Ends the plot override and releases the pan claim if it is still this chamber's; the borders
    /// are hidden unconditionally.
    /// </summary>
    public void BoxDeselect()
    {
        plottool.PlotInteractOverride = false;
        if (panScript.InteractingObj == cmproperties.gameObject)
        {
            panScript.InteractingObj = null;
        }
        cmproperties.Borders.SetActive(false);
    }

    /// <summary>
    /// Like BoxClick, but it adds the select/move hint unless the chamber is being dragged.
    /// </summary>
    public void Hover()
    {
        plottool.PlotInteractOverride = true;

        panScript.InteractingObj = cmproperties.gameObject;

        if (RefInputField.text != string.Empty || ILInputField.text != string.Empty)
        {
            cmproperties.Borders.SetActive(true);
        }

        if (helperTextScript != null)
        {
            if (!cmproperties.isdragging)
            {
                helperTextScript.AddHelpText(new List<KeyValuePair<Sprite, string>>
                {
                    new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "[Select] / [Move]")
                });
            }
           
        }
    }

    /// <summary>
    /// The pan claim is kept while dragging or while either field has focus. Borders stay while
    /// either field has focus. The plot override stays while dragging. Help texts go back to the
    /// pen canvas if the pointer is still over it.
    /// </summary>
    public void ExitHover()
    {
       

        if (panScript.InteractingObj == cmproperties.gameObject)
        {
            if(isDragging == false)
            {
                if (RefInputField.isFocused == false)
                {
                    if (ILInputField.isFocused == false)
                    {
                        panScript.InteractingObj = null;
                    }
                }
            }

            
        }

        if (RefInputField.isFocused == false)
        {
            if (ILInputField.isFocused == false)
            {
                cmproperties.Borders.SetActive(false);
            }
        }

        if (isDragging == false)
        {
            plottool.PlotInteractOverride = false;
        }

            if (helperTextScript != null)
        {
            if(penCanvas.ishovering == false)
            {
                helperTextScript.ClearHelpTexts();
            }
            else
            {
                penCanvas.SetHelpTexts();
            }
            
            
        }
    }

    public void UpdateProperties()
    {
        // Update the Reference Number
        CurrentReference = RefInputField.text;
        // Stores the reference text as CurrentReference before sizing.
        RefInputField.text = RefInputField.text;

        // Automatically set the width of the input field based on character length
        RectTransform inputFieldRect = GetComponent<RectTransform>();
        float textlength = RefInputField.textComponent.GetPreferredValues().x;
        float widthMultiplier = 10f;

        Vector2 size = inputFieldRect.sizeDelta;
        // Width is ten times the text's preferred width. ResizeRectTransform then overwrites the
        // box size whenever either field has text.
        size.x = textlength * widthMultiplier;
        inputFieldRect.sizeDelta = size;

        ResizeRectTransform();
    }

    /// <summary>
    /// Without a PropertiesManager nothing is sent, resized or bordered. With one, both texts go to
    /// it and the borders are forced on.
    /// </summary>
    public void SentToPM()
    {
        if (propertiesManager != null)
        {
            propertiesManager.UpdateReferenceField(RefInputField.text);
            propertiesManager.UpdateILField(ILInputField.text);
            UpdateProperties();

            if (!cmproperties.Borders.activeSelf)
            {
                cmproperties.Borders.SetActive(true);
            }
        }
    }

    public void TextSelect()
    {

        textscript.SendInputField(RefInputField);
    }

    /// <summary>
    /// Looks up the editor lazily if Start has not found one; an empty field is not sent.
    /// </summary>
    public void SendTextToEditor(TMP_InputField inputfield)
    {
        if(textscript == null)
        {
            textscript = FindFirstObjectByType<TextEditorScript>();
        }
        if (inputfield.text != string.Empty)
        {
            textscript.SendInputField(inputfield);
        }
    }

    /// <summary>
    /// CalculateBounds runs while isDragging is still false, so the grab offset is taken now. The
    /// drag then starts only if the last frame's mouse position lies inside the label. Focused
    /// fields are deactivated so typing stops during the move.
    /// </summary>
    public void Drag()
    {
        cursorManager.Move();
        CalculateBounds();

        if (RefInputField.isFocused == true)
        {
            RefInputField.DeactivateInputField();
        }

        if(ILInputField.isFocused == true)
        {
            ILInputField.DeactivateInputField();
        }

        // Check if the mousePos is within the thisrect
        if (thisBounds.Contains(mousePos))
        {
            isDragging = true;
            
        }

        panScript.InteractingObj = cmproperties.gameObject;


        if (drainageTool != null)
            drainageTool.ChamberHovering = true;

        helperTextScript.ClearHelpTexts();
    }

    /// <summary>
    /// Ends the drag, restores the cursor, releases the pan claim if it is still this chamber's,
    /// and unfocuses both fields.
    /// </summary>
    public void Drop()
    {
        cursorManager.Default();
        isDragging = false;

        if (panScript.InteractingObj == cmproperties.gameObject)
        {
            panScript.InteractingObj = null;
        }

        if (RefInputField.isFocused == true)
        {
            RefInputField.DeactivateInputField();
        }

        if (ILInputField.isFocused == true)
        {
            ILInputField.DeactivateInputField();
        }

        if (drainageTool != null)
            drainageTool.ChamberHovering = false;
    }

    /// <summary>
    /// Enables both fields with hidden backgrounds and gives the reference field focus unless it
    /// already has it.
    /// </summary>
    public void SelectReferences()
    {
        RefInputField.enabled = true;
        ILInputField.enabled = true;

        RefInputField.gameObject.GetComponent<Image>().enabled = false;
        ILInputField.gameObject.GetComponent<Image>().enabled = false;

        RefInputField.interactable = true;
        ILInputField.interactable = true;

        if(RefInputField.isFocused == false)
        {
            RefInputField.ActivateInputField();
        }
        
    }

    /// <summary>
    /// Claims the pan interaction, then lets the chamber run its own selection.
    /// </summary>
    public void Select()
    {
        panScript.InteractingObj = cmproperties.gameObject;
        cmproperties.ChamberSelect();
    }

    public void Update()
    {
        mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        

        if (isDragging)
        {
            // Only the label's pivot is clamped, not its edges. Example: area x from 0 to 100 and
            // a target x of 120 give x = 100, so part of the label can overhang the area.
            Vector3 targetPos = mousePos + offset;
            targetPos.x = Mathf.Clamp(targetPos.x,areaBounds.xMin,areaBounds.xMax);
            targetPos.y = Mathf.Clamp(targetPos.y,areaBounds.yMin,areaBounds.yMax);
            gameObject.transform.position = targetPos;
        }

        // Recalculation runs only when either rect reports a change; both flags are reset so the
        // next change is seen again.
        if(areaRectTransform.hasChanged || thisrect.hasChanged)
        {
            CalculateBounds();
            areaRectTransform.hasChanged = false;
            thisrect.hasChanged = false;
        }
    }

    public void SetChamberObjName()
    {
        // An empty reference leaves the chamber object's name unchanged.
        if(RefInputField.text != string.Empty)
        {
            if (cmproperties.gameObject.name != RefInputField.text)
            {
                cmproperties.gameObject.name = RefInputField.text;
            }
        }
    }

    public void AddAction()
    {
        bool hasRefChanged = RefInputField.text != previousRef;
        bool hasILChanged = ILInputField.text != previousIL;

        // Records the current texts as the baseline that the next call compares against.
        previousRef = RefInputField.text;
        previousIL = ILInputField.text;
    }

    public string previousRef;
    public string previousIL;

    void CalculateBounds()
    {
        // Both rectangles are rebuilt on every call.
        thisBounds = GetWorldBounds(thisrect);
        areaBounds = GetWorldBounds(areaRectTransform);
        // The drag offset keeps the grab point under the cursor instead of snapping the label
        // centre to it. It is taken as the drag starts, not while the label moves and is clamped.
        if (!isDragging)
            offset = gameObject.transform.position - mousePos; ;
    }

    // Function to get world bounds of a RectTransform
    Rect GetWorldBounds(RectTransform rectTransform)
    {
        Vector3[] worldCorners = new Vector3[4];
        // GetWorldCorners fills the corners clockwise from bottom-left, so index 0 is bottom-left
        // and index 2 is top-right.
        rectTransform.GetWorldCorners(worldCorners);

        // With a null camera WorldToScreenPoint returns the point as it is, so these are the world
        // bottom-left and top-right corners, the space of the world mouse position in Update.
        Vector2 min = RectTransformUtility.WorldToScreenPoint(null, worldCorners[0]);
        Vector2 max = RectTransformUtility.WorldToScreenPoint(null, worldCorners[2]);

        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    
}
