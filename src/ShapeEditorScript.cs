/*
 * Drives an editing panel for the selected drawing object, and the object's tag picks the
 * component it acts on: a LineGenerator for "Plot", a ShapeScript for "Shape" and a
 * LineDrawController for "LineShape". SendShape stores the object and copies its outline colour,
 * infill colour and line style into the panel's buttons. The line-style methods keep four flags
 * and four highlight colours in step, and they switch the object's outline on, off or to another
 * material or type. SetOutLineColour or SetInfilColour saves the current colour in prevcol and
 * opens the colour picker. Update then copies the picked colour onto the object every frame until
 * the picker is hidden, and RevertColor writes prevcol back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShapeEditorScript : MonoBehaviour
{
    /// <summary>
    /// CurrentShape is the object being edited. Its tag, "Plot", "Shape" or "LineShape", decides
    /// which component each method reads and writes, and every method ignores other tags.
    /// </summary>
    [Header("")]
	public GameObject CurrentShape;

    [Header("")]
	public GameObject ShapeEditor_;
	/// <summary>
	/// Its active state also switches live colour editing: Update applies ColourPicker.selectedCol
	/// only while the picker's GameObject is active.
	/// </summary>
	public ColorSelector ColourPicker;
	public GameObject outlineOptions;
    public GameObject LineTypeDrop;

	/// <summary>
	/// Found in Start. ShowShapeEditor closes its tab when the panel opens, and only if it was
	/// found.
	/// </summary>
	private TextEditorScript textEditor;
	private ActionManager ActionManager;
    /// <summary>
    /// While its EditPrompt is active, ShowShapeEditor leaves the panel closed.
    /// </summary>
    private Toolbar toolbar; 

    [Header("")]
	//line types
	public TextMeshProUGUI NoLineText;
    /// <summary>
    /// The four line-type flags form one choice. Each line-type method and each SendShape branch
    /// that sets them makes exactly one true. SetDefaultLine, SetDashedLine and SetDottedLine read
    /// their own flag, so a second click on the same type becomes SetNoLine.
    /// </summary>
    public bool isNoLine;
	public Image DefaultLineImage;
    public bool isDefault;
    public Image DashedImage;
	public bool isDashed;
	public Image DottedImage;
    public bool isDotted;


    [Header("")]
	//shape values
	public Button OutLineColour;
	public Image InfilColour;
    /// <summary>
    /// SelectedColour marks the highlighted line-type button and Deselected marks the other three.
    /// Both are applied again whenever the flags change.
    /// </summary>
    [Header("")]
	public Color SelectedColour;
	public Color Deselected;

	/// <summary>
	/// Cached only in SendShape, from the first child MeshRenderer of a Plot. Update and
	/// RevertColor change its colour as the Plot's infill.
	/// </summary>
	private Material currentMaterial;

	/// <summary>
	/// These references are assigned by SendShape or by the Set methods, and Update and RevertColor
	/// use whatever was assigned last. For a Shape, shapeScript stays unset until SetOutLineColour,
	/// SetInfilColour or a line-type method has run.
	/// </summary>
	private LineDrawController linedrawcontrol;
    private LineGenerator linegen;
	private ShapeScript shapeScript;

	/// <summary>
	/// These flags record which property the picker edits. SetOutLineColour and SetInfilColour each
	/// set one and clear the other, and HideColorPicker clears both.
	/// </summary>
	private bool isSetOutline;
	private bool isSetInfil;


    [Header("Line Materials")]
	public Material DefaultLine;
	public Material DashedLine;
	public Material DottedLine;
    /// <summary>
    /// prevcol holds the colour the target had when the picker was opened, and RevertColor restores
    /// it.
    /// </summary>
    [Header("")]
    public Color prevcol;

    // Start is called before the first frame update
    public void Start()
    {
		// These are scene-wide lookups that return null when no such object exists.
		textEditor = FindFirstObjectByType<TextEditorScript>();
		ActionManager = FindFirstObjectByType<ActionManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        // All panels start hidden, so the editor appears only through SendShape or
        // ShowShapeEditor.
        ColourPicker.transform.gameObject.SetActive(false);
        LineTypeDrop.SetActive(false);
        outlineOptions.SetActive(false);
		ShapeEditor_.SetActive(false);
	}

    /// <summary>
    /// Loads the selected object into the panel without changing the object. Its colours go into
    /// the outline button's normal colour and the infill image, and the line-type flags and
    /// highlights come from the object's current outline state.
    /// </summary>
    public void SendShape(GameObject shape)
    {
        // This uses the TextEditorScript on this GameObject, which need not be the one cached in
        // textEditor.
        GetComponent<TextEditorScript>().CurrentInputField = null;
        // ShowShapeEditor may keep the panel closed while the edit prompt is up, but CurrentShape
        // is still assigned below, so later Set calls act on this shape.
        ShowShapeEditor();
        CurrentShape = shape.gameObject;
        if (CurrentShape != null) {
            if (CurrentShape.gameObject.tag == "Plot") {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                // A Plot's infill is the material of the first MeshRenderer among its children.
                // Reading Renderer.material gives that renderer its own material instance, so
                // colour changes affect only this plot.
                var meshrenderer = linegen.gameObject.GetComponentInChildren<MeshRenderer>();
                currentMaterial = meshrenderer.material;
                meshrenderer.material = currentMaterial;

                // Plots support all four line types, so the dashed and dotted buttons are shown
                // again in case an earlier Shape hid them.
                DashedImage.transform.parent.gameObject.SetActive(true);
                DottedImage.transform.parent.gameObject.SetActive(true);

                if (linegen != null) {
                    //set outline colour of shapeeditor
                    var colors = OutLineColour.colors;
                    colors.normalColor = linegen.LR.startColor;
                    OutLineColour.colors = colors;

                    InfilColour.color = currentMaterial.color;

                    // A disabled LineRenderer means no outline. Otherwise the material's name
                    // picks the highlighted button, and a name matching none of the three leaves
                    // the flags and highlights from the previous selection.
                    if (linegen.LR.enabled) {
                        if (linegen.LR.material.name == "DeafultLine") {
                            isNoLine = false;
                            isDefault = true;
                            isDashed = false;
                            isDotted = false;

                            NoLineText.color = Deselected;
                            DefaultLineImage.color = SelectedColour;
                            DashedImage.color = Deselected;
                            DottedImage.color = Deselected;
                        }
                        if (linegen.LR.material.name == "DashedLine") {
                            isNoLine = false;
                            isDefault = false;
                            isDashed = true;
                            isDotted = false;

                            NoLineText.color = Deselected;
                            DefaultLineImage.color = Deselected;
                            DashedImage.color = SelectedColour;
                            DottedImage.color = Deselected;
                        }

                        if (linegen.LR.material.name == "DottedLine") {
                            isNoLine = false;
                            isDefault = false;
                            isDashed = false;
                            isDotted = true;

                            NoLineText.color = Deselected;
                            DefaultLineImage.color = Deselected;
                            DashedImage.color = Deselected;
                            DottedImage.color = SelectedColour;
                        }
                    }
                    else {
                        isNoLine = true;
                        isDefault = false;
                        isDashed = false;
                        isDotted = false;

                        NoLineText.color = SelectedColour;
                        DefaultLineImage.color = Deselected;
                        DashedImage.color = Deselected;
                        DottedImage.color = Deselected;
                    }
                }
            }
            // For a Shape, an enabled Image on the object counts as a default outline and a
            // disabled one as no line. A Shape without an Image leaves the panel's line state
            // untouched.
            if (CurrentShape.gameObject.tag == "Shape") {
                var selectedShapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (selectedShapeScript != null) {
                    //set outline colour of shapeeditor
                    var colors = OutLineColour.colors;
                    colors.normalColor = selectedShapeScript.GetOutLineColor();
                    OutLineColour.colors = colors;

                    InfilColour.color = selectedShapeScript.GetInfilColour();

                    if (selectedShapeScript.GetComponent<Image>() != null) { 
                        if (selectedShapeScript.gameObject.GetComponent<Image>().enabled) {
                            isNoLine = false;
                            isDefault = true;
                            isDashed = false;
                            isDotted = false;
                            NoLineText.color = Deselected;
                            DefaultLineImage.color = SelectedColour;
                            DashedImage.color = Deselected;
                            DottedImage.color = Deselected;

                            // Shapes offer only no line or default, so the dashed and dotted
                            // buttons are hidden here. In the no-line branch they keep whatever
                            // visibility they had.
                            DashedImage.transform.parent.gameObject.SetActive(false);
                            DottedImage.transform.parent.gameObject.SetActive(false);
                        }
                        else {
                            isNoLine = true;
                            isDefault = false;
                            isDashed = false;
                            isDotted = false;

                            NoLineText.color = SelectedColour;
                            DefaultLineImage.color = Deselected;
                            DashedImage.color = Deselected;
                            DottedImage.color = Deselected;
                        }
                    }
                }
            }
            if (CurrentShape.gameObject.tag == "LineShape") {

                DashedImage.transform.parent.gameObject.SetActive(true);
                DottedImage.transform.parent.gameObject.SetActive(true);

                linedrawcontrol = CurrentShape.gameObject.GetComponent<LineDrawController>();
                if (linedrawcontrol != null) {
                    //set outline colour of shapeeditor
                    var colors = OutLineColour.colors;

                    // The displayed colour comes from where the line type stores it: the
                    // LineRenderer start colour for "Default", and the material's "_EmissionColor"
                    // for "Dotted" or "Dashed". Any other type leaves the button's colour
                    // unchanged.
                    if (linedrawcontrol.GetLineType() == "Default") {
                        colors.normalColor = linedrawcontrol.lr.startColor;
                    }
                    else if (linedrawcontrol.GetLineType() == "Dotted" || linedrawcontrol.GetLineType() == "Dashed") {
                        colors.normalColor = linedrawcontrol.lr.material.GetColor("_EmissionColor");
                    }
                    OutLineColour.colors = colors;

                    // This follows the Plot mapping, but it is keyed on GetLineType instead of the
                    // material name.
                    if (linedrawcontrol.lr.enabled) {
                        if (linedrawcontrol.GetLineType() == "Default") {
                            isNoLine = false;
                            isDefault = true;
                            isDashed = false;
                            isDotted = false;

                            NoLineText.color = Deselected;
                            DefaultLineImage.color = SelectedColour;
                            DashedImage.color = Deselected;
                            DottedImage.color = Deselected;
                        }
                        if (linedrawcontrol.GetLineType() == "Dashed") {
                            isNoLine = false;
                            isDefault = false;
                            isDashed = true;
                            isDotted = false;

                            NoLineText.color = Deselected;
                            DefaultLineImage.color = Deselected;
                            DashedImage.color = SelectedColour;
                            DottedImage.color = Deselected;
                        }

                        if (linedrawcontrol.GetLineType() == "Dotted") {
                            isNoLine = false;
                            isDefault = false;
                            isDashed = false;
                            isDotted = true;

                            NoLineText.color = Deselected;
                            DefaultLineImage.color = Deselected;
                            DashedImage.color = Deselected;
                            DottedImage.color = SelectedColour;
                        }
                    }
                    else {
                        isNoLine = true;
                        isDefault = false;
                        isDashed = false;
                        isDotted = false;

                        NoLineText.color = SelectedColour;
                        DefaultLineImage.color = Deselected;
                        DashedImage.color = Deselected;
                        DottedImage.color = Deselected;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens the panel only while the toolbar's EditPrompt is inactive. The picker is closed on
    /// opening, so no colour is applied until SetOutLineColour or SetInfilColour opens it.
    /// </summary>
    public void ShowShapeEditor()
    {
        if (!toolbar.EditPrompt.activeSelf) {
            ShapeEditor_.SetActive(true);
            ColourPicker.gameObject.SetActive(false);

            if (textEditor != null) {
                textEditor.CloseTab();
            }
        }
    }

    /// <summary>
    /// StartCoroutine only runs on an active GameObject, hence the activeInHierarchy check. The
    /// panels are hidden at once either way, and the coroutine clears the mode flags about 0.1
    /// seconds later. If this object is inactive, the flags stay set until the next
    /// SetOutLineColour or SetInfilColour overwrites them.
    /// </summary>
    public void HideShapeEditor()
    {
        if (gameObject.activeInHierarchy) {
            StartCoroutine(HideColorPicker());
        }
        ColourPicker.transform.gameObject.SetActive(false);
        LineTypeDrop.SetActive(false);
        outlineOptions.SetActive(false);
        ShapeEditor_.SetActive(false);
    }

	/// <summary>
	/// Waits 0.1 s of scaled time, then hides the picker again and clears both mode flags. A
	/// SetOutLineColour or SetInfilColour call inside that window has its picker closed and its
	/// flags cleared.
	/// </summary>
	IEnumerator HideColorPicker()
	{
        yield return new WaitForSeconds(0.1f);
        ColourPicker.transform.gameObject.SetActive(false);
        isSetOutline = false;
        isSetInfil = false;
    }

    /// <summary>
    /// While the picker is open, each frame pushes its selectedCol onto the target and onto the
    /// panel's button, so the object changes as the colour is picked.
    /// </summary>
    public void Update()
    {
        if (ColourPicker.transform.gameObject.activeSelf && CurrentShape != null) {
            Color pickedColour = ColourPicker.selectedCol;

            // For a Plot, outline changes need linegen, and infill changes use currentMaterial,
            // which only SendShape assigns.
            if (CurrentShape.gameObject.tag == "Plot" && linegen != null) {
                if (isSetOutline) {
                    linegen.LR.startColor = pickedColour;
                    linegen.LR.endColor = pickedColour;
                    // ColorBlock is a struct returned by value, so it is copied, edited and
                    // assigned back for the button to change.
                    var colors = OutLineColour.colors;
                    colors.normalColor = pickedColour;
                    colors.selectedColor = pickedColour;
                    OutLineColour.colors = colors;
                }
                if (isSetInfil) {
                    currentMaterial.color = pickedColour;
                    InfilColour.color = pickedColour;
                }
            }

            if (CurrentShape.gameObject.tag == "Shape" && shapeScript != null) {
                if (isSetOutline) {
                    shapeScript.SetOutLineColour(pickedColour);
                    var colors = OutLineColour.colors;
                    colors.normalColor = pickedColour;
                    colors.selectedColor = pickedColour;
                    OutLineColour.colors = colors;
                }
                if (isSetInfil) {
                    shapeScript.SetInfilColor(pickedColour);
                    InfilColour.color = pickedColour;
                }
            }

            // LineShapes have no infill, so only outline mode applies. linedrawcontrol comes from
            // SendShape, SetOutLineColour or a line-type method.
            if (CurrentShape.gameObject.tag == "LineShape" && isSetOutline) {
                if (linedrawcontrol.GetLineType() == "Default") {
                    linedrawcontrol.lr.startColor = pickedColour;
                    linedrawcontrol.lr.endColor = pickedColour;
                }
                else if(linedrawcontrol.GetLineType() == "Dotted" || linedrawcontrol.GetLineType() == "Dashed") {

                    var material = linedrawcontrol.lr.material;

                    // Dotted and dashed lines are coloured through the material's emission.
                    // Enabling the "_EMISSION" keyword turns on the shader's emission variant so
                    // the colour shows.
                    material.SetColor("_EmissionColor", pickedColour);
                    material.EnableKeyword("_EMISSION");
                }


                // The picked alpha also goes to SetOpacity, for every line type.
                linedrawcontrol.SetOpacity(pickedColour.a);

                var colors = OutLineColour.colors;
                colors.normalColor = pickedColour;
                colors.selectedColor = pickedColour;
                OutLineColour.colors = colors;
            }
        }
    }

	/// <summary>
	/// Enters outline mode and opens the picker set to the target's current outline colour, which
	/// is first saved in prevcol. If the needed component is missing, the flags still change but
	/// the picker stays closed.
	/// </summary>
	public void SetOutLineColour()
	{
        if (CurrentShape != null)
        {
            isSetOutline = true;
            isSetInfil = false;


            if (CurrentShape.gameObject.tag == "Plot") {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if(linegen != null) {
                    ColourPicker.gameObject.SetActive(true);
                    prevcol = linegen.LR.startColor;
                    ColourPicker.SetColor(linegen.LR.startColor);
                }
            }

            if (CurrentShape.gameObject.tag == "Shape") {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null) {
                    ColourPicker.gameObject.SetActive(true);
                    prevcol = shapeScript.GetOutLineColor();
                    ColourPicker.SetColor(shapeScript.GetOutLineColor());
                }
            }

            if (CurrentShape.gameObject.tag == "LineShape") {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null) {
                    ColourPicker.gameObject.SetActive(true);
                    // For a line type other than these three, the picker opens but prevcol and the
                    // picker's colour stay as they were.
                    if (linedrawcontrol.GetLineType() == "Default") {
                        prevcol = linedrawcontrol.lr.startColor;
                        ColourPicker.SetColor(linedrawcontrol.lr.startColor);
                    }
                    else if (linedrawcontrol.GetLineType() == "Dotted" || linedrawcontrol.GetLineType() == "Dashed") {
                        var material = linedrawcontrol.lr.material;
                        prevcol = material.GetColor("_EmissionColor");
                        ColourPicker.SetColor(prevcol);
                    }
                }
            }
        }
	}

	/// <summary>
	/// Enters infill mode for Plots and Shapes. For a LineShape the flags change but the picker
	/// does not open. CurrentShape must be non-null here.
	/// </summary>
	public void SetInfilColour()
	{
		{
            isSetOutline = false;
            isSetInfil = true;

            if (CurrentShape.gameObject.tag == "Plot") {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null) {
                    // KeepMeshColour is set on the LineGenerator before the picker opens. Update
                    // writes the picked colour to currentMaterial, which SendShape cached from the
                    // same first child MeshRenderer read here.
                    linegen.KeepMeshColour = true;
                    ColourPicker.gameObject.SetActive(true);
                    prevcol = CurrentShape.gameObject.GetComponentInChildren<MeshRenderer>().material.color;
                    ColourPicker.SetColor(CurrentShape.gameObject.GetComponentInChildren<MeshRenderer>().material.color);
                }
			}

			if (CurrentShape.gameObject.tag == "Shape") {
				shapeScript = CurrentShape.GetComponent<ShapeScript>();
				if (shapeScript != null){
                    ColourPicker.gameObject.SetActive(true);
                    prevcol = shapeScript.GetInfilColour();
                    ColourPicker.SetColor(shapeScript.GetInfilColour());
                }
			}
        }
	}

	/// <summary>
	/// Does nothing if no line is already selected. Otherwise it switches the flags and highlights,
	/// then hides the outline: the LineRenderer for Plots and LineShapes, and the Image and Outline
	/// object for Shapes.
	/// </summary>
	public void SetNoLine() {
		if (isNoLine == false) {
            isNoLine = true;
            isDefault = false;
            isDashed = false;
            isDotted = false;

            NoLineText.color = SelectedColour;
			DefaultLineImage.color = Deselected;
			DashedImage.color = Deselected;
			DottedImage.color = Deselected;

			if (CurrentShape != null) {
				if (CurrentShape.gameObject.tag == "Plot") {
					linegen = CurrentShape.GetComponent<LineGenerator>();
					linegen.LR.enabled = false;
				}
				if (CurrentShape.gameObject.tag == "Shape") {
                    shapeScript = CurrentShape.GetComponent<ShapeScript>();
                    // A Shape's outline has two parts, its own Image and the Outline object, and
                    // both are switched together here and in SetDefaultLine.
                    shapeScript.gameObject.GetComponent<Image>().enabled = false;
                    shapeScript.Outline.gameObject.SetActive(false);
                }
                if (CurrentShape.gameObject.tag == "LineShape") {
                    linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                    linedrawcontrol.lr.enabled = false;
                }
            }
		}
	}

	/// <summary>
	/// Clicking the selected type again toggles it to no line. For example, with isDefault true,
	/// this call runs SetNoLine, which sets isNoLine and disables the outline; a second call then
	/// restores the default line.
	/// </summary>
	public void SetDefaultLine() {
        if (isDefault) {
            SetNoLine();
            return;
        }

        isNoLine = false;
        isDefault = true;
        isDashed = false;
        isDotted = false;

        NoLineText.color = Deselected;
        DefaultLineImage.color = SelectedColour;
        DashedImage.color = Deselected;
        DottedImage.color = Deselected;

        if (CurrentShape != null) {

			if (CurrentShape.gameObject.tag == "Plot") {
				linegen = CurrentShape.GetComponent<LineGenerator>();
				linegen.LR.enabled = true;
				// For Plots, the line style is set by swapping the LineRenderer material among the
				// three inspector assets. LineShapes instead pass a type name to SetLineType.
				linegen.LR.material = DefaultLine;
			}
			if (CurrentShape.gameObject.tag == "Shape") {
				shapeScript = CurrentShape.GetComponent<ShapeScript>();
				shapeScript.gameObject.GetComponent<Image>().enabled = true;
				shapeScript.Outline.gameObject.SetActive(true);
			}
            if (CurrentShape.gameObject.tag == "LineShape") {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                linedrawcontrol.lr.enabled = true;
                linedrawcontrol.SetLineType("Default");
            }
        }
	}

	/// <summary>
	/// Same toggle as SetDefaultLine. A Shape has no dashed style, so for a Shape only the flags
	/// and highlights change.
	/// </summary>
	public void SetDashedLine() {
        if (isDashed) {
            SetNoLine();
            return;
        }

        isNoLine = false;
        isDefault = false;
        isDashed = true;
        isDotted = false;

        NoLineText.color = Deselected;
        DefaultLineImage.color = Deselected;
        DashedImage.color = SelectedColour;
        DottedImage.color = Deselected;

        if (CurrentShape != null) {
			if (CurrentShape.gameObject.tag == "Plot") { 
				linegen = CurrentShape.GetComponent<LineGenerator>();
				linegen.LR.enabled = true;
				linegen.LR.material = DashedLine;
			}
            if (CurrentShape.gameObject.tag == "LineShape") {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                linedrawcontrol.lr.enabled = true;
                linedrawcontrol.SetLineType("Dashed");
            }
        }
	}
	/// <summary>
	/// Same as SetDashedLine, using the dotted material and the "Dotted" type.
	/// </summary>
	public void SetDottedLine()
    {
        if (isDotted) {
            SetNoLine();
            return;
        }

        isNoLine = false;
        isDefault = false;
        isDashed = false;
        isDotted = true;

        NoLineText.color = Deselected;
        DefaultLineImage.color = Deselected;
        DashedImage.color = Deselected;
        DottedImage.color = SelectedColour;

        if (CurrentShape != null) {
			if (CurrentShape.gameObject.tag == "Plot") {
				linegen = CurrentShape.GetComponent<LineGenerator>();
				linegen.LR.enabled = true;
				linegen.LR.material = DottedLine;
			}
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                linedrawcontrol.lr.enabled = true;
                linedrawcontrol.SetLineType("Dotted");
            }
        }
    }


    /// <summary>
    /// Writes prevcol back through the same paths Update uses, for whichever mode flag is set. Once
    /// HideColorPicker has cleared both flags, it changes nothing.
    /// </summary>
    public void RevertColor() {

        Color restoredColour = prevcol;

        if (CurrentShape != null) {
            if (CurrentShape.gameObject.tag == "Plot" && linegen != null) {
                if (isSetOutline) {
                    linegen.LR.startColor = restoredColour;
                    linegen.LR.endColor = restoredColour;
                    var colors = OutLineColour.colors;
                    colors.normalColor = restoredColour;
                    colors.selectedColor = restoredColour;
                    OutLineColour.colors = colors;
                }
                if (isSetInfil) {
                    currentMaterial.color = restoredColour;
                    InfilColour.color = restoredColour;
                }
            }

            if (CurrentShape.gameObject.tag == "Shape" && shapeScript != null) {
                if (isSetOutline) {
                    shapeScript.SetOutLineColour(restoredColour);
                    var colors = OutLineColour.colors;
                    colors.normalColor = restoredColour;
                    colors.selectedColor = restoredColour;
                    OutLineColour.colors = colors;
                }
                if (isSetInfil) {
                    shapeScript.SetInfilColor(restoredColour);
                    InfilColour.color = restoredColour;
                }
            }

            // For a LineShape, the restored colour goes where Update's preview put it: the
            // LineRenderer colours of a default line, the emission colour of a dashed or dotted one.
            if (CurrentShape.gameObject.tag == "LineShape" && isSetOutline) {
                if (linedrawcontrol.GetLineType() == "Default") {
                    linedrawcontrol.lr.startColor = restoredColour;
                    linedrawcontrol.lr.endColor = restoredColour;
                }
                else if (linedrawcontrol.GetLineType() == "Dotted" || linedrawcontrol.GetLineType() == "Dashed") {
                    linedrawcontrol.lr.material.SetColor("_EmissionColor", restoredColour);
                }
                // The saved alpha restores the line's opacity as well, undoing the SetOpacity
                // calls made in Update.
                linedrawcontrol.SetOpacity(restoredColour.a);

                var colors = OutLineColour.colors;
                colors.normalColor = restoredColour;
                colors.selectedColor = restoredColour;
                OutLineColour.colors = colors;
            }
        }
    }
}
