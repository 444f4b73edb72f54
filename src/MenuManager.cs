/*
 * Runs the file and export menus: it creates, loads and saves drawings, switches the view into and
 * out of an export layout, and renders that layout to a PNG. Blank, loaded and recent drawings all
 * start from CreateBlankDrawing. That method swaps out the prefab instance held in CurrentDrawing
 * and then looks up the components that belong to the drawing again, so Load only hands a fresh,
 * empty drawing to SaveManager. InitExportMode enters export mode. ExportDrawing copies the title
 * block and logo into DrawingOverlay, captures the camera and ends in ExitExportMode, which
 * removes those copies. The company logo moves between the file picker, the two logo images and
 * PlayerPrefs as Base64 PNG data.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SFB;
using UnityEngine.EventSystems;
public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Template choice read by CreateDrawing. BlankDrawingSelect and MapDrawingSelect keep it and
    /// MapDrawing from both being true, though both can be false at once.
    /// </summary>
    [Header("")]
    public bool BlankDrawing = true;


    /// <summary>
    /// Set false after the first entry into export mode, so LoadDefaults is called from
    /// InitExportMode at most once in this component's lifetime.
    /// </summary>
    private bool OnFirstOpen = true;

    [Header("")]
    public Camera cam;

    private Toolbar tb;
    private SelectModeScript selectmode;
    private SaveManager saveManager;
    private DrawingManager drawingManager;
    private OverlayManager overlayManager;
    private MessagePromptScript prompt;
    /// <summary>
    /// Looked up again after each new drawing is instantiated, and null until the first one. Save
    /// and SaveAs skip the toggle reset while it is null.
    /// </summary>
    private LayerScript layerscript;
    private SelectionManager selectionmanager;

    [Header("")]
    public GameObject CurrentDrawing;
    [Header("Filename Input")]
    public TMP_InputField Filename;

    [Header("DrawingNameText")]
    public TextMeshProUGUI Drawingnametext;
    [Header("")]
    public GameObject FileMenu;
    [Header("")]
    public GameObject BlankDrawingPrefab;

    [Header("New Drawing UI")]
    public GameObject NewDrawingUI;

    public bool MapDrawing;

    [Header("")]
    public GameObject ToolSelection;

    [Header("UI")]
    public GameObject Toolbar;
    public GameObject NavMenus;
    public GameObject MainToolsContent;
    public GameObject Tools;
    public GameObject Menu;
    public GameObject BottomBar;
    public GameObject ExportMode;
    public GameObject TittleBlock;
    private ObjectSelectManager objectSelectManager;
    private RecentDrawingScript recentDrawingManager;
    private TextEditorScript TextEditor;
    private ShapeEditorScript ShapeEditor;

    /// <summary>
    /// File-type filter for the logo picker, set in Start per platform. Windows gets a list of
    /// extensions, macOS a bare extension, and any other platform leaves it null.
    /// </summary>
    private string filters;

    public GameObject CompanyLogo;
    public Toggle isLogo;
    public TitleBlockScript titleBlockScript;
    public LegendScript legendScript;

    [Header("ExportMode")]
    public GameObject ExportModeMenu;
    public GameObject ExportViewer;
    public RenderTexture cameraViewTexture;

    [Header("NavMenuButtons")]

    public Button FileButton;
    public Button ViewButton;
    public Button HelpButton;

    public GameObject DrawingOverlay; 
    public ExportModeNavigator exportnav;
    private ShapeTool shapetool;
    private PlotTool plotTool;
    private DrainageTool drainTool;

    /// <summary>
    /// File name part of the last export path, used only in the success prompt.
    /// </summary>
    private string ExportName;

    [Header("")]
    public Toggle istitleBlock;
    public Toggle isLegend;
    public Image Logo;
    public Image LogoButton;
    public GameObject ExportButton;

    public Button BlankSelectButton;
    public Button MapSelectButton;

    /// <summary>
    /// Normal and selected tint that SetButtonCol gives the two template buttons.
    /// </summary>
    public Color SelectedCol;
    public Color DeSelectedCol;
    /// <summary>
    /// Order matters here. The lookups must run before CreateBlankDrawing, which uses tb,
    /// selectmode and overlayManager. The filename is set first, so the startup drawing is named
    /// "Untitled". ToolSelection stays hidden until CreateBlankDrawing shows it again.
    /// </summary>
    public void Start()
    {

        BlankDrawing = true;
        ToolSelection.SetActive(false);    

        tb = FindFirstObjectByType<Toolbar>();
        selectmode = FindFirstObjectByType<SelectModeScript>();
        overlayManager = FindFirstObjectByType<OverlayManager>();
        prompt = FindFirstObjectByType<MessagePromptScript>();
        selectionmanager = FindFirstObjectByType<SelectionManager>();
        recentDrawingManager = FindFirstObjectByType<RecentDrawingScript>();
        TextEditor = FindFirstObjectByType<TextEditorScript>();
        ShapeEditor = FindFirstObjectByType<ShapeEditorScript>();

        Toolbar.SetActive(true);
        FileMenu.SetActive(false);
        DrawingOverlay.SetActive(false);
        Filename.text = "Untitled";

        CreateBlankDrawing();


        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
        {
            filters = "Image files;*.png;*.jpg;*.jpeg;";
        }
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
            filters = "png";
        }
        else
        {
            Debug.LogError("Unsupported platform for update check.");

        }

    }

    /// <summary>
    /// Resets the layer toggles before writing, then saves through SaveManager, which is looked up
    /// again on each call. After saving, any CopyTarget held by ObjectSelectManager is destroyed.
    /// </summary>
    public void Save()
    {
        if (layerscript != null)
        {
            layerscript.ResetLayerToggles();
        }

        saveManager = FindFirstObjectByType<SaveManager>();
        saveManager.SaveDrawing(false);

        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();

        if (objectSelectManager != null && objectSelectManager.CopyTarget != null)
        {
            Debug.Log("Destoryed Saved");
            Destroy(objectSelectManager.CopyTarget);
        }
    }
    /// <summary>
    /// Same steps as Save, with true passed to SaveDrawing instead of false.
    /// </summary>
    public void SaveAs()
    {
        if (layerscript != null)
        {
            layerscript.ResetLayerToggles();
        }
        
        saveManager = FindFirstObjectByType<SaveManager>();
        saveManager.SaveDrawing(true);

        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();

        if (objectSelectManager != null && objectSelectManager.CopyTarget != null)
        {
            Debug.Log("Destoryed Saved");
            Destroy(objectSelectManager.CopyTarget);
        }

    }
    /// <summary>
    /// Offers a single file with the drainage extension, and an empty result leaves the current
    /// drawing untouched. A fresh blank drawing is built first so LoadDrawing fills an empty
    /// instance. The path is then added to the recent list.
    /// </summary>
    public void Load()
    {
        FileMenu.SetActive(false);

        var paths = StandaloneFileBrowser.OpenFilePanel("Load Drawing", "", "drainage", false);
        if (paths.Length > 0)
        {
            CreateBlankDrawing();

            // Use the selected file path
            saveManager = FindFirstObjectByType<SaveManager>();
            saveManager.LoadDrawing(paths[0],true);

            recentDrawingManager.UpdateList(paths[0]);
        }
    }
    /// <summary>
    /// Loads only the first path, in the same way as Load, but does not add it to the recent list.
    /// An empty array only closes the file menu.
    /// </summary>
    public void LoadRecentDrawing(string[] filepaths)
    {
        FileMenu.SetActive(false); 

        if (filepaths.Length > 0)
        {
            CreateBlankDrawing();

            // Use the selected file path
            saveManager = FindFirstObjectByType<SaveManager>();
            saveManager.LoadDrawing(filepaths[0], true);
        }
    }
    /// <summary>
    /// Toggles export mode: if the export menu is already showing it exits and restores the button
    /// label, otherwise it enters. The selection, select and zoom flags are cleared first in both
    /// cases.
    /// </summary>
    public void InitExportMode()
    {
        if (selectionmanager != null)
        {
            // ensure no conflict with other singled mode
            selectionmanager.isSelectionMode = false;
            selectionmanager.is_selecttool = false;
            selectionmanager.is_zoomtool = false;
        }

        if (ExportModeMenu.activeSelf)
        {
            ExitExportMode();
            ExportButton.GetComponentInChildren<TextMeshProUGUI>().text = "Export";
        }
        else
        {
            ExportModeMenu.SetActive(true);
            ExportButton.GetComponentInChildren<TextMeshProUGUI>().text = "Exit";

            // The first Camera found now renders into cameraViewTexture instead of the screen,
            // until ExitExportMode sets its target back to null.
            FindFirstObjectByType<Camera>().targetTexture = cameraViewTexture;
            FileMenu.SetActive(false);

            // File, View and Help are disabled and their labels hidden while exporting.
            // ExitExportMode turns both back on.
            FileButton.interactable = false;
            ViewButton.interactable = false;
            HelpButton.interactable = false;

            FileButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = false;
            ViewButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = false;
            HelpButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = false;

            DeselectAllObjects();

            // Title block and logo visibility follow their toggles each time the mode is entered.
            if(istitleBlock.isOn)
            {
                TittleBlock.SetActive(true);
            }
            else 
            {
                TittleBlock.SetActive(false);
            }
            if (isLogo.isOn)
            {
                CompanyLogo.SetActive(true);
            }
            else
            {
                CompanyLogo.SetActive(false);
            }

            titleBlockScript.Repositionblocks();

            // The legend is configured only when it has no entries, so a legend built earlier is
            // kept.
            if (legendScript.LegendList.Count <= 0)
            {
                legendScript.ConfigureLegend();
            }

            // Default title blocks are considered only on the first entry, and LoadDefaults itself
            // also skips when blocks already exist.
            if (OnFirstOpen)
            {
                LoadDefaults();
                OnFirstOpen=false;
            }

            // If a logo was stored by SaveLogo, it replaces whatever logo is currently shown.
            LoadLogo();

            if (exportnav != null)
            { 
                exportnav.InitExportModeNavigation();
            }


        }

    }

    /// <summary>
    /// Undoes InitExportMode. The camera renders to the screen again and the nav buttons and labels
    /// return. Every child of DrawingOverlay is destroyed, which removes the copies made by
    /// TransferOverlay. Control then goes back to SelectionManager's selection mode.
    /// </summary>
    public void ExitExportMode()
    {
        FindFirstObjectByType<Camera>().targetTexture = null;

        FileButton.interactable = true;
        ViewButton.interactable = true;
        HelpButton.interactable = true;

        FileButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = true;
        ViewButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = true;
        HelpButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().enabled = true;

        ExportModeMenu.SetActive(false);

        foreach (Transform child in DrawingOverlay.transform)
        {
            Destroy(child.gameObject);
        }

        DrawingOverlay.SetActive(false);
        ExportButton.GetComponentInChildren<TextMeshProUGUI>().text = "Export";

        if (selectionmanager != null)
        {
            selectionmanager.SelectionMode();
        }

    }
    /// <summary>
    /// Clears the selection on chambers, shapes, drawn lines, text boxes and plots, and hides
    /// chamber attach-point images. It runs only when ShapeTool, PlotTool and DrainageTool are all
    /// found; if any one is missing, nothing is deselected. Each child under those parents must
    /// carry the component fetched for it.
    /// </summary>
    private void DeselectAllObjects()
    {
        shapetool = FindFirstObjectByType<ShapeTool>();
        plotTool = FindFirstObjectByType<PlotTool>();
        drainTool = FindFirstObjectByType<DrainageTool>();

        if (shapetool != null && plotTool != null && drainTool != null)
        {
            foreach (Transform child in drainTool.lineparent)
            {
                lineController line = child.GetComponent<lineController>();
                foreach (ChamberProperties chamb in line.dots)
                {
                    chamb.Deselect();

                    if (chamb.AttachPointA != null)
                    {
                        chamb.AttachPointA.GetComponent<Image>().enabled = false;
                    }
                    if (chamb.AttachPointB != null)
                    {
                        chamb.AttachPointB.GetComponent<Image>().enabled = false;
                    }
                }
            }

            foreach (Transform child in shapetool.SquareParent)
            {
                child.GetComponent<ShapeScript>().Deselect();
                
            }
            foreach (Transform child in shapetool.CircleParent)
            {

                child.GetComponent<ShapeScript>().Deselect();

            }

            foreach (Transform child in shapetool.LineParent)
            {

                LineDrawController linecont = child.gameObject.GetComponent<LineDrawController>();
                if (linecont != null)
                {
                    foreach (Transform segmentButton in linecont.linebttnParent)
                    {
                        LineSegmentScript script = segmentButton.GetComponent<LineSegmentScript>();
                        if (script != null)
                        {
                            script.DeselectLine();
                        }

                    }
                }

                foreach (var point in linecont.Points)
                {
                    point.GetComponent<LinePointScript>().Deselect();
                }

            }
            foreach (Transform child in shapetool.TextParent)
            {

                child.GetComponent<TextBoxScript>().Deselect();

            }

            foreach (Transform child in plotTool.ParentPlots)
            {

                child.GetComponent<MeshClickHandler>().Deselect();

            }




        }

    }

    /// <summary>
    /// The 2x2 size is only a starting point, since LoadImage resizes the texture to the image.
    /// Both logo images get the same sprite, with its pivot at the bottom-left corner. The choice
    /// is not stored until SaveLogo runs, and a file that fails to decode leaves the old logo in
    /// place.
    /// </summary>
    public void SetCompanyLogo()
    {
        var paths = StandaloneFileBrowser.OpenFilePanel("Select Logo", "", filters, false);
        if (paths.Length > 0)
        {
            // load file
            byte[] fileData = File.ReadAllBytes(paths[0]);

            // load into a texture
            Texture2D texture = new Texture2D(2, 2);
            if (texture.LoadImage(fileData))
            {
                // create sprite
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                Logo.sprite = sprite;
                LogoButton.sprite = sprite;

            }
            else
            {
                Debug.LogError("Failed to load the image. Make sure the file format is supported.");
            }
        }
    }
    /// <summary>
    /// Does nothing unless exportnav is assigned, since it supplies the page orientation. Selection
    /// is cleared and the title block and logo are copied into DrawingOverlay before the capture.
    /// </summary>
    public void ExportDrawing()
    {
        if (exportnav != null)
        {
            DeselectAllObjects();
            TransferOverlay();
            FileMenu.SetActive(false);

            int width;
            int height;

            // Size depends on system memory as reported in megabytes. Below 4096 the image is
            // 1920x1080, otherwise 3840x2160, with width and height swapped for portrait. For
            // example, 8192 MB in portrait gives 2160 wide by 3840 high.
            if (SystemInfo.systemMemorySize < 4096)
            {
                if (exportnav.isPortrait)
                {
                    width = 1080;
                    height = 1920;
                }
                else
                {
                    width = 1920;
                    height = 1080;
                }
            }
            else
            {
                if (exportnav.isPortrait)
                {
                    width = 2160;
                    height = 3840;
                }
                else
                {
                    width = 3840;
                    height = 2160;
                }
            }


             // Create a high-resolution RenderTexture
            RenderTexture highResRenderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.Default);
            highResRenderTexture.antiAliasing = 8; // Enable MSAA with 8 samples

            // Set the camera's targetTexture to the high-res render texture
            cam.targetTexture = highResRenderTexture;
            cam.Render(); // Manually render the camera

            // Reset the camera's target texture
            cam.targetTexture = null;

            // Copy the RenderTexture to a Texture2D
            Texture2D texture = new Texture2D(highResRenderTexture.width, highResRenderTexture.height, TextureFormat.RGBA32, false);
            RenderTexture.active = highResRenderTexture; // Set it as active
            // ReadPixels copies from RenderTexture.active, which is why the active texture is set
            // on the line before.
            texture.ReadPixels(new Rect(0, 0, highResRenderTexture.width, highResRenderTexture.height), 0, 0);
            texture.Apply(); // Upload the texture data to the GPU

            // Encode the texture to PNG
            byte[] bytes = texture.EncodeToPNG();

            // Cleanup
            cam.targetTexture = null;
            RenderTexture.active = null;
            Destroy(highResRenderTexture);

        
            ExtensionFilter[] filters = new ExtensionFilter[] { new ExtensionFilter("PNG Files", "png") };

            // Save the file
            string savePath = SFB.StandaloneFileBrowser.SaveFilePanel("Save Image", "", "untitled.png", filters);
            // The image is already encoded before the dialog opens. An empty path leaves nothing
            // written, but the texture is still destroyed and export mode still exits.
            if (!string.IsNullOrEmpty(savePath))
            {
                ExportName = Path.GetFileName(savePath);

                File.WriteAllBytes(savePath, bytes);

                // Hands the saved PNG to the operating system through a file URL.
                Application.OpenURL("file://" + savePath);
                prompt.SendPrompt("'" + ExportName + "' Saved Successfully", true);
            }

            // Destroy the texture after operations
            Destroy(texture);

            // Leaves export mode whether or not the image was saved, which also destroys the
            // overlay copies.
            ExitExportMode();
        }
    }

    /// <summary>
    /// The title block copy is pivoted and anchored at the bottom-right with zero offset, so it
    /// sits in that corner, and its "Blocks" child is moved to the copy's local origin. The logo
    /// copy keeps its anchors and is offset 10 units right and 10 up from them.
    /// </summary>
    private void TransferOverlay()
    {


        DrawingOverlay.SetActive(true);

        GameObject titleblock = Instantiate(titleBlockScript.gameObject,DrawingOverlay.transform);
        RectTransform titlerect = titleblock.GetComponent<RectTransform>();
        titlerect.pivot = new Vector2(1, 0f);
        GameObject blocks = titleblock.transform.Find("Blocks").gameObject;

        if (blocks != null)
        {
            RectTransform rectTransform = blocks.GetComponent<RectTransform>();
            rectTransform.localPosition = new Vector2(0,0);
        }

        titlerect.anchorMin= new Vector2(1, 0f); // Bottom-right
        titlerect.anchorMax = new Vector2(1, 0f); // Bottom-right
        titlerect.anchoredPosition = Vector2.zero; // Adjust offset


        GameObject logo = Instantiate(CompanyLogo.gameObject, DrawingOverlay.transform);
        RectTransform logoRect = logo.GetComponent<RectTransform>();
        logoRect.anchoredPosition= new Vector2(10, 10);
    }

    /// <summary>
    /// Destroys the current drawing and builds no replacement.
    /// </summary>
    public void StopLoad()
    {
        Destroy(CurrentDrawing);
    }

    /// <summary>
    /// Works as a toggle. Choosing Blank clears Map. Pressing Blank again while it is chosen leaves
    /// neither template selected, and CreateDrawing then prompts instead of creating a drawing.
    /// </summary>
    public void BlankDrawingSelect()
    {
        if(BlankDrawing == false)
        {
            BlankDrawing = true;
            MapDrawing = false;
            SetButtonCol(BlankSelectButton,true);
            SetButtonCol(MapSelectButton,false);
        }
        else 
        {
            BlankDrawing = false;
            SetButtonCol(BlankSelectButton,false);
        }
    }
    /// <summary>
    /// Mirror of BlankDrawingSelect with the two templates swapped.
    /// </summary>
    public void MapDrawingSelect()
    {
        if (MapDrawing == false)
        {
            MapDrawing = true;
            BlankDrawing = false;
            SetButtonCol(BlankSelectButton, false);
            SetButtonCol(MapSelectButton, true);
        }
        else
        {
            MapDrawing = false;
            SetButtonCol(MapSelectButton,false);
        }
    }

    /// <summary>
    /// Button.colors returns a struct copy, so the changed block must be assigned back for the new
    /// colours to take effect.
    /// </summary>
    private void SetButtonCol(Button button, bool isSelected)
    {
        var colors = button.colors;
        if (isSelected)
        {
            colors.normalColor = SelectedCol;
            colors.selectedColor = SelectedCol;
        }
        else
        {
            colors.normalColor = DeSelectedCol;
            colors.selectedColor = DeSelectedCol;
        }
        button.colors = colors;

    }

    /// <summary>
    /// Needs a non-empty name. Blank is checked before Map. With neither template chosen, the user
    /// is prompted and no drawing is made.
    /// </summary>
    public void CreateDrawing()
    {
        if (Filename.text != string.Empty || Filename.text == "Untitled")
        {
            if (BlankDrawing)
            {
                CreateBlankDrawing();
            }
            else if (MapDrawing)
            {
                CreateMapDrawing();
            }
            if (!BlankDrawing && !MapDrawing)
            {
                Debug.Log("No Template Selected");
                prompt.SendPrompt("Select a template to create a drawing!", false);
            }
        }
        else
        {
            Debug.LogWarning("Filename not entered!");
            prompt.SendPrompt("Drawing Name is empty!", false);
        }

    }

    /// <summary>
    /// Replaces CurrentDrawing with a new prefab instance parented to the camera and named after
    /// the filename field. Drawing components are looked up only after the instantiation, so tb,
    /// layerscript and drawingManager bind to the new instance. It then starts selection, picks the
    /// drain tool, applies a grid value of 0.92 now and again after a short delay, and sets zoom to
    /// 300.
    /// </summary>
    public void CreateBlankDrawing()
    {
        NewDrawingUI.SetActive(false);
        tb.ExitMenu();

        if (CurrentDrawing != null)
        {
            // Hidden at once, so the lookups below find the new drawing's components and not those of
            // the old one, which is destroyed only at the end of the frame.
            CurrentDrawing.SetActive(false);
            Destroy(CurrentDrawing);
        }

        GameObject drawing = Instantiate(BlankDrawingPrefab, cam.transform);
        drawing.name = Filename.text;

        tb.FindVitalComponents();
        layerscript = FindFirstObjectByType<LayerScript>();

        if (layerscript != null)
        { 
            layerscript.ResetLayerToggles();
        }

        drawingManager = FindFirstObjectByType<DrawingManager>();
        drawingManager.GetDrawingInfo();
        CurrentDrawing = drawing;

        ToolSelection.SetActive(true);
        ToolSelection.GetComponent<SelectionManager>().StartUpSequence();
        selectmode.DrainTool();
        Drawingnametext.text = drawing.name;

        overlayManager.GridSlider.value = 0.92f;
        overlayManager.UpdateGridOpacity();
        StartCoroutine(SetGridValues());
        

        PanScript panscript= FindFirstObjectByType<PanScript>();
        panscript.SetZoom(300);
    }

    /// <summary>
    /// Applies the same 0.92 grid value once more, after 0.1 seconds of scaled game time.
    /// </summary>
    IEnumerator SetGridValues()
    {
        yield return new WaitForSeconds(0.1f);
        overlayManager.GridSlider.value = 0.92f;
        overlayManager.UpdateGridOpacity();
    }

    /// <summary>
    /// Same steps as CreateBlankDrawing up to naming. It only moves the grid slider without calling
    /// UpdateGridOpacity, sets no zoom, and calls ToggleMap on a MapManager if one is found.
    /// </summary>
    public void CreateMapDrawing()
    {
        NewDrawingUI.SetActive(false);
        tb.ExitMenu();

        if (CurrentDrawing != null)
        {
            // Hidden at once, so the lookups below find the new drawing's components and not those of
            // the old one, which is destroyed only at the end of the frame.
            CurrentDrawing.SetActive(false);
            Destroy(CurrentDrawing);
        }

        GameObject drawing = Instantiate(BlankDrawingPrefab, cam.transform);
        drawing.name = Filename.text;

        tb.FindVitalComponents();
        layerscript = FindFirstObjectByType<LayerScript>();

        if (layerscript != null)
        {
            layerscript.ResetLayerToggles();
        }

        drawingManager = FindFirstObjectByType<DrawingManager>();
        drawingManager.GetDrawingInfo();
        CurrentDrawing = drawing;

        ToolSelection.SetActive(true);
        ToolSelection.GetComponent<SelectionManager>().StartUpSequence();
        selectmode.DrainTool();
        Drawingnametext.text = drawing.name;

        overlayManager.GridSlider.value = 0.92f;


        MapManager mapManager = FindFirstObjectByType<MapManager>();

        if(mapManager != null)
        {
            mapManager.ToggleMap();
        }

    }

    /// <summary>
    /// Clears the name field and gives it focus for typing.
    /// </summary>
    public void ResetFileName()
    {
        Filename.text = "";
        Filename.ActivateInputField();
    }

    /// <summary>
    /// Adds four placeholder blocks, the date being today as day, month and two-digit year. This
    /// happens only when the title block has none, so existing blocks are not duplicated.
    /// </summary>
    public void LoadDefaults()
    {

        if(titleBlockScript.blocks.Count==0)
        {
            titleBlockScript.ImportBlock("Site Address","Address Details",true);
            titleBlockScript.ImportBlock("Client","Client Details", true);
            titleBlockScript.ImportBlock("Revision", "01", true);
            titleBlockScript.ImportBlock("Date", System.DateTime.Today.ToString("dd/MM/yy"), true);
        }
    }
    /// <summary>
    /// Stores the logo as Base64 PNG text in PlayerPrefs under LogoImage, for LoadLogo to read
    /// back. It is skipped when there is no sprite or when the sprite carries the name compared
    /// here.
    /// </summary>
    public void SaveLogo()
    {
        if (Logo != null && Logo.sprite != null && Logo.sprite.name != "Elverex Lines")
        {
            byte[] bytes = Logo.sprite.texture.EncodeToPNG();
            PlayerPrefs.SetString("LogoImage", System.Convert.ToBase64String(bytes));
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Reverses SaveLogo, and keeps the current logo when no key is stored. Like SetCompanyLogo, it
    /// starts from a 2x2 texture that LoadImage resizes, and sets both logo images.
    /// </summary>
    public void LoadLogo()
    {
        if (PlayerPrefs.HasKey("LogoImage"))
        {
            byte[] bytes = System.Convert.FromBase64String(PlayerPrefs.GetString("LogoImage"));
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            Logo.sprite = sprite;
            LogoButton.sprite = sprite;
        }
    }

    /// <summary>
    /// Opens a web address through the OpenURL coroutine.
    /// </summary>
    public void LoadURL(string URL)
    {
        StartCoroutine(OpenURL(URL));
    }

    /// <summary>
    /// Opens the address only when a network is reachable and it starts with "http", which also
    /// admits https; anything else is only logged. The coroutine ends after yielding one frame.
    /// </summary>
    private IEnumerator OpenURL(string URL)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable && URL.StartsWith("http")) 
        {
            Application.OpenURL(URL);
        }
        else
        {
            Debug.LogWarning("Invalid URL or no internet connection.");
        }
        yield return null;
    }

    /// <summary>
    /// Deselects chambers, squares, circles, text boxes and plots other than the given object. It
    /// runs only when all three tools are found and the exception is not tagged "Aco". The
    /// exception must not be null, because its tag is read. Unlike DeselectAllObjects, it leaves
    /// attach points and drawn lines alone and skips null chambers.
    /// </summary>
    public void DeselectObjectsExcept(GameObject exception)
    {
        shapetool = FindFirstObjectByType<ShapeTool>();
        plotTool = FindFirstObjectByType<PlotTool>();
        drainTool = FindFirstObjectByType<DrainageTool>();

        if (shapetool != null && plotTool != null && drainTool != null && exception.tag!= "Aco")
        {
            foreach (Transform child in drainTool.lineparent)
            {
                lineController line = child.GetComponent<lineController>();
                foreach (ChamberProperties chamb in line.dots)
                {
                    if (chamb != null)
                    { 
                        if (chamb.gameObject != exception)
                        {
                            chamb.Deselect();
                        }
                    }
                }
            }

            foreach (Transform child in shapetool.SquareParent)
            {
                if (child.gameObject != exception)
                {
                    child.GetComponent<ShapeScript>().Deselect();
                }
            }
            foreach (Transform child in shapetool.CircleParent)
            {
                if (child.gameObject != exception)
                {
                    child.GetComponent<ShapeScript>().Deselect();
                }
            }
            foreach (Transform child in shapetool.TextParent)
            {
                if (child.gameObject != exception)
                {
                    child.GetComponent<TextBoxScript>().Deselect();
                }
            }
            foreach (Transform child in plotTool.ParentPlots)
            {
                if (child.gameObject != exception)
                {
                    child.GetComponent<MeshClickHandler>().Deselect();
                }
            }
        }

    }
}
