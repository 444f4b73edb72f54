/*
 * Routes toolbar button clicks to the scene's tools for drainage lines, chambers, shapes, plots,
 * dimensions, roads, reference overlays and autosave, and switches the UI between the tool panels
 * and an edit-mode state. Start looks up part of the collaborators and FindVitalComponents looks
 * up the rest, so both must have run before most tool methods are clicked. EditFocus and
 * EditFocusExit act as a pair: the first records in isdraintools which panel was open and hides
 * the panels, and the second uses that flag to bring the right panel back. The methods share
 * linemode, currentLineOverlay, TheCurrentChamber, currentplot and islocked to decide which
 * prompts and options to show.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using Ookii.Dialogs;
using Color = UnityEngine.Color;
using Rect = UnityEngine.Rect;
using UnityEngine.UI;
using SFB;



/// <summary>
/// Unity component whose public methods are wired to UI buttons; most of them hand the work to
/// another manager and then fix up panel visibility and helper text.
/// </summary>
public class Toolbar : MonoBehaviour
{
    private DrainageTool Draintool;
    private PanScript panner;

    [HideInInspector]
    public ArrowLineRenderer ALR;
    [HideInInspector]
    public PropertiesScript propertiesscript;
    public GridManager grid;
    private ShapeTool ShapeTool;
    private PlotTool PlotTool;
    private DimensionTool Dimension_tool;
    private PropertiesManager propertiesmngr;
    private AssetTool assettool;
    private OverlayManager overlaymgr;
    private CursorManager cursormgr;
    private RoadTool roadtool;

    [HideInInspector]
    public SelectionManager SelectMngr;
    private MessagePromptScript Prompt;
    private PenCanvas pencanvas;
    private DrainageFeature drainfeature;
    private LayerScript layerScript;
    public MenuManager MenuManager;
    private HelperTextScript HelperText;
    private MapManager mapmgr;
    private ActionManager actionManager;
    private ChamberStyleManager chamberStyles;
    private ObjectSelectManager objectSelect;
	private QuickPromptScript QuickPrompts;
	public Button OverlayEditButton;
	/// <summary>
	/// Set true by the three line tools and by StartBranch; while it is true, ChamberPrompts
	/// ignores chamber hovers.
	/// </summary>
	public bool linemode;
    [Header("UI")]
    public GameObject ToolsUI;
    public GameObject EditPrompt;
    public GameObject DrainTools;
    public GameObject EnvironmentTools;
    public GameObject LockPlotOption;
    public GameObject PlotDeleteCheck;
    public GameObject LayerTab;
	public GameObject LayerOptions;
    public GameObject Hotkeys;
    public GameObject Footer;
    public Button ExportModeBttn;
    public Button ExportToImageBttn;
    public GameObject ImageEditor;

	[Header("Image Icons")]
    public Image DimensionIcon;
    public Image PlotIcon;

    [Header("AutoSave")]
    [SerializeField] public GameObject AutoSaveOnToggle;
    [SerializeField] public GameObject AutoSaveOffToggle;

    [Header("Coordinates")]
    [SerializeField] public TextMeshProUGUI TextCoordinates;
    [Header("PropertiesUI")]
    public GameObject ChamberProperties;
    public GameObject LineProperties;
    [Header("Current Chamber Reference")]
    public TMP_InputField Reference;
    [Header("Current Line Reference")]
    public ReferenceScript CurrentLineReference;
    [Header("Current Chamber")]
    public GameObject TheCurrentChamber;
    [HideInInspector]
    public bool continueLine;
    /// <summary>
    /// File-panel filter passed to StandaloneFileBrowser in AddReferenceImage; Start fills it with
    /// a string that depends on the OS.
    /// </summary>
    private string filters;
    /// <summary>
    /// Makes the "Press Enter" hint appear only on the first EditFocus for this component instance.
    /// </summary>
    private bool enterHintShown;
    /// <summary>
    /// Written by EditFocus from whichever panel was open, and read by EditFocusExit to choose
    /// which panel to reopen.
    /// </summary>
    public bool isdraintools;
    public GameObject AddLineToolTip;
    public GameObject ChamberPropertiesToolTipPrompt;
 
    /// <summary>
    /// Overlay whose line prompt is currently shown; SetLinePrompt uses it to skip repeat hovers,
    /// and OpenLineProperties needs it to be non-null.
    /// </summary>
    private GameObject currentLineOverlay;
    [Header("Plot")]
    public bool islocked;
    public MeshClickHandler currentplot;
    public Sprite unlocked;
    public Sprite locked;
    public TextMeshProUGUI lockprompt;
    [Header("Addons")]
    public List<GameObject> Addons = new List<GameObject>();

    public bool AutoSaveOn;

    #region Tools

    /// <summary>
    /// The lookups above ExitMenu must stay in front of it, because ExitMenu uses QuickPrompts and
    /// propertiesmngr straight away.
    /// </summary>
    public void Start()
	{
        Draintool = FindFirstObjectByType<DrainageTool>();
        panner = FindFirstObjectByType<PanScript>();
        propertiesmngr = FindAnyObjectByType<PropertiesManager>();
        assettool = FindFirstObjectByType<AssetTool>();
        Prompt = FindFirstObjectByType<MessagePromptScript>();
        HelperText = FindFirstObjectByType<HelperTextScript>();
        actionManager = GetComponent<ActionManager>();
        chamberStyles = FindFirstObjectByType<ChamberStyleManager>();
		QuickPrompts = FindFirstObjectByType<QuickPromptScript>();
        ExitMenu();
        LockPlotOption.SetActive(false);
        PlotDeleteCheck.SetActive(false);
        mapmgr = GetComponent<MapManager>();

        // On any OS other than Windows or macOS, filters stays null and only an error is logged.
        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows) // windows
        {
            filters = "Image files;*.png;*.jpg;*.jpeg;";
        }
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX) // macOS
        {
            filters = "png";
        }
        else
        {
            Debug.LogError("Unsupported platform for update check.");
        }

        // Addons start dimmed to half alpha until ToggleAddons is called.
        DeToggleAddons();
        // Loads the stored autosave flag, which also sends an autosave status prompt at startup.
        InitializeAutoSave();
    }

    /// <summary>
    /// Depends on Start having already set propertiesmngr. The event subscription at the end is
    /// added again on every call, so calling this twice makes HidePrompts run twice per pen-canvas
    /// left click.
    /// </summary>
    public void FindVitalComponents()
	{
        Draintool = FindFirstObjectByType<DrainageTool>();
        panner = FindFirstObjectByType<PanScript>();
        grid = FindFirstObjectByType<GridManager>();
        ShapeTool = FindFirstObjectByType<ShapeTool>();
        PlotTool = FindFirstObjectByType<PlotTool>();
        Dimension_tool = FindFirstObjectByType<DimensionTool>();
        assettool = FindFirstObjectByType<AssetTool>();
        overlaymgr = FindFirstObjectByType<OverlayManager>();
        cursormgr = FindFirstObjectByType<CursorManager>();
        propertiesmngr.GetAllComponents();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        drainfeature = FindFirstObjectByType<DrainageFeature>();
        roadtool = FindFirstObjectByType<RoadTool>();
        layerScript = FindFirstObjectByType<LayerScript>();
        objectSelect = FindFirstObjectByType<ObjectSelectManager>();

        // A left click on the pen canvas closes every open prompt and properties panel through
        // ExitMenu.
        pencanvas.OnPenCanvasLeftClickEvent += HidePrompts;
    }
    public void HidePrompts()
    {
        ExitMenu();
    }

    public void EditFocus() // This Happens everytime the player activates a tool.
    {

		// The panel state has to be read before DrainTools is hidden below; if the order were
		// swapped, isdraintools would always end up false.
		if (DrainTools.activeSelf) // check if player is in drain tools or environment tools when using tools.
		{
			isdraintools = true;
            Hotkeys.SetActive(true);
		}
		else
		{
			isdraintools = false;
            Hotkeys.SetActive(false);
        }

        LayerTab.SetActive(false);
        LayerOptions.SetActive(false);

#pragma warning disable UNT0014
        // The SelectionManager is looked up again on every call, and SelectTool at the bottom of
        // this class relies on the reference stored here.
        SelectMngr = FindFirstObjectByType<SelectionManager>();
#pragma warning restore UNT0014 // Invalid type for call to FindObjectOfType
        SelectMngr.SelectTool();

		cursormgr.Default();

		EditPrompt.SetActive(true);
		DrainTools.SetActive(false);
		EnvironmentTools.SetActive(false);
		ToolsUI.SetActive(false);
        Prompt.SendPrompt("[Edit Mode]", false);
        if (!enterHintShown)
        {
            Prompt.SendPrompt("Press Enter to exit Edit Mode", false);
            enterHintShown = true;
        }
	}

	/// <summary>
	/// Does not switch shape, plot or dimension flags off; the toggle methods that call it clear
	/// their own flags afterwards.
	/// </summary>
	public void EditFocusExit()
	{
		cursormgr.Default();

		EditPrompt.SetActive(false);
		ToolsUI.SetActive(true);
		LayerTab.SetActive(true);
		if (isdraintools)
		{
			DrainTools.SetActive(true);
		}
		else
		{
			EnvironmentTools.SetActive(true);
        }
        chamberStyles.UnHighlightAll();
    }

    /// <summary>
    /// Foul, storm and combined lines follow the same steps and differ only in the DrainageTool
    /// call. Each one sets linemode and turns shape drawing off before entering edit mode.
    /// </summary>
    public void FoulLine()
	{
		Draintool.FoulLine();
		linemode = true;
		ShapeTool.AllowDraw = false;
        if(layerScript != null)
        {
            layerScript.ResetDrainageToggle();
        }
        EditFocus();
		if(HelperText != null)
			HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place]"),
				new KeyValuePair<Sprite, string>(HelperText.RightMouseButton, "[Add Bend]"),
				new KeyValuePair<Sprite, string>(HelperText.RotateKey, "[Rotate]"), 
				new KeyValuePair<Sprite, string>(HelperText.EnterKey, "[Finish Line]"));
	}

	public void StormLine()
	{
		Draintool.StormLine();
		linemode = true;
		ShapeTool.AllowDraw = false;
		if (layerScript != null)
		{
			layerScript.ResetDrainageToggle();
		}
		EditFocus();
		if (HelperText != null)
			HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place]"),
				new KeyValuePair<Sprite, string>(HelperText.RightMouseButton, "[Add Bend]"),
				new KeyValuePair<Sprite, string>(HelperText.RotateKey, "[Rotate]"),
				new KeyValuePair<Sprite, string>(HelperText.EnterKey, "[Finish Line]"));
    }

	public void Combined()
	{
		Draintool.CombinedLine();
		linemode = true;
		ShapeTool.AllowDraw = false;
		if (layerScript != null)
		{
			layerScript.ResetDrainageToggle();
		}
		EditFocus();
        if (HelperText != null)
            HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place]"),
				new KeyValuePair<Sprite, string>(HelperText.RightMouseButton, "[Add Bend]"),
				new KeyValuePair<Sprite, string>(HelperText.RotateKey, "[Rotate]"),
				new KeyValuePair<Sprite, string>(HelperText.EnterKey, "[Finish Line]"));
    }


    #endregion

    #region ChamberProperties

    /// <summary>
    /// Does nothing while a line is being drawn. Otherwise it clears currentLineOverlay, so a later
    /// hover on the same line overlay shows its prompt again instead of being skipped.
    /// </summary>
    public void ChamberPrompts(GameObject chamber) // This method is called every time a chamber is hovered or selected.
    {
        if (!linemode)
		{
			QuickPrompts.HideAllPrompts();
			currentLineOverlay = null;

            TheCurrentChamber = chamber.gameObject;

			QuickPrompts.InitChamberPrompts(chamber.transform.position, panner.CurrentZoom);
        }
	}

	#endregion

	#region Line Properties

    
   	
	/// <summary>
	/// When the same overlay is hovered repeatedly, only the first call shows the prompt and the
	/// later calls return early. Once ExitMenu or ChamberPrompts clears currentLineOverlay, that
	/// overlay triggers the prompt again.
	/// </summary>
	public void SetLinePrompt(GameObject overlay)
	{
		// Check if the new overlay is the same as the currentLineOverlay
		if (currentLineOverlay != null && currentLineOverlay == overlay)
		{
			return; // Exit the method if the overlay hasn't changed
		}

		QuickPrompts.HideAllPrompts(); // Hide chamber prompts for the previous overlay

		currentLineOverlay = overlay;

		QuickPrompts.InitLinePrompt(panner.CurrentZoom);
	}

	/// <summary>
	/// Stores the chamber both as the current chamber and as the point that DrainageTool continues
	/// the line from.
	/// </summary>
	public void ContinueLinePrompt(GameObject chamber)
	{
		TheCurrentChamber = chamber.gameObject;
		Draintool.ContinueDot = chamber.gameObject;
    }


    #endregion

    #region Exit Action: Exits all active UI and prompts

    /// <summary>
    /// TheCurrentChamber, when set, must carry a ChamberProperties component. If a plot is locked
    /// and its option is visible, currentplot must be non-null, because the check reads its
    /// LineGenerator.
    /// </summary>
    public void ExitMenu()
	{
		QuickPrompts.HideAllPrompts();
		currentLineOverlay = null;

        // Properties Manager Method
        propertiesmngr.CloseAll();

        if (TheCurrentChamber != null)
			TheCurrentChamber.GetComponent<ChamberProperties>().StopSelected();

        // The lock option stays visible only while grid.worldPosition lies inside the current
        // plot's mesh; otherwise it is hidden.
        if (islocked && LockPlotOption.activeSelf)
        {
            if (!FindFirstObjectByType<PlotManager>().IsPointInMesh(grid.worldPosition, currentplot.gameObject.GetComponent<LineGenerator>()))
            {
                LockPlotOption.SetActive(false);
            }
            else
            {
                LockPlotOption.SetActive(true);
            }
        }

    }

	/// <summary>
	/// The current line is ended first, and then ExitMenu runs. TheCurrentChamber must still be set
	/// after that, because the new branch takes its line type from that chamber's flags.
	/// </summary>
	public void StartBranch()
	{
		// End the now current line
		Draintool.EndCurrentLine();
		EditPrompt.SetActive(true);
		DrainTools.SetActive(false);
		ToolsUI.SetActive(false);

		if(layerScript != null)
		{
			layerScript.ResetDrainageToggle();
		}

            ExitMenu();

            // Set branch properties on the new line
            if (TheCurrentChamber.GetComponent<ChamberProperties>().ChamberFoul == true)
                Draintool.FoulLine();
            if (TheCurrentChamber.GetComponent<ChamberProperties>().ChamberStorm == true)
                Draintool.StormLine();
            if (TheCurrentChamber.GetComponent<ChamberProperties>().ChamberCombined == true)
                Draintool.CombinedLine();
            // Hover flags are cleared before AddBranch, so the new branch starts without a stale
            // chamber or overlay hover.
            Draintool.ChamberHovering = false;
            Draintool.isoverlayhover = false;

            // Start new line
            linemode = true;
            Draintool.AddBranch();
            if(HelperText != null)
                HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place]"),
                new KeyValuePair<Sprite, string>(HelperText.RightMouseButton, "[Add Bend]"),
                new KeyValuePair<Sprite, string>(HelperText.SpaceBar, "[Change Direction]"),
                new KeyValuePair<Sprite, string>(HelperText.EnterKey, "[Finish Line]"));
    }


    #endregion

    /// <summary>
    /// Works from DrainageTool's currentDot rather than TheCurrentChamber. ExitMenu runs first so
    /// that earlier prompts and panels are closed before the new panel opens.
    /// </summary>
    public void OpenChamberProperties() // Opens up Properties when Properties icon (magnifying glass) is clicked.
	{
        if (Draintool != null && propertiesmngr != null && Draintool.currentDot != null)
        {
            ExitMenu();
            propertiesmngr.InitChamberProperties(Draintool.currentDot.gameObject);
        }
    }

	/// <summary>
	/// Does nothing once ExitMenu has cleared currentLineOverlay, so this has to be clicked while
	/// the line prompt from SetLinePrompt is still showing.
	/// </summary>
	public void OpenLineProperties()
	{
		if (propertiesmngr != null && currentLineOverlay != null)
		{
            propertiesmngr.InitLineProperties(currentLineOverlay);
        }
    }




	#region: Add Chambers
	/// <summary>
	/// Gully, RWP, sink gully and SVP switch the grid to square snapping. SK, WC and outfall below
	/// leave the snap mode unchanged.
	/// </summary>
	public void AddGully()
	{
		if (Draintool != null)
		{
			Draintool.AddGully();
			grid.SnapToSquareMode();
			if(layerScript != null)
			{
				layerScript.ResetDrainageToggle();
			}
		}
	}

	public void AddRWP()
	{
		if (Draintool != null)
		{
			Draintool.AddRWP();
			grid.SnapToSquareMode();
			if (layerScript != null)
			{
				layerScript.ResetDrainageToggle();
			}
		}
	}

	/// <summary>
	/// Goes through DrainageFeature instead of DrainageTool, has no null check, and does not reset
	/// the drainage layer toggle.
	/// </summary>
	public void AddAco()
	{
        drainfeature.SelectAco();
    }

	public void AddSinkGully()
	{
		if (Draintool != null)
		{
			Draintool.AddSinkGully();
			grid.SnapToSquareMode();
			if (layerScript != null)
			{
				layerScript.ResetDrainageToggle();
			}
		}
	}

	public void AddSVP()
	{
		if (Draintool != null)
		{
			Draintool.ADDSVP();
			grid.SnapToSquareMode();
			if (layerScript != null)
			{
				layerScript.ResetDrainageToggle();
			}
		}
	}

    public void AddSK()
    {
        if (Draintool != null)
        {
            Draintool.AddSK();
            if (layerScript != null)
            {
                layerScript.ResetDrainageToggle();
            }
        }
    }

    public void AddWC()
    {
        if (Draintool != null)
        {
            Draintool.AddWC();
			if (layerScript != null)
			{
				layerScript.ResetDrainageToggle();
			}
        }
    }

    public void AddOutfall()
    {
        if (Draintool != null)
        {
            Draintool.AddOutfall();
            if (layerScript != null)
            {
                layerScript.ResetDrainageToggle();
            }
        }
    }

    #endregion

    #region Add Assets

	/// <summary>
	/// ZoomIn lowers CurrentZoom by one and ZoomOut raises it by one; no limits are applied here.
	/// </summary>
	public void ZoomIn()
	{
		panner.CurrentZoom = panner.CurrentZoom - 1;
	}

	public void ZoomOut()
	{
		panner.CurrentZoom = panner.CurrentZoom + 1;
	}

	public void FlipDirection()
	{
		ALR = FindFirstObjectByType<ArrowLineRenderer>();
	}


	#endregion

	#region Plot and shape tool mode

	public void GridToggle()
	{
		grid.ToggleGrid();
	}

	/// <summary>
	/// Works as a toggle driven by the tool's own flag. Turning it on clears the other shape flags
	/// so only this shape is active, and a second click leaves edit mode.
	/// </summary>
	public void Square()
	{
		if(ShapeTool.SquareTool == false)
		{
			EditFocus();

			ShapeTool.AllowDraw = true;
			ShapeTool.SquareTool = true;
			ShapeTool.CircleTool = false;
			ShapeTool.LineTool = false;
			ShapeTool.TextBox = false;

			HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Drag Square]"));
		}
		else
		{
			EditFocusExit();

			ShapeTool.SquareTool = false;
			ShapeTool.CircleTool = false;
			ShapeTool.LineTool = false;
		}
    }

	/// <summary>
	/// Same toggle pattern as Square, for circles.
	/// </summary>
	public void Circle()
	{
		if (ShapeTool.CircleTool == false)
		{
			EditFocus();

			ShapeTool.AllowDraw = true;
			ShapeTool.CircleTool = true;
			ShapeTool.TextBox = false;
			ShapeTool.SquareTool = false;
			ShapeTool.LineTool = false;

			HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Drag Circle]"));
		}
		else
		{
			EditFocusExit();

			ShapeTool.CircleTool = false;
			ShapeTool.SquareTool = false;
			ShapeTool.LineTool = false;
			ShapeTool.TextBox = false;
		}

	}

	/// <summary>
	/// Same toggle pattern, with point-by-point help text; the HelperText null check appears only
	/// in this shape method.
	/// </summary>
	public void Line()
	{
		if (ShapeTool.LineTool == false)
		{
			EditFocus();
			ShapeTool.AllowDraw = true;
			ShapeTool.LineTool = true;
			ShapeTool.TextBox = false;
			ShapeTool.SquareTool = false;
			ShapeTool.CircleTool = false;

            if (HelperText != null)
            {
                HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place Point]"),
                new KeyValuePair<Sprite, string>(HelperText.RightMouseButton, "[Finish Loop]"));
            }
			
        }
		else
        {
			EditFocusExit();

			ShapeTool.LineTool = false;
			ShapeTool.SquareTool = false;
			ShapeTool.CircleTool = false;
			ShapeTool.TextBox = false;
		}
	}

	/// <summary>
	/// Same toggle pattern as Square, for text boxes.
	/// </summary>
	public void TextBox()
	{
		if (ShapeTool.TextBox == false)
		{
			EditFocus();

			ShapeTool.AllowDraw = true;
			ShapeTool.TextBox = true;
			ShapeTool.LineTool = false;
			ShapeTool.SquareTool = false;
			ShapeTool.CircleTool = false;

			HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Drag TextBox]"));
		}
		else
		{
			EditFocusExit();

			ShapeTool.LineTool = false;
			ShapeTool.SquareTool = false;
			ShapeTool.CircleTool = false;
			ShapeTool.TextBox = false;
		}

	}

	/// <summary>
	/// The toggle order is reversed compared with the shape tools: turning it off leaves edit mode
	/// before clearing the flag, and turning it on sets the help text before EditFocus.
	/// </summary>
	public void Plottool()
	{
		if (PlotTool.PlotCreate == true)
		{
			EditFocusExit();
			PlotTool.PlotCreate = false;
		}
		else
		{
			PlotTool.PlotCreate = true;

			HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place Point]"),
				new KeyValuePair<Sprite, string>(HelperText.RightMouseButton, "[Undo Point]"),
				new KeyValuePair<Sprite, string>(HelperText.EnterKey, "[Finish Plot]"));

			EditFocus();
		}
	}

	public void Label()
	{
		ShapeTool.AddLabel();
	}
	#endregion

	#region Dimension Tool
	/// <summary>
	/// Turning the tool off only hides the points and resets the cursor, without leaving edit mode.
	/// Turning it on calls EditFocus before setting the circle cursor, because EditFocus would
	/// otherwise reset the cursor back to the default.
	/// </summary>
	public void DimensionTool()
	{
		if (Dimension_tool.isDimensionTool)
		{
			Dimension_tool.isDimensionTool = false;
			Dimension_tool.HideAllPoints();

			cursormgr.Default();
		}
		else
		{
			Dimension_tool.isDimensionTool = true;
			Dimension_tool.ShowAllPoints();
			EditFocus();

            cursormgr.Circle();
		}
	}
    #endregion

    #region Map Tab

    /// <summary>
    /// Works as a toggle: if a custom map is already loaded, it is removed instead. A cancelled
    /// dialog returns an empty array, and then nothing changes. Only the first selected path is
    /// used.
    /// </summary>
    public void AddReferenceImage()
    {
        if (mapmgr.isCutomMap)
        {
            RemoveReferenceImage();
            return;
        }

        if(grid != null && mapmgr != null)
		{
            string[] paths = StandaloneFileBrowser.OpenFilePanel("Select a Reference Image", "", filters, false);

            if (paths.Length != 0)
            {
                byte[] byteArray = File.ReadAllBytes(paths[0]);
                // The 2x2 size is only a starting size; LoadImage resizes the texture to fit the
                // decoded image.
                Texture2D texture = new Texture2D(2, 2);

                if (texture.LoadImage(byteArray))
                {
                    // The pivot at Vector2.zero puts the sprite's origin at its bottom-left
                    // corner.
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

                    if (grid != null)
                    {
                        grid.AddOverlayToBG(sprite);
                        FindFirstObjectByType<OverlayManager>().SetOverlayViewer(sprite.texture);

                        overlaymgr.isoverlay = true;

                        OverlayEditButton.gameObject.SetActive(true);
                        overlaymgr.AddorRemoveOverlayBttn.GetComponentInChildren<TextMeshProUGUI>().text = "Remove Overlay";
                        overlaymgr.AddorRemoveOverlayBttn.colors = mapmgr.RemoveColor;
                        panner.SetZoom(1000f);
                        mapmgr.isCutomMap = true;

                        // Switches the map view off if it is on, so the map and the custom overlay
                        // are not both active.
                        if (mapmgr.IsMap)
                        {
                            mapmgr.ToggleMap();
                        }
                    }
                }
                else
                {
                    Debug.LogError("Failed to load the image. Make sure the file format is supported.");
                }
            }
        }
		else return;
    }

    /// <summary>
    /// Puts the overlay button and zoom into the custom-map state without loading an image, using
    /// the cached overlaymgr.
    /// </summary>
    public void SetCustomMapTab()
    {
        FindFirstObjectByType<OverlayManager>();
        overlaymgr.isoverlay = true;

        OverlayEditButton.gameObject.SetActive(true);
        overlaymgr.AddorRemoveOverlayBttn.GetComponentInChildren<TextMeshProUGUI>().text = "Remove Overlay";
        overlaymgr.AddorRemoveOverlayBttn.colors = mapmgr.RemoveColor;
        panner.SetZoom(1000f);
    }

    /// <summary>
    /// Resets only the overlay manager and the button. Unlike RemoveReferenceImage, it leaves the
    /// grid overlay and mapmgr.isCutomMap unchanged.
    /// </summary>
    public void ResetCustomMapTab()
    {
        overlaymgr.Reset();
        overlaymgr.AddorRemoveOverlayBttn.GetComponentInChildren<TextMeshProUGUI>().text = "Add Overlay";
        overlaymgr.AddorRemoveOverlayBttn.colors = mapmgr.AddColor;
    }

    /// <summary>
    /// Reverses AddReferenceImage and clears isCutomMap, so the next AddReferenceImage click opens
    /// the file panel again.
    /// </summary>
    public void RemoveReferenceImage()
    {
        if (grid != null && mapmgr != null)
        {
            overlaymgr.isoverlay = false;
            grid.RemoveOverlay();

            overlaymgr.Reset();
            overlaymgr.AddorRemoveOverlayBttn.GetComponentInChildren<TextMeshProUGUI>().text = "Add Overlay";
            overlaymgr.AddorRemoveOverlayBttn.colors = mapmgr.AddColor;
            mapmgr.isCutomMap = false;

            // The overlay edit button stays visible while the map view is on.
            if (!mapmgr.IsMap)
                OverlayEditButton.gameObject.SetActive(false);
            

        }
        else return;
    }

    /// <summary>
    /// Reads the whole file into memory and decodes it into a new texture; the return value of
    /// LoadImage is not checked.
    /// </summary>
    Texture2D LoadTextureFromFile(string filePath)
    {
        byte[] fileData = File.ReadAllBytes(filePath);
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(fileData);
        return texture;
    }

    #endregion

    #region Add Environment
    public void CenterCam()
	{
		panner.Center();
	}

    public void FocusDrawing()
    {
        panner.FocusDrawing();
    }

    public void TargetCanvas()
    {
        panner.TargetCanvas();
    }

    /// <summary>
    /// Environment placement methods enter edit mode first and then set help text before handing
    /// off to the asset or road tool.
    /// </summary>
    public void AddBush()
	{
		EditFocus();
		HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place]"));
		assettool.AddBush();
	}

	public void Road_Straight()
	{
		EditFocus();
		HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place Road]"),
			new KeyValuePair<Sprite, string>(HelperText.RotateKey, "[Rotate]"));
		roadtool.StraightRoad();
	}

	public void Road_T_Junction()
	{
		EditFocus();
		HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place Road]"),
			new KeyValuePair<Sprite, string>(HelperText.RotateKey, "[Rotate]"));
		roadtool.T_Junction();
	}

	public void Road_Bend_90()
	{
        EditFocus();
        HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place Road]"),
            new KeyValuePair<Sprite, string>(HelperText.RotateKey, "[Rotate]"));
        roadtool.Bend_90();
    }

	public void Road_Bend_45()
	{
        EditFocus();
        HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place Road]"),
            new KeyValuePair<Sprite, string>(HelperText.RotateKey, "[Rotate]"));
        roadtool.Bend_45();
    }

	public void Cross_Road()
	{
        EditFocus();
        HelperText.AddHelpText(new KeyValuePair<Sprite, string>(HelperText.LeftMouseButton, "[Place Road]"),
            new KeyValuePair<Sprite, string>(HelperText.RotateKey, "[Rotate]"));
        roadtool.Cross_Intersection();

    }

	#endregion

	#region Plot options

	/// <summary>
	/// Works as a toggle: when a plot is locked, this unlocks it. When nothing is locked and
	/// currentplot is null, nothing happens.
	/// </summary>
	public void LockPlot()
	{
		if (islocked)
		{
			UnlockPlot();
		}
		else if(currentplot != null)
		{
            currentplot.IsSelected = false;
            islocked = true;
            currentplot.islocked = true;
            currentplot.Deselect();

            LineGenerator currlinegen = currentplot.gameObject.GetComponent<LineGenerator>();

			if(currlinegen != null)
			{
				currlinegen.RotationButton.SetActive(false);
				// Hiding each point's image and turning off its grid-follow script stops the
				// plot's points from being seen or moved while the plot is locked.
				foreach (GameObject point in currlinegen.Points)
				{
					point.GetComponent<UnityEngine.UI.Image>().enabled = false;
					point.GetComponent<MoveWithGridScript>().enabled = false;
				}
			}

			if(LockPlotOption != null)
			{
				Button lockbutton = LockPlotOption.GetComponent<Button>();
				lockbutton.image.sprite = locked;
                lockprompt.text = "Unlock Plot";

                // ColorBlock is a struct, so it is copied, changed and assigned back; changing
                // lockbutton.colors in place would not take effect.
                ColorBlock colors = lockbutton.colors;
                colors.normalColor = Color.white;
                lockbutton.colors = colors;
			}

			objectSelect.Selected = null;
		}
    }

    /// <summary>
    /// islocked is cleared even when currentplot is null. In that case the points, the button and
    /// LockPlotOption are left as they are.
    /// </summary>
    public void UnlockPlot()
    {
        islocked = false;

        if (currentplot != null)
        {
            currentplot.islocked = false;

            LineGenerator currlinegen = currentplot.gameObject.GetComponent<LineGenerator>();

            if (currlinegen != null)
            {
                foreach (GameObject point in currlinegen.Points)
                {
                    point.GetComponent<UnityEngine.UI.Image>().enabled = true;
                    point.GetComponent<MoveWithGridScript>().enabled = true;
                    Button b = point.gameObject.GetComponent<Button>();
                    // Black with alpha 0 makes the normal state of each point's button fully
                    // transparent.
                    Color c = Color.black;
                    c.a = 0;
                    ColorBlock colors = b.colors;
                    colors.normalColor = c;
                    b.colors = colors;
                }
            }

            if (LockPlotOption != null)
            {
                Button lockbutton = LockPlotOption.GetComponent<Button>();
                lockbutton.image.sprite = unlocked;
                // An unlocked button is drawn in white at 0.3 alpha, while a locked one is fully
                // opaque white.
                Color unlockedColour = Color.white;
                unlockedColour.a = 0.3f;
                lockprompt.text = "Lock Plot";

                ColorBlock colors = lockbutton.colors;
                colors.normalColor = unlockedColour;
                lockbutton.colors = colors;
            }

            LockPlotOption.SetActive(false);
        }
    }

	/// <summary>
	/// Changes only the flag and the button appearance and leaves plot points untouched; SetLock
	/// below does the same for the locked state.
	/// </summary>
	public void SetUnlock()
	{
        if (LockPlotOption != null)
        {
            islocked = false;
            Button lockbutton = LockPlotOption.GetComponent<Button>();
            lockbutton.image.sprite = unlocked;
            Color unlockedColour = Color.white;
            unlockedColour.a = 0.3f;
            lockprompt.text = "Lock Plot";

            ColorBlock colors = lockbutton.colors;
            colors.normalColor = unlockedColour;
            lockbutton.colors = colors;
        }
    }

    public void SetLock()
    {
        if (LockPlotOption != null)
        {
			islocked = true;
            Button lockbutton = LockPlotOption.GetComponent<Button>();
            lockbutton.image.sprite = locked;
            lockprompt.text = "Unlock Plot";

            ColorBlock colors = lockbutton.colors;
            colors.normalColor = Color.white;
            lockbutton.colors = colors;

			// Also clears the panner's interacting object and the current selection, so the plot
			// is not still being dragged or selected once it is locked.
			panner.InteractingObj = null;
			objectSelect.Selected = null;
        }
    }

	/// <summary>
	/// Hides the lock option while the delete confirmation is showing.
	/// </summary>
	public void PlotDeletePrompt()
	{
		PlotDeleteCheck.SetActive(true);
		LockPlotOption.SetActive(false);
	}

	/// <summary>
	/// Destroy removes the object at the end of the frame. When PlotDeletePrompt ran first,
	/// LockPlotOption is already hidden, so ExitMenu skips the plot-mesh check.
	/// </summary>
	public void PlotConfirmDelete()
	{
		PlotDeleteCheck.SetActive(false);
		if (currentplot != null)
		{
			Destroy(currentplot.gameObject);
		}
		ExitMenu();
		LockPlotOption.SetActive(false);
    }

    #endregion

    #region Select Tool
    /// <summary>
    /// Uses the SelectionManager last found by EditFocus.
    /// </summary>
    public void SelectTool()
	{
		SelectMngr.SelectTool();
	}

    #endregion


    #region Other Functions

	/// <summary>
	/// Only the direct children of each addon are changed. A child that has an Image has only the
	/// image changed, even if it also has text. This method sets alpha to 1, and DeToggleAddons
	/// sets it to 0.5.
	/// </summary>
	public void ToggleAddons()
	{
		foreach (GameObject addon in Addons)
		{
			// Go through the children of each addon and make their images and texts fully opaque
			foreach (Transform child in addon.transform)
			{
				var image = child.GetComponent<Image>();
				if (image != null)
				{
					var tempColor = image.color;
					tempColor.a = 1;
					image.color = tempColor;
				}
				else
				{
					var text = child.GetComponent<TextMeshProUGUI>();
					if (text != null)
					{
						var tempColor = text.color;
						tempColor.a = 1;
						text.color = tempColor;
					}
				}
			}
		}
	}

    public void DeToggleAddons()
    {
        foreach (GameObject addon in Addons)
        {
            // Go through the children of each addon and set the alpha of their images and texts to 50%
            foreach (Transform child in addon.transform)
            {
                var image = child.GetComponent<Image>();
                if (image != null)
                {
                    var tempColor = image.color;
                    tempColor.a = 0.5f;
                    image.color = tempColor;
                }
                else
                {
                    var text = child.GetComponent<TextMeshProUGUI>();
                    if (text != null)
                    {
                        var tempColor = text.color;
                        tempColor.a = 0.5f;
                        text.color = tempColor;
                    }

                }
            }
        }
    }


    /// <summary>
    /// When the key is missing, autosave defaults to on and 1 is stored. Any stored value other
    /// than 1 counts as off.
    /// </summary>
    public void InitializeAutoSave()
    {
        if (PlayerPrefs.HasKey("AutoSaveEnabled"))
        {
            int valueInPrefs = PlayerPrefs.GetInt("AutoSaveEnabled");
            AutoSaveOn = valueInPrefs == 1;
        }
        else
        {
            PlayerPrefs.SetInt("AutoSaveEnabled", 1);
            AutoSaveOn = true;
        }
        SetAutoSave();
    }
    /// <summary>
    /// The new state is written to PlayerPrefs right away, so it carries over to the next
    /// InitializeAutoSave.
    /// </summary>
    public void ToggleAutoSaveState()
    {
        AutoSaveOn = !AutoSaveOn;
        PlayerPrefs.SetInt("AutoSaveEnabled", AutoSaveOn ? 1 : 0);
        SetAutoSave();
    }
    /// <summary>
    /// Shows exactly one of the two toggle objects and sends a status prompt on every call,
    /// including the one made at startup.
    /// </summary>
    private void SetAutoSave()
    {
        if (AutoSaveOn)
        {
            AutoSaveOnToggle.SetActive(true);
            AutoSaveOffToggle.SetActive(false);
            Prompt.SendPrompt("AutoSave Enabled", true);
        }
        else
        {
            AutoSaveOnToggle.SetActive(false);
            AutoSaveOffToggle.SetActive(true);
            Prompt.SendPrompt("AutoSave Disabled", true);
        }
    }


    #endregion
}
