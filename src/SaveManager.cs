/*
 * Saves a drainage drawing to a JSON file and rebuilds it again on load. Saving walks the scene
 * containers for chambers and drains, pipe lines, dimensions, plots, shapes, line shapes, text
 * boxes, assets, defects and title blocks, copies each into a nested [Serializable] record, and
 * writes one Serializablelist with JsonUtility, with the map or custom overlay image embedded as
 * base64 PNG when there is one. Loading reads the same records and rebuilds the environment,
 * settings, defects and title blocks within the call; coroutines then create dots and lines on
 * later frames and link each line to its dots through shared code strings. Saving is started by
 * Ctrl+S, by callers of SaveDrawing, and on quit when auto-save is on; quitting writes either to
 * the current path or to a rolling folder of timestamped backups. The scene managers are found
 * with FindFirstObjectByType in Awake and again where they are used, and filePath is state shared
 * between save, load and the load-complete messages.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Linq;
using SFB;
using TMPro;
using UnityEngine.UI;
using System;
using UnityEngine;


/// <summary>
/// Holds the prefab and parent slots that loading instantiates into, the scene managers it talks
/// to, and the lists from the latest save. Each parent transform is also the container that saving
/// scans, so one slot serves both directions and must point at the same object for a drawing to
/// round-trip.
/// </summary>
public class SaveManager : MonoBehaviour
{
    private ObjectSelectManager ObjectSelectManager;
    private LicenseManager licensemanager;

    string saveFileName = "savedDrawing.drainage";
    private MenuManager menuManager;
    private ChambersManager chambersManager;
    private DrawingManager drawingManager;
    private Toolbar tb;
    private MessagePromptScript promptscript;
    private GoogleMapsScript gmapscript;
    private PanScript panner;
    private GridManager grid;
    private ActionManager actionManager;
    private LayerScript layerscript;
    private ChamberStyleManager CSM;
    /// <summary>
    /// saveFilePath is built once in Awake from the persistent data folder and saveFileName.
    /// filePath holds the path of the most recent save or load; LoadDrainage reads it after the
    /// load coroutines finish to decide whether to warn that the opened drawing is an auto-save
    /// backup.
    /// </summary>
    private string saveFilePath;
    private string filePath;
    /// <summary>
    /// Progress counters shared by LoadDots and LoadLines: totalItems is the number of dots plus
    /// lines, and itemsProcessed grows by one for each created object. With 30 dots and 20 lines,
    /// totalItems is 50 and the prompt shows 50% after the 25th object.
    /// </summary>
    private int totalItems;
    private int itemsProcessed;


    /// <summary>
    /// Prefabs and parent for dimensions. LoadEnvironment clones BracketPrefab for the B1, B2, Line
    /// and Area parts and TextPrefab_Dim for the Text part; saving scans the children of
    /// DimensionParent.
    /// </summary>
    [Header("Dimension Variables")]
    public Transform DimensionParent;
    public GameObject BracketPrefab;
    public GameObject TextPrefab_Dim;

    /// <summary>
    /// Shape slots. Each parent is scanned on save and receives clones on load, so squares,
    /// circles, line shapes and text boxes stay in separate containers and in separate lists in the
    /// file.
    /// </summary>
    [Header("Shape Variables")]
    public GameObject SquarePrefab;
    public Transform SquareParent;
    public GameObject CirclePrefab;
    public Transform CircleParent;
    public GameObject LineBasePrefab;
    public GameObject LinePointPrefab;
    public Transform LineShapeParent;
    public GameObject TextBoxPrefab;
    public Transform TextBoxParent;

    /// <summary>
    /// Plots are rebuilt from PlotBasePrefab, with one PointPrefab clone per stored point.
    /// </summary>
    [Header("PlotData")]
    public Transform PlotParent;
    public GameObject PlotBasePrefab;
    public GameObject PointPrefab;


    /// <summary>
    /// Bushes share AssetPrefab and take BushSprite on load. Saving writes the sprite's name as the
    /// asset name and loading looks for Bush, so the sprite's name must read Bush for a bush to be
    /// found again.
    /// </summary>
    [Header("AssetData")]
    public Transform BushParent;
    public GameObject AssetPrefab;
    public Sprite BushSprite;

    /// <summary>
    /// Road prefabs, chosen by the stored object name in LoadEnvironment; the name table is there.
    /// </summary>
    [Header("RoadData")]
    public Transform RoadParent;
    public GameObject Road_Straight;
    public GameObject Road_Bend_90;
    public GameObject Road_T_Junction;
    public GameObject Road_CrossRoad;
    public GameObject Road_Bend_45;


    public List<GameObject> Copies = new List<GameObject>();
    public List<GameObject> Cores = new List<GameObject>();

    /// <summary>
    /// Pipe line slots: one LinePrefab clone per saved line, one refprefab clone per reference
    /// overlay on it, and one DefectPrefab clone per saved defect.
    /// </summary>
    [Header("Line Variables")]
    public GameObject LinePrefab;
    public Transform LineParent;
    public GameObject DefectPrefab;
    public GameObject refprefab;

    [Header("")]
    public Transform DefectParent;

    /// <summary>
    /// Chambers and drains both live under DotParent. Saving and line linking tell them apart by
    /// tag: Chamber, or anything else.
    /// </summary>
    [Header("Dot Variables")]
    public GameObject DotPrefab;
    public Transform DotParent;

    /// <summary>
    /// AcoPrefab is cloned in place of DotPrefab when a stored dot's tag is Aco.
    /// </summary>
    [Header("Drains")]
    public GameObject AcoPrefab;
    /// <summary>
    /// Public flag that LoadDrainage sets true before the dots are created and false once the lines
    /// are done.
    /// </summary>
    public bool isLoading = false;
    /// <summary>
    /// Starts true and is read only in SaveDrawingAlgorithm, where a false value would skip
    /// recording every dot.
    /// </summary>
    private bool confirm = true;

    /// <summary>
    /// Drawing, Dots, Lines, Environment and Blocks hold the lists from the latest save pass.
    /// SaveDrawingAlgorithm replaces them before it decides whether to write; loading does not
    /// change them.
    /// </summary>
    [Header("Drawing Data")]
    public List<DrawingInfo> Drawing = new List<DrawingInfo>();

    [Header("Drainage Data")]
    public List<DotInfo> Dots = new List<DotInfo>();
    public List<LineInfo> Lines = new List<LineInfo>();

    /// <summary>
    /// Caches the scene managers once. Each lookup returns null if no such object exists, so these
    /// components must already be in the scene when this object wakes. DrawingManager and
    /// GridManager are not cached here; they are looked up where they are used.
    /// </summary>
    public void Awake()
    {
        ObjectSelectManager = UnityEngine.Object.FindFirstObjectByType<ObjectSelectManager>();
        licensemanager = UnityEngine.Object.FindFirstObjectByType<LicenseManager>();
        menuManager = UnityEngine.Object.FindFirstObjectByType<MenuManager>();
        chambersManager = UnityEngine.Object.FindFirstObjectByType<ChambersManager>();
        promptscript = UnityEngine.Object.FindFirstObjectByType<MessagePromptScript>();
        gmapscript = UnityEngine.Object.FindFirstObjectByType<GoogleMapsScript>();
        panner = UnityEngine.Object.FindFirstObjectByType<PanScript>();
        actionManager = UnityEngine.Object.FindFirstObjectByType<ActionManager>();
        tb = UnityEngine.Object.FindFirstObjectByType<Toolbar>();
        CSM = UnityEngine.Object.FindFirstObjectByType<ChamberStyleManager>();

        // Default file path under the per-user persistent data folder.
        saveFilePath = Path.Combine(Application.persistentDataPath, saveFileName);
        layerscript = UnityEngine.Object.FindFirstObjectByType<LayerScript>();
    }

    [Header("Environment Data")]
    public List<EnvironmentInfo> Environment = new List<EnvironmentInfo>();

    public List<BlockData> Blocks = new List<BlockData>();

    /// <summary>
    /// One environment layer of a drawing. Saving always writes exactly one. Loading rebuilds every
    /// entry it finds, each in a fixed order: dimensions, plots, squares, circles, line shapes,
    /// text boxes, then assets.
    /// </summary>
    [Serializable]
    public class EnvironmentInfo
    {
        public List<DimensionInfo> dimensions;
        public List<PlotInfo> plots;
        public List<ShapeInfo> squares;
        public List<ShapeInfo> circles;
        public List<LineShapeInfo> lines;
        public List<TextBoxInfo> textboxes;
        public List<AssetInfo> assets;

        public EnvironmentInfo(List<DimensionInfo> _dimensions, List<PlotInfo> _plots, List<ShapeInfo> _squares, List<ShapeInfo> _circles, List<LineShapeInfo> _lines, List<TextBoxInfo> _TextBoxes, List<AssetInfo> _assets)
        {
            dimensions = _dimensions;
            plots = _plots;
            squares = _squares;
            circles = _circles;
            lines = _lines;
            textboxes = _TextBoxes;
            assets = _assets;
        }
    }

    /// <summary>
    /// A placed bush or road piece. On load, name chooses the prefab: the sprite name for bushes,
    /// the object name for roads. code is copied back to the ShapeScript or RoadScript.
    /// </summary>
    [Serializable]
    public class AssetInfo
    {
        public string name;
        public Vector3 pos;
        public Vector3 size;
        public Vector3 rotation;
        public string code;

        public AssetInfo(string _name, Vector3 _pos, Vector3 _size, Vector3 _rotation, string _code)
        {
            name = _name;
            pos = _pos;
            size = _size;
            rotation = _rotation;
            code = _code;
        }
    }

    /// <summary>
    /// One dimension object. Position is its local position and Dimdata its named child parts.
    /// fontsize is the size of the last part tagged Dimension, or 8 when no part carries that tag.
    /// </summary>
    [Serializable]
    public class DimensionInfo
    {
        public string name;
        public Vector3 Position;
        public List<PosSizeinfo> Dimdata;

        public float fontsize;

        public DimensionInfo(string _name, Vector3 _position, List<PosSizeinfo> _dimdata, float _fontsize)
        {
            name = _name;
            Position = _position;
            Dimdata = _dimdata;
            fontsize = _fontsize;
        }
    }

    /// <summary>
    /// One child part of a dimension. size holds a sizeDelta widened to Vector3, with z at 0.
    /// rotation holds the world euler angles, of which loading uses only z. textinput is the part's
    /// input text, or x when the part has no TextInputScript.
    /// </summary>
    [Serializable]
    public class PosSizeinfo
    {
        public string name;
        public string textinput;
        public Vector3 position;
        public Vector3 size;
        public Vector3 rotation;

        public PosSizeinfo(string _name, string _textinput, Vector3 _pos, Vector3 _size, Vector3 _rotation)
        {
            name = _name;
            textinput = _textinput;
            position = _pos;
            size = _size;
            rotation = _rotation;
        }
    }


    /// <summary>
    /// A filled plot outline. PlotPos and the points are local positions. islocked comes from
    /// MeshClickHandler and decides on load whether the points are shown and can follow the grid.
    /// The colours are hex strings handed back to LineGenerator's setters.
    /// </summary>
    [Serializable]
    public class PlotInfo
    {
        public string name;
        public Vector3 PlotPos;
        public Vector3 PlotRotation;
        public List<PlotPointInfo> points;
        public bool islocked;
        public bool isOutline;
        public string OutlineColour;
        public string InfilColour;

        public PlotInfo(string _name, Vector3 _plotpos, Vector3 _PlotRotation, List<PlotPointInfo> _points, bool _islocked, bool _isOutline, string _OutlineColour, string _InfilColour)
        {
            name = _name;
            PlotPos = _plotpos;
            PlotRotation = _PlotRotation;
            points = _points;
            islocked = _islocked;
            isOutline = _isOutline;
            OutlineColour = _OutlineColour;
            InfilColour = _InfilColour;
        }
    }

    [Serializable]
    public class PlotPointInfo
    {
        public Vector3 position;

        public PlotPointInfo(Vector3 _position)
        {
            position = _position;
        }
    }

    /// <summary>
    /// Shared by squares and circles. The list an entry sits in decides which prefab loading uses
    /// for it.
    /// </summary>
    [Serializable]
    public class ShapeInfo
    {
        public string code;
        public string name;
        public Vector3 position;
        public Vector3 size;
        public Vector3 rotation;

        public bool isoutline;
        public string outlineColour;
        public string InfilColour;


        public ShapeInfo(string _Code, string _name, Vector3 _position, Vector3 _size, Vector3 _rotation, bool _isoutline, string _outlinecol, string _infilcol)
        {
            code = _Code;
            name = _name;
            position = _position;
            size = _size;
            rotation = _rotation;
            isoutline = _isoutline;
            outlineColour = _outlinecol;
            InfilColour = _infilcol;
        }
    }

    /// <summary>
    /// A free-drawn line. points are local to the line object. islooped closes the LineRenderer on
    /// load, and hexcol with opacity is applied only when hexcol is non-empty.
    /// </summary>
    [Serializable]
    public class LineShapeInfo
    {
        public string name;
        public bool islooped;
        public string linetype;
        public string hexcol;
        public float opacity;
        public List<PointInfo> points;

        public LineShapeInfo(string _name, bool _islooped, string _linetype, string _hexcol, float _opacity, List<PointInfo> _points)
        {
            name = _name;
            islooped = _islooped;
            linetype = _linetype;
            hexcol = _hexcol;
            opacity = _opacity;
            points = _points;
        }

    }

    /// <summary>
    /// A single point of a line shape.
    /// </summary>
    [Serializable]
    public class PointInfo
    {
        public Vector3 position;

        public PointInfo(Vector3 _position)
        {
            // The z component is dropped so every restored point lies on the canvas plane; a
            // stored (12, 5, 3) becomes (12, 5, 0).
            position = new Vector3(_position.x, _position.y, 0);
        }

    }

    /// <summary>
    /// Text box content and formatting. hexcolour and highlightcol are parsed with ColorUtility on
    /// load. highlightopacity is the alpha of the input field's background Image.
    /// </summary>
    [Serializable]
    public class TextBoxInfo
    {
        public string code;
        public string text;
        public Vector3 position;
        public Vector3 size;
        public Vector3 rotation;

        public bool isbold;
        public bool isitalic;
        public bool isunderline;
        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;
        public string hexcolour;
        public float textalpha;
        public float fontsize;

        public TextBoxInfo(string _code, string _text, Vector3 _position, Vector3 _size, Vector3 _rotation, bool _isbold, bool _isitalic, bool _isunderline, bool _ishighlight, string _highlightcol, float _highlightOpacity, string _hexcolour, float _textalpha, float _fontsize)
        {
            code = _code;
            text = _text;
            position = _position;
            size = _size;
            rotation = _rotation;
            isbold = _isbold;
            isitalic = _isitalic;
            isunderline = _isunderline;
            ishighlight = _ishighlight;
            highlightcol = _highlightcol;
            highlightopacity = _highlightOpacity;
            hexcolour = _hexcolour;
            textalpha = _textalpha;
            fontsize = _fontsize;
        }

    }

    /// <summary>
    /// A defect marker together with its text box. Defects live inside DrawingInfo rather than the
    /// environment, so LoadDrawing restores them in its per-drawing loop.
    /// </summary>
    [Serializable]
    public class DefectInfo
    {
        public string text;
        public Vector3 defectpos;
        public Vector3 textpos;

        public bool isbold;
        public bool isitalic;
        public bool isunderline;
        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;
        public string hexcolour;
        public float textalpha;
        public float fontsize;

        public DefectInfo(string _text, Vector3 _defectpos, Vector3 _textpos, bool _isbold, bool _isitalic, bool _isunderline, bool _ishighlight, string _highlightcol, float _highlightOpacity, string _hexcolour, float _textalpha, float _fontsize)
        {
            text = _text;
            defectpos = _defectpos;
            textpos = _textpos;

            isbold = _isbold;
            isitalic = _isitalic;
            isunderline = _isunderline;
            ishighlight = _ishighlight;
            highlightcol = _highlightcol;
            highlightopacity = _highlightOpacity;
            hexcolour = _hexcolour;
            textalpha = _textalpha;
            fontsize = _fontsize;
        }

    }

    /// <summary>
    /// A pipe line. dotCodes lists the codes of the dots it joins, in first-seen order, and is how
    /// LoadLines reconnects it. dots is filled only in older files and is read by the two Convert
    /// methods. arrowflip is saved as lowercase true or false and isCreate through bool.ToString as
    /// True or False; loading compares against exactly those spellings.
    /// </summary>
    [Serializable]
    public class LineInfo
    {
        public string Line_Name;
        public Vector3 lineobjpos;
        public string Color;
        public string Type;
        public bool branchedline;
        public bool isDownStream;
        public bool blindline;
        public bool isgullyline;
        public List<RefOverlayInfo> RefOverlays;
        public List<string> dotCodes;
        public List<DotInfo> dots;

        public string arrowflip;
        public string linetype;
        public string isCreate;
        public LineInfo(string _name, Vector3 _lineobjpos, string _color, string SewerType, bool _branchedline, bool _isDownStream, bool _blindline, bool _gullyline, List<RefOverlayInfo> _refOverlays, List<string> _dotCodes, string _arrowflip, string _linetype, string _iscreate)
        {
            Line_Name = _name;
            lineobjpos = _lineobjpos;
            Color = _color;
            Type = SewerType;
            this.branchedline = _branchedline;
            this.isDownStream = _isDownStream;
            this.blindline = _blindline;
            this.isgullyline = _gullyline;
            RefOverlays = _refOverlays;
            dotCodes = _dotCodes;
            arrowflip = _arrowflip;
            linetype = _linetype;
            isCreate = _iscreate;
        }
    }

    /// <summary>
    /// A reference label on a pipe line: the sizes and positions of the overlay and its text,
    /// TextMeshPro style flags, highlight and text colours, and the size, material and length
    /// strings.
    /// </summary>
    [Serializable]
    public class RefOverlayInfo
    {
        [Header("")]

        public string name;

        public Vector3 refobjposition;
        public Vector3 refobjscale;

        public Vector3 reftextscale;
        public Vector3 reftextpos;
        public float reftextsize;

        public bool isbold;
        public bool isitalic;
        public bool isunderline;
        public bool ishighlight;

        public string highlightcol;
        public float highlightopacity;


        public string textcolor;
        public float textalpha;
        public string size;
        public string material;
        public string length;

        public RefOverlayInfo(string _name, Vector3 _refobjpos, Vector3 _refobjscale, Vector3 _reftextscale, Vector3 _reftextpos, float _reftextsize, bool _isbold, bool _isitalic, bool _isunderline, bool _ishighlight, string _highlightcol, float _highlightOpacity, string _textcolor, float _textalpha, string _size, string _material, string _length)
        {
            name = _name;
            refobjposition = _refobjpos;
            refobjscale = _refobjscale;
            reftextscale = _reftextscale;
            reftextpos = _reftextpos;
            reftextsize = _reftextsize;

            isbold = _isbold;
            isitalic = _isitalic;
            isunderline = _isunderline;
            ishighlight = _ishighlight;

            highlightcol = _highlightcol;
            highlightopacity = _highlightOpacity;

            textcolor = _textcolor;
            textalpha = _textalpha;
            size = _size;
            material = _material;
            length = _length;
        }
    }


    /// <summary>
    /// One chamber or drain, told apart by objTag. The drain fields DrainSize, ConnectionPoint,
    /// DrainRotation and Pivot stay zero for chambers. The Ref fields format the reference text and
    /// the IL fields the invert level text.
    /// </summary>
    [Serializable]
    public class DotInfo
    {
        public int indexOnLine;
        public float colorOpacity;
        public string colorHex;


        [Header("DrainStuff")]
        public Vector3 DrainSize;
        public Vector3 ConnectionPoint;
        public Vector3 DrainRotation;
        public Vector2 Pivot;
        public string objTag;
        [Header("General")]
        public string reference;
        public string invertlevel;
        public Vector3 position;
        public string code;

        [Header("")]
        public string RefHexColour;
        public string ILHexColour;

        public float refopacity;
        public float ILopacity;


        [Header("Bools")]
        public bool isbend;
        public bool isblindpoint;
        public bool isbranchMh;
        [Header("")]
        public Vector3 rotation;

        public Vector3 refpos;

        public float refsize;
        public float ilsize;


        public bool isRefbold;
        public bool isILbold;
        public bool isRefitalic;
        public bool isILitalic;
        public bool isRefunderline;
        public bool isILunderline;


        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;


        [Header("Preference")]
        public string Sewertype;
        public string chambertype;
        public Vector3 AttachPosA;
        public Vector3 AttachPosB;



        public DotInfo(int _IndexOnLine, float _opacity, string _ColorHex,  Vector3 _DrainSize, Vector3 _connectionPoint, Vector3 _DrainRotation, Vector2 _pivot, string _objtag, string _Reference, string _InvertLevel, Vector3 _position, string _code, string _RefHexColour, string _IlHexColour, float _refopacity, float _ilopacity, bool _isbend, bool _isblindpoint, bool _isbranchmh, Vector3 _rotation, Vector3 _refpos, float _refsize, float _ilsize, bool _isRefbold, bool _isILBold, bool _isRefitalic, bool _isILitalic, bool _isRefunderline, bool _isILunderline, bool _ishighlight, string _highlightcol, float _highlightopacity, string _sewertype, string _chambertype, Vector3 _AttachPointA, Vector3 _AttachPointB)
        {
            indexOnLine = _IndexOnLine;
            colorOpacity = _opacity;
            colorHex = _ColorHex;

            DrainSize = _DrainSize;
            ConnectionPoint = _connectionPoint;
            DrainRotation = _DrainRotation;
            Pivot = _pivot;
            objTag = _objtag; 
            
            reference = _Reference;
            invertlevel = _InvertLevel;
            // position is flattened to z 0, as in PointInfo.
            position = new Vector3(_position.x, _position.y, 0);
            code = _code;
            RefHexColour = _RefHexColour;
            ILHexColour = _IlHexColour;
            refopacity = _refopacity;
            ILopacity = _ilopacity;
            isbend = _isbend;
            isblindpoint = _isblindpoint;
            isbranchMh = _isbranchmh;
            rotation = _rotation;
            refpos = _refpos;
            refsize = _refsize;
            ilsize = _ilsize;
            isRefbold = _isRefbold;
            isILbold = _isILBold;
            isRefitalic = _isRefitalic;
            isILitalic = _isILitalic;
            isRefunderline = _isRefunderline;
            isILunderline = _isILunderline;
            ishighlight = _ishighlight;
            highlightcol = _highlightcol;
            highlightopacity = _highlightopacity;
            Sewertype = _sewertype;
            chambertype = _chambertype;
            AttachPosA = _AttachPointA;
            AttachPosB = _AttachPointB;
        }
    }

    [Serializable]
    public class corelineInfo
    {
        public string name;
        public Vector3 position;

        public corelineInfo(string _name, Vector3 _position)
        {
            name = _name;
            position = _position;
        }
    }

    /// <summary>
    /// Per-drawing settings: the file name, grid size, opacity and type with two True/False
    /// strings, image opacity, scale and UV crop, view position and zoom, map state, and the defect
    /// list.
    /// </summary>
    [Serializable]
    public class DrawingInfo
    {
        public string filename;
        public float gridsize;
        public float gridopacity;
        public string gridType;
        public string gridToggle;
        public string gridGuide;
        public float imageopacity;
        public Vector3 ImageScale;
        public Vector4 RectSize;
        public Vector2 UV_XY;
        public Vector2 UV_WH;
        public Vector3 drawingpos;
        public float drawingZoom;
        public bool isGmapenabled;
        public float lat;
        public float lon;
        public int GmapZoom;
        public string maptype;
        public float GmapOpacity;
        public List<DefectInfo> defects;

        public DrawingInfo(string _filename, float _gridSize, float _gridopacity, string _gridType, string _GridToggle, string _gridGuide, float _imageopacity, Vector3 _ImagePos, Vector3 _ImageScale, Vector4 _rectSize, Vector2 _UV_XY, Vector2 _UV_WH, Vector3 _drawingpos, float _drawingZoom, bool _isGmapEnabled, float _lat, float _lon, int _gmapzoom, string _maptype, float _gmapopacity, List<DefectInfo> _defects)
        {
            filename = _filename;
            gridsize = _gridSize;
            gridopacity = _gridopacity;
            gridType = _gridType;
            gridToggle = _GridToggle;
            gridGuide = _gridGuide;

            imageopacity = _imageopacity;
            ImageScale = _ImageScale;
            RectSize = _rectSize;
            UV_XY = _UV_XY;
            UV_WH = _UV_WH;
            drawingpos = _drawingpos;
            drawingZoom = _drawingZoom;
            isGmapenabled = _isGmapEnabled;
            lat = _lat;
            lon = _lon;
            GmapZoom = _gmapzoom;
            maptype = _maptype;
            GmapOpacity = _gmapopacity;
            defects = _defects;
        }
    }

    /// <summary>
    /// A title block row, stored as its header and content text.
    /// </summary>
    [Serializable]
    public class BlockData
    {
        public string headerText;
        public string contentText;
        public BlockData(string _headerText, string _contentText)
        {
            headerText = _headerText;
            contentText = _contentText;
        }
    }

    /// <summary>
    /// Root object written by JsonUtility. JsonUtility maps JSON keys to these field names, so
    /// renaming any field, Drawinging included, stops existing files from filling that field on
    /// load.
    /// </summary>
    [Serializable]
    public class Serializablelist
    {
        public List<DotInfo> Dots;
        public List<LineInfo> Lines;
        public List<EnvironmentInfo> Environment;
        public List<DrawingInfo> Drawinging;
        public string OverlayIMG_String;
        public List<BlockData> TitleBlocks;
    }

    /// <summary>
    /// Saves on Ctrl+S with either Control key, but only while the license is active. GetKeyDown is
    /// true only on the frame the key goes down, so holding the keys saves once.
    /// </summary>
    void Update()
    {
        if (licensemanager.isActive)
        {



            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {

                if (Input.GetKeyDown(KeyCode.S))
                {
                    SaveDrawing(false);


                }
            }


        }
    }

    /// <summary>
    /// Quitting triggers an auto-save when the toolbar has it enabled; see AutoSaveDrawing.
    /// </summary>
    void OnApplicationQuit()
    {
        AutoSaveDrawing();
    }



    /// <summary>
    /// Works out where to save, updates the drawing's name, then hands off to SaveDrawingAlgorithm.
    /// Save As asks for a path. A plain save reuses DrawingManager.FilePath and, if that is empty,
    /// calls itself as Save As. The recursion stops there, because a cancelled Save As returns at
    /// once.
    /// </summary>
    public void SaveDrawing(bool isSaveAs)
    {
        DrawingManager dm = UnityEngine.Object.FindFirstObjectByType<DrawingManager>();
        MenuManager mm = UnityEngine.Object.FindFirstObjectByType<MenuManager>();
        // The dialog suggests Untitled for a drawing that still has the default name.
        var filename = dm.isDefault ? "Untitled" : dm.FileName;
        string initdir = "";
        if (isSaveAs)
        {

            filePath = StandaloneFileBrowser.SaveFilePanel("Save Drawing", initdir, filename, "drainage");

            // A cancelled dialog yields an empty string, and nothing about the drawing is changed.
            if (string.IsNullOrEmpty(filePath))
            {

                return;
            }

            // This briefly stores the name with its extension, and the block below replaces it.
            // For a path folder/site.drainage, FileName is site.drainage here and site after the
            // next step.
            dm.FileName = Path.GetFileName(filePath);
        }
        else
        {
            filePath = dm.FilePath;
        }

        // Written back even for a plain save, so DrawingManager's path stays equal to filePath.
        dm.FilePath = filePath;


        string _filename = Path.GetFileNameWithoutExtension(filePath);

        // An empty path gives an empty name, so the object name and drawing info are left alone
        // until a path exists.
        if (!string.IsNullOrEmpty(_filename))
        {
            dm.Drawing.gameObject.name = _filename;
            dm.FileName = _filename;
            dm.GetDrawingInfo();
        }

        // The title label is refreshed before the empty-path check, so it shows the current name
        // even when the save goes on to ask for a path.
        mm.Drawingnametext.text = dm.FileName;

        if (string.IsNullOrEmpty(filePath))
        {
            Debug.LogWarning("No file path chosen.");

            if (isSaveAs)
            {
                return;
            }
            else
            {
                SaveDrawing(true);
            }


        }
        else
        {
            // The name without extension becomes the prompt and recent-list name; display true
            // shows the success prompt.
            SaveDrawingAlgorithm(_filename, filePath, true);
        }



    }

    /// <summary>
    /// Scans every scene container into save records and writes them as JSON to _filepath.
    /// Auto-save backups pass display false, which hides the success prompt; a failed write is
    /// still prompted. The public snapshot lists are replaced before the emptiness check, so they
    /// change even when no file ends up written.
    /// </summary>
    private void SaveDrawingAlgorithm(string fileName, string _filepath, bool display)
    {

        this.filePath = _filepath;



        List<LineInfo> LineList = new List<LineInfo>();
        List<DotInfo> DotList = new List<DotInfo>();
        List<EnvironmentInfo> EnvironmentList = new List<EnvironmentInfo>();
        List<DrawingInfo> DrawingList = new List<DrawingInfo>();
        List<BlockData> titleList = new List<BlockData>();

        MenuManager _menuManager = UnityEngine.Object.FindFirstObjectByType<MenuManager>();
        drawingManager = UnityEngine.Object.FindFirstObjectByType<DrawingManager>();
        MapManager _mapmanager = UnityEngine.Object.FindFirstObjectByType<MapManager>();
        TitleBlockScript titleblockmanager = _menuManager.titleBlockScript;

        OverlayManager _overlayManager = UnityEngine.Object.FindFirstObjectByType<OverlayManager>();
        grid = UnityEngine.Object.FindFirstObjectByType<GridManager>();

        // Removes lines that have no dots before the scan; see CleanUpLines.
        CleanUpLines();

        if (DotParent.childCount > 0)
        {

            foreach (Transform dot in DotParent.transform)
            {
                if (dot != null)
                {
                    var Chamber = dot.GetComponent<ChamberProperties>();
                    if (confirm)
                    {
                        


                        int indexOnLine;
                        float alpha;
                        string ChambercolorHex;
                        Vector3 DrainSize = Vector3.zero;
                        Vector3 connectionPoint = Vector3.zero;
                        Vector3 DrainRotation = Vector3.zero;
                        Vector2 pivot = Vector2.zero;
                        // Anything not tagged Chamber is treated as a drain. Its ChamberProperties
                        // comes from DrainScript.Dot, and the drain's size, rotation and pivot are
                        // recorded along with the dot's anchored position; chambers leave those
                        // four values at zero. Every non-Chamber child must carry a DrainScript
                        // for this lookup to succeed.
                        if (dot.gameObject.tag != "Chamber")
                        {
                            Chamber = dot.gameObject.GetComponent<DrainScript>().Dot;
                           
                            DrainScript dscript = dot.GetComponent<DrainScript>();
                            // The inner dot's anchoredPosition, widened to Vector3. Loading writes
                            // it back to the drain point's anchoredPosition.
                            connectionPoint = (Vector3)Chamber.gameObject.GetComponent<RectTransform>().anchoredPosition;

                            indexOnLine = Chamber.GetIndexOnLine();
                            // The chamber's opacity is the alpha of its Button normal colour.
                            // Loading passes it, together with the hex colour, to
                            // SetChamberColorWithHex.
                            alpha = Chamber.Chamber.GetComponent<Button>().colors.normalColor.a;
                            ChambercolorHex = Chamber.GetChamberColorAsHexCode();
                            DrainSize = (Vector3)dscript.gameObject.GetComponent<RectTransform>().sizeDelta;
                          
                            // World rotation of the drain; loading uses only its z angle.
                            DrainRotation = dscript.gameObject.transform.rotation.eulerAngles;
                            pivot = dscript.GetComponent<RectTransform>().pivot;

                        }
                        else
                        {
                            indexOnLine = Chamber.GetIndexOnLine();
                            alpha = Chamber.Chamber.GetComponent<Button>().colors.normalColor.a;
                            ChambercolorHex = Chamber.GetChamberColorAsHexCode();
                           
                            
                        }

                        string tag = dot.gameObject.tag;
                        string reference = Chamber.ReferenceInputField.text;
                        string invertLevel = Chamber.ILInputField.text;
                        // Local position of the dot itself; the DotInfo constructor flattens it to
                        // z 0.
                        Vector3 position = dot.gameObject.transform.localPosition;
                        string code = Chamber.code;
                        string refhex = Chamber.GetRefColourAsHex();
                        string ilhex = Chamber.GetILColourAsHex();
                        float refalpha = Chamber.ReferenceInputField.textComponent.color.a;
                        float ilalpha = Chamber.ILInputField.textComponent.color.a;
                        bool isbend = Chamber.isBend;
                        bool isblind = Chamber.ChamberBlind;
                        bool isbranchmh = Chamber.Branchpoint;
                        // Rotation of the inner Chamber visual. On load, most chamber types
                        // restore only z, while a few reapply all three angles.
                        Vector3 rotation = Chamber.Chamber.transform.localRotation.eulerAngles;
                        Vector3 refpos = Chamber.ReferenceText.transform.localPosition;
                        float refsize = Chamber.ReferenceInputField.textComponent.fontSize;
                        float ilsize = Chamber.ILInputField.textComponent.fontSize;
                        bool isrefbold = Chamber.IsRefBold();
                        bool isilbold = Chamber.IsILBold();
                        bool isrefitalic = Chamber.IsRefItalic();
                        bool isilitalic = Chamber.IsILItalic();
                        bool isrefunderline = Chamber.IsRefUnderline();
                        bool isilunderline = Chamber.IsILUnderline();
                        bool ishighlight = Chamber.isHighlight();
                        string highlightcol = Chamber.GethighlightColAsHex();
                        float highlightalpha = Chamber.GetHighlightColOpacity();
                        string sewertype = Chamber.GetSewerType();
                        string chambertype = Chamber.GetChamberType();
                        // Drains read their attachment points through getters; chambers take the
                        // local positions of their attachment transforms. On load, both kinds are
                        // written back to the local positions of AttachPointA and AttachPointB.
                        Vector3 attachA = tag != "Chamber" ? Chamber.GetAttachmentPointAPos() : Chamber.AttachPointA.transform.localPosition;
                        Vector3 attachB = tag != "Chamber" ? Chamber.GetAttachmentPointBPos() : Chamber.AttachPointB.transform.localPosition;



                        DotInfo saveddot = new DotInfo(indexOnLine, alpha, ChambercolorHex, DrainSize, connectionPoint, DrainRotation, pivot, tag, reference, invertLevel, position, code, refhex, ilhex, refalpha, ilalpha, isbend, isblind, isbranchmh, rotation, refpos, refsize, ilsize, isrefbold, isilbold, isrefitalic, isilitalic, isrefunderline, isilunderline, ishighlight, highlightcol, highlightalpha, sewertype, chambertype, attachA, attachB);
                        DotList.Add(saveddot);
                    }

                }
            }
        }

        if (LineParent.childCount > 0)
        {
            // Each child of LineParent must carry a lineController. Its reference overlays, dot
            // codes and flags become one LineInfo.
            foreach (Transform _line in LineParent.transform)
            {
                List<RefOverlayInfo> PipeOverLays = new List<RefOverlayInfo>();
                //Get Line Management Script
                lineController line = _line.GetComponent<lineController>();
                line.GetLineType();



                // Children of the reference container that have no ReferenceScript are skipped.
                foreach (Transform refOverlayContainer in line.ReferenceParent.transform)
                {
                    ReferenceScript refOverlayProperties = refOverlayContainer.gameObject.GetComponent<ReferenceScript>();

                    if (refOverlayProperties != null)
                    {
                        // Highlight opacity is the alpha of the PipeReference Image, and text
                        // alpha is the alpha of its text colour. Bold, italic and underline are
                        // read from the TextMeshPro style flags.
                        RefOverlayInfo refoverinfo = new RefOverlayInfo(refOverlayProperties.gameObject.name, refOverlayProperties.gameObject.transform.localPosition, refOverlayProperties.gameObject.GetComponent<RectTransform>().sizeDelta, refOverlayProperties.Reference.gameObject.GetComponent<RectTransform>().sizeDelta, refOverlayProperties.Reference.gameObject.transform.localPosition, refOverlayProperties.PipeReference.textComponent.fontSize, refOverlayProperties.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Bold), refOverlayProperties.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Italic), refOverlayProperties.PipeReference.textComponent.fontStyle.HasFlag(FontStyles.Underline), refOverlayProperties.IsHighlight(), refOverlayProperties.GetHighlightColAsHex(), refOverlayProperties.PipeReference.gameObject.GetComponent<Image>().color.a, refOverlayProperties.GetTextColAsHex(), refOverlayProperties.PipeReference.textComponent.color.a, refOverlayProperties.Size, refOverlayProperties.Material, refOverlayProperties.Length);

                        PipeOverLays.Add(refoverinfo);
                    }


                }
                List<string> dotcodes = new List<string>();
                string arrowflip = "";
                // Stored as lowercase text, because LoadLines flips the arrow only for exactly
                // true.
                if (line.arrowlinerenderer.flipDirection == true)
                {
                    arrowflip = "true";
                }
                else
                {
                    arrowflip = "false";
                }

                // Dot codes are kept once each, in order of first appearance: dots with codes A,
                // B, A give [A, B].
                foreach (var dot in line.dots)
                {
                    if (!dotcodes.Contains(dot.code))
                    {
                        dotcodes.Add(dot.code);
                    }
                }


                // isCreate goes through bool.ToString, which gives True or False.
                LineInfo lineinfo = new LineInfo(_line.gameObject.name, _line.gameObject.transform.localPosition, line.GetLineColorAsHEX(), line.LineType, line.isbranched, line.isDownStream, line.blindline, line.isgullyline, PipeOverLays, dotcodes, arrowflip, line.GetLineStyleType(), line.arrowlinerenderer.isCreate.ToString());

                LineList.Add(lineinfo);

            }

        }




        List<AssetInfo> AssetList = new List<AssetInfo>();
        // Bushes are named by their sprite name and roads, below, by their object name. Inactive
        // children are skipped here and in every environment loop that follows.
        foreach (Transform asset in BushParent.transform)
        {
            if (asset.gameObject.activeSelf)
            {
                string name = asset.GetComponent<Image>().sprite.name;
                Vector3 pos = asset.gameObject.transform.localPosition;;
                Vector3 size = asset.GetComponent<RectTransform>().sizeDelta;
                Vector3 rotation = asset.transform.rotation.eulerAngles;

                AssetInfo _asset = new AssetInfo(name, pos, size, rotation, asset.gameObject.GetComponent<ShapeScript>().code);

                AssetList.Add(_asset);

            }


        }
        foreach (Transform asset in RoadParent.transform)
        {
            if (asset.gameObject.activeSelf)
            {
                string name = asset.gameObject.name;
                Vector3 pos = asset.gameObject.transform.localPosition;;
                Vector3 size = asset.GetComponent<RectTransform>().sizeDelta;
                Vector3 rotation = asset.transform.rotation.eulerAngles;

                AssetInfo _asset = new AssetInfo(name, pos, size, rotation, asset.gameObject.GetComponent<RoadScript>().code);

                AssetList.Add(_asset);

            }
        }


        // Each active dimension becomes one DimensionInfo named Dimension, with one PosSizeinfo
        // per direct child.
        List<DimensionInfo> DimensionList = new List<DimensionInfo>();
        foreach (Transform dimension in DimensionParent.transform)
        {
            if (dimension.gameObject.activeSelf)
            {
                List<PosSizeinfo> dimdata = new List<PosSizeinfo>();

                // Default font size when no child is tagged Dimension. If several are tagged, the
                // last one read wins.
                float FSize = 8;
                foreach (Transform dim in dimension.transform)
                {
                    string textinput = "x";
                    // Searches the child and its descendants; a part with none keeps x as its
                    // text.
                    TextInputScript tis = dim.GetComponentInChildren<TextInputScript>();
                    if (tis != null)
                    {
                        textinput = tis.inputField.text;
                    }

                    if (dim.gameObject.tag == "Dimension")
                    {
                        // This reads TextInputScript from the child itself, so a child tagged
                        // Dimension needs that component directly on it.
                        FSize = dim.GetComponent<TextInputScript>().inputField.textComponent.fontSize;
                    }

                    PosSizeinfo posinfo = new PosSizeinfo(dim.gameObject.name, textinput, dim.transform.localPosition, dim.GetComponent<RectTransform>().sizeDelta, dim.transform.rotation.eulerAngles);
                    dimdata.Add(posinfo);
                }

                {
                    // Create the shape info
                    var newDimInfo = new DimensionInfo("Dimension", dimension.transform.localPosition, dimdata, FSize);

                    // Add to list
                    DimensionList.Add(newDimInfo);
                }

            }
        }


        List<PlotInfo> PlotList = new List<PlotInfo>();
        foreach (Transform plot in PlotParent.transform)
        {
            if (plot.gameObject.activeSelf)
            {
                LineGenerator lg = plot.GetComponent<LineGenerator>();
                List<PlotPointInfo> plotpoints = new List<PlotPointInfo>();

                // Plot points are taken in LineGenerator list order, which is the order loading
                // adds them back in.
                foreach (GameObject point in lg.Points)
                {
                    Vector3 pos = point.transform.localPosition;;
                    PlotPointInfo _point = new PlotPointInfo(pos);
                    plotpoints.Add(_point);
                }
               
                // The lock flag is read from the MeshClickHandler on the plot root.
                MeshClickHandler clickHandler = plot.GetComponent<MeshClickHandler>();



                PlotInfo plotinfo = new PlotInfo(plot.gameObject.name, plot.gameObject.transform.localPosition, plot.gameObject.transform.rotation.eulerAngles, plotpoints, clickHandler.islocked, lg.IsOutline(), lg.GetOutLineColour(), lg.GetInfilColour());
                PlotList.Add(plotinfo);

            }

        }

        List<ShapeInfo> Squares = new List<ShapeInfo>();
        // Squares and circles are recorded the same way; the list they land in decides the prefab
        // used on load.
        foreach (Transform square in SquareParent.transform)
        {
            if (square.gameObject.activeSelf)
            {

                ShapeScript ss = square.GetComponent<ShapeScript>();
                string Code = ss.code;

                string name = square.gameObject.name;
                Vector3 pos = square.gameObject.transform.localPosition;;
                Vector3 size = square.gameObject.GetComponent<RectTransform>().sizeDelta;
                Vector3 rotation = square.gameObject.transform.rotation.eulerAngles;

                ShapeInfo shape = new ShapeInfo(Code, name, pos, size, rotation, ss.IsOutLine(), ss.GetOutLineColourAsHex(), ss.GetInfilColourAsHex());

                Squares.Add(shape);

            }

        }
        List<ShapeInfo> Circles = new List<ShapeInfo>();
        foreach (Transform circle in CircleParent.transform)
        {
            if (circle.gameObject.activeSelf)
            {
                ShapeScript ss = circle.GetComponent<ShapeScript>();
                string Code = ss.code;

                string name = circle.gameObject.name;
                Vector3 pos = circle.gameObject.transform.localPosition;;
                Vector3 size = circle.gameObject.GetComponent<RectTransform>().sizeDelta;
                Vector3 rotation = circle.gameObject.transform.rotation.eulerAngles;

                ShapeInfo shape = new ShapeInfo(Code, name, pos, size, rotation, ss.IsOutLine(), ss.GetOutLineColourAsHex(), ss.GetInfilColourAsHex());

                Circles.Add(shape);

            }

        }


        List<LineShapeInfo> lineShapes = new List<LineShapeInfo>();
        foreach (Transform lineShape in LineShapeParent.transform)
        {
            if (lineShape.gameObject.activeSelf)
            {

                List<PointInfo> points = new List<PointInfo>();

                LineDrawController ldc = lineShape.GetComponent<LineDrawController>();

                // Point positions are local to the line shape object, and PointInfo drops their z.
                foreach (GameObject point in ldc.Points)
                {
                    Vector3 pos = point.gameObject.transform.localPosition;;
                    PointInfo p = new PointInfo(pos);

                    points.Add(p);
                }
                LineShapeInfo lineshape = new LineShapeInfo(lineShape.gameObject.name, ldc.islooped, ldc.GetLineType(), ldc.GetColAsHex(), ldc.GetOpacity(), points);

                lineShapes.Add(lineshape);


            }
        }


        List<TextBoxInfo> TextBoxes = new List<TextBoxInfo>();
        foreach (Transform textbox in TextBoxParent.transform)
        {
            if (textbox.gameObject.activeSelf)
            {
                TextBoxScript tbs = textbox.GetComponent<TextBoxScript>();
                string Code = tbs.code;
                string Text = tbs.TextBoxField.text;

                Vector3 position = textbox.gameObject.transform.localPosition;
                Vector3 size = textbox.gameObject.GetComponent<RectTransform>().sizeDelta;
                Vector3 rotation = textbox.gameObject.transform.rotation.eulerAngles;



                // Highlight opacity is the alpha of the input field's background Image, which is
                // where loading writes it back.
                TextBoxInfo textboxinfo = new TextBoxInfo(Code, Text, position, size, rotation, tbs.HasBold(), tbs.HasItalic(), tbs.HasUnderline(), tbs.HasHighlight(), tbs.GetHighlightColasHex(), tbs.TextBoxField.gameObject.GetComponent<Image>().color.a, tbs.GetHexColor(), tbs.GetTextAlpha(), tbs.GetFontSize());


                TextBoxes.Add(textboxinfo);

            }


        }

        List<DefectInfo> DefectList = new List<DefectInfo>();
        // Defects are recorded without an active check, unlike the environment items. The text
        // comes from any TMP_InputField under the text box, while style, colour alpha and size
        // come from the one on the text box itself. ishighlight is always passed as true.
        foreach (Transform _defect in DefectParent)
        {
            DefectScript defect = _defect.GetComponent<DefectScript>();

            DefectInfo defectinfo = new DefectInfo(defect.Textbox.GetComponentInChildren<TMP_InputField>().text, _defect.gameObject.transform.localPosition, defect.Textbox.gameObject.transform.localPosition, defect.Textbox.GetComponent<TMP_InputField>().textComponent.fontStyle.HasFlag(FontStyles.Bold), defect.Textbox.GetComponent<TMP_InputField>().textComponent.fontStyle.HasFlag(FontStyles.Italic), defect.Textbox.GetComponent<TMP_InputField>().textComponent.fontStyle.HasFlag(FontStyles.Underline), true, defect.GetBoxColourAsHex(), defect.TextBoxFill.GetComponent<Image>().color.a, defect.GetTextColorAsHex(), defect.Textbox.GetComponent<TMP_InputField>().textComponent.color.a, defect.Textbox.GetComponent<TMP_InputField>().textComponent.fontSize);
            DefectList.Add(defectinfo);


        }



        // Grid state and guide visibility are saved as strings. The guide string comes from
        // bool.ToString, so it is True or False, which is what loading tests for.
        string gridstatus = grid.GridState.ToString();

        string gridguide = grid.GridLines.gameObject.activeSelf.ToString();

        // View position and zoom come from the pan panel; grid and image opacity and the grid type
        // from the overlay manager; map centre, zoom and type from the map script; and map opacity
        // from the alpha of its display RawImage.
        DrawingInfo drawing = new DrawingInfo(drawingManager.FileName, drawingManager.GridSize, _overlayManager.GridOpacity, _overlayManager.gridType, gridstatus, gridguide, _overlayManager.ImageOpacity, panner.transform.localPosition, drawingManager.GetImageScale(), drawingManager.GetBgRectSize(), drawingManager.GetUV_XY(), drawingManager.GetUV_WH(), panner.gameObject.transform.localPosition, panner.CurrentZoom, gmapscript.IsEnabled(), gmapscript.lat, gmapscript.lon, gmapscript.zoom, gmapscript.mapType.ToString(), gmapscript.Display.gameObject.GetComponent<RawImage>().color.a, DefectList);
        DrawingList.Add(drawing);

        EnvironmentInfo environmentInfo = new EnvironmentInfo(DimensionList, PlotList, Squares, Circles, lineShapes, TextBoxes, AssetList);
        EnvironmentList.Add(environmentInfo);

        _menuManager.istitleBlock.isOn = true;
        
        // Each title block child becomes one header and content pair. Children without a
        // BlockScript are logged and skipped.
        foreach (Transform block in titleblockmanager.TitleblockParent.transform)
        {
            BlockScript bs = block.gameObject.GetComponent<BlockScript>();
            if (bs != null)
            {
                BlockData headerinfo = new BlockData(bs.HeaderText.text, bs.ContentText.text);
                titleList.Add(headerinfo);
            }
            else
            {
                Debug.LogWarning("BlockScript not found");
            }
        }

        if (LineList.Count == 0 && EnvironmentList.Count == 0 && DotList.Count == 0)
        {
            Debug.Log("Nothing to save.");
            return;
        }

        // The public snapshot lists take the new data here, ahead of the image and emptiness
        // checks.
        Dots = DotList;
        Lines = LineList;
        Environment = EnvironmentList;
        Drawing = DrawingList;
        Blocks = titleList;


        string img = "";

        // The overlay image is embedded as base64 PNG. It is the custom map texture when a custom
        // map is shown, otherwise the current map display when the map is active, and otherwise
        // nothing. A custom texture that is not a Texture2D yields null, which the later check
        // treats as empty.
        if (_mapmanager.isCutomMap)
        {
            img = SaveSpriteImageAsBase64(drawingManager.overlayImage.texture);
        }
        else if (_mapmanager.IsMap)
        {
            GoogleMapsScript gms = GameObject.FindFirstObjectByType<GoogleMapsScript>();

            if (gms != null)
            {
                img = SaveRawImageTextureAsBase64(gms.Display);
            }

        }


        Serializablelist data = new Serializablelist();
        data.Dots = DotList;
        data.Lines = LineList;
        data.Environment = EnvironmentList;
        data.Drawinging = DrawingList;
        data.OverlayIMG_String = img;
        data.TitleBlocks = titleList;


        // Nothing is written when every drawable list is empty and there is no image; title blocks
        // and defects alone do not count as content.
        if (LineList.Count == 0 && DotList.Count == 0 && DimensionList.Count == 0 && PlotList.Count == 0 && Squares.Count == 0 && Circles.Count == 0 && lineShapes.Count == 0 && TextBoxes.Count == 0 && AssetList.Count == 0 && string.IsNullOrEmpty(img))
        {
            Debug.Log("Drawing is empty. No Backup Created!");
            promptscript.SendPrompt("Unable To Save, Drawing is empty!", false);
            return;
        }

        // true asks JsonUtility for indented output, so files are larger but readable.
        string jsonline = JsonUtility.ToJson(data, true);

        if (string.IsNullOrEmpty(jsonline))
        {
            Debug.LogWarning("Serialized data is empty.");
            return;
        }

        RecentDrawingScript recentscript = GameObject.FindFirstObjectByType<RecentDrawingScript>();

        // The recent drawings list is updated only when its log parent exists, and before the
        // write is attempted.
        if (recentscript != null && !string.IsNullOrEmpty(filePath) && recentscript.LogParent != null)
        {
            recentscript.AddRecentDrawing(fileName, filePath);
        }

        // Write errors, such as a missing folder or denied access, are caught, logged and
        // prompted. The failure prompt shows whatever display is set to.
        try
        {
            File.WriteAllText(filePath, jsonline);

            if (display)
            {
                Debug.Log("Save File Path: " + filePath);
                promptscript.SendPrompt("'" + fileName + "' Saved Successfully", true);
            }

        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error saving file: " + ex.Message);
            promptscript.SendPrompt("Unable To Save '" + fileName + "'!", true);
        }
    }


    /// <summary>
    /// Reads a .drainage JSON file and rebuilds the drawing. Environment items, drawing settings,
    /// defects and title blocks are restored during this call; dots and lines are created by
    /// coroutines, one per frame, afterwards. With posdata false, the current pan position and zoom
    /// are kept.
    /// </summary>
    public void LoadDrawing(string _loadPath, bool posdata = true)
    {

        bool isnew = true;

        try
        {
            this.filePath = _loadPath;

            string jsonline = File.ReadAllText(_loadPath);

            // Each list is read from its own FromJson pass over the same text.
            List<DotInfo> DotListData = JsonUtility.FromJson<Serializablelist>(jsonline).Dots;
            List<LineInfo> LineListData = JsonUtility.FromJson<Serializablelist>(jsonline).Lines;
            List<EnvironmentInfo> EnvironmentDataList = JsonUtility.FromJson<Serializablelist>(jsonline).Environment;
            List<DrawingInfo> DrawingData = JsonUtility.FromJson<Serializablelist>(jsonline).Drawinging;
            string overlayimg = JsonUtility.FromJson<Serializablelist>(jsonline).OverlayIMG_String;
            List<BlockData> headers = JsonUtility.FromJson<Serializablelist>(jsonline).TitleBlocks;

            // A file with no top-level dots but with lines keeps its dots nested inside each line.
            // The converters pull them out into one flat list and give each line a dotCodes list,
            // so the normal path can load the file. For example, two lines holding A, B and B, C
            // become dots A, B, C.
            if (DotListData.Count <= 0 && LineListData.Count > 0)
            {
                DotListData = ConvertLoadedDotsList(LineListData);
                LineListData = ConvertLoadedLineList(LineListData);
                Debug.Log("Old Save File Detected! Converting Data structure!");
            }


            // StartCoroutine runs LoadDrainage at once up to its first yield. So ToggleLines, the
            // counters and, if there are dots, the first dot all happen before LoadEnvironment;
            // the remaining dots and all lines follow on later frames.
            StartCoroutine(LoadDrainage(DotListData, LineListData));
            LoadEnvironment(EnvironmentDataList);

            // A save writes one DrawingInfo. Each entry reapplies the name, path, grid, view, map
            // or overlay, and defects.
            foreach (DrawingInfo drawing in DrawingData)
            {
                menuManager = UnityEngine.Object.FindFirstObjectByType<MenuManager>();
                // The name stored in the file becomes the displayed name, while FilePath takes the
                // path actually opened.
                menuManager.Filename.text = drawing.filename;
                menuManager.CurrentDrawing.gameObject.name = drawing.filename;
                menuManager.Drawingnametext.text = drawing.filename;

                drawingManager = UnityEngine.Object.FindFirstObjectByType<DrawingManager>();
                drawingManager.FilePath = _loadPath;
                drawingManager.FileName = drawing.filename;

                MapManager mapmanager = UnityEngine.Object.FindFirstObjectByType<MapManager>();

                RecentDrawingScript rds = GameObject.FindFirstObjectByType<RecentDrawingScript>();
                if (rds != null && drawingManager != null)
                {
                    rds.AddRecentDrawing(drawing.filename, _loadPath);
                }

                grid = UnityEngine.Object.FindFirstObjectByType<GridManager>();
                tb = UnityEngine.Object.FindFirstObjectByType<Toolbar>();
                panner = UnityEngine.Object.FindFirstObjectByType<PanScript>();

                tb.FindVitalComponents();

                //Grid Size
                grid.SquaresY = drawing.gridsize;
                drawingManager.GridSize = drawing.gridsize;

                // The grid is rebuilt after the size is set, in this order: squares, then the grid
                // itself, then its points.
                grid.SetGridSquares();
                grid.UpdateGrid();
                grid.AddGridPoints();


                //Grid Opacity
                OverlayManager _overlayman = UnityEngine.Object.FindFirstObjectByType<OverlayManager>();

                // Falls back to Square when the file has no grid type.
                string gridType = "Square";

                if (drawing.gridType != null && drawing.gridType != string.Empty)
                {
                    gridType = drawing.gridType;
                }

                if (_overlayman != null)
                {
                    bool gridstatus = true;
                    bool gridguide = true;

                    // Only the exact text False turns the grid or its guide off; an empty or
                    // missing value leaves it on.
                    if (drawing.gridToggle != string.Empty)
                    {
                        if (drawing.gridToggle == "False")

                            gridstatus = false;
                    }

                    if (drawing.gridGuide != string.Empty)
                    {
                        if (drawing.gridGuide == "False")
                            gridguide = false;
                    }

                    // Opacity, grid type and the toggles are applied 0.2 seconds later by
                    // setGridSettings.
                    StartCoroutine(setGridSettings(drawing.imageopacity, drawing.gridopacity, gridType, gridstatus, gridguide));
                }



                // The image scale is applied 0.5 seconds later, and not at all when it is zero.
                StartCoroutine(AdjustScale(drawing.ImageScale));




                if (isnew && posdata)
                {
                    panner = UnityEngine.Object.FindFirstObjectByType<PanScript>();
                    if (panner != null)
                    {


                        // The panel's saved local position is restored as its local position.
                        panner.gameObject.transform.localPosition = drawing.drawingpos;
                        // A zero zoom is skipped, so the current zoom stays.
                        if (drawing.drawingZoom != 0)
                        {
                            panner.SetZoom(drawing.drawingZoom);
                        }
                    }

                }

                // With the map enabled, its centre, zoom and type are restored first. Offline, the
                // embedded image is shown in place of the live map along with a reconnect button,
                // or the overlay is reset after a delay if there is no image. Online, the embedded
                // image is shown at once and the map tab is initialised.
                if (drawing.isGmapenabled)
                {
                    gmapscript = UnityEngine.Object.FindFirstObjectByType<GoogleMapsScript>();


                    gmapscript.isLocked = false;
                    gmapscript.lat = drawing.lat;
                    gmapscript.lon = drawing.lon;
                    gmapscript.zoom = drawing.GmapZoom;


                    // Map types match the enum names written at save time; any other value leaves
                    // the current map type.
                    if (drawing.maptype == "Roadmap")
                    {
                        gmapscript.SetRoadMap();
                    }

                    if (drawing.maptype == "Satellite")
                    {
                        gmapscript.SetSatelite();
                    }
                    gmapscript.Display.gameObject.SetActive(true);
                    gmapscript.SetMapOpacity(drawing.GmapOpacity);


                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {

                        Debug.LogWarning("No internet connection!, No access to google maps");


                        if (overlayimg != null && overlayimg != string.Empty)
                        {

                            MessagePromptScript mps = UnityEngine.Object.FindFirstObjectByType<MessagePromptScript>();
                            mapmanager = UnityEngine.Object.FindFirstObjectByType<MapManager>();
                            if (gmapscript != null)
                            {
                                mps.SendPrompt("No Internet Connection! Loading Google Map Data as image...", false);
                                mps.SendPrompt("Please reconnect to internet to make changes to map!", false);



                                gmapscript.Display.gameObject.SetActive(true);
                                gmapscript.Display.texture = LoadTextureFromBase64(overlayimg);
                                // The reconnect button appears only on this offline path.
                                mapmanager.SetReconnectButton();
                            }
                        }
                        else
                        {
                            StartCoroutine(NoOverlay());

                        }

                    }
                    else
                    {

                        // The embedded image is shown at once, while the map tab initialises in a
                        // coroutine on the MapManager.
                        gmapscript.Display.gameObject.SetActive(true);
                        gmapscript.Display.texture = LoadTextureFromBase64(overlayimg);

                        if (mapmanager != null)
                        {
                            mapmanager.StartCoroutine(mapmanager.InitGoogleMapsTab());
                        }

                    }


                }
                else
                {

                    // Without the map, the map tab is disabled. An embedded image, if present,
                    // becomes the custom overlay: its UV crop and rect size are restored, and it
                    // is then fitted within its own rect by SetNativeSizeWithinBounds.
                    mapmanager = UnityEngine.Object.FindFirstObjectByType<MapManager>();
                    if (mapmanager != null)
                    {
                        mapmanager.StartCoroutine(mapmanager.DisableGoogleMapsTab());
                    }
                    if (overlayimg != null && overlayimg != string.Empty)
                    {
                        BuildSpriteFromBase64(overlayimg);

                        mapmanager = UnityEngine.Object.FindFirstObjectByType<MapManager>();
                        if (mapmanager != null)
                        {
                            mapmanager.StartCoroutine(mapmanager.InitCustomMapTab());
                        }
                        Vector2 uv_xy = drawing.UV_XY;

                        Vector2 uv_wh = drawing.UV_WH;
                        drawingManager.SetUV(uv_xy, uv_wh);
                        Vector4 rectsize = drawing.RectSize;
                        drawingManager.SetBgRectSize(rectsize);
                        SetNativeSizeWithinBounds(drawingManager.overlayImage, drawingManager.overlayImage.GetComponent<RectTransform>());
                    }

                    else
                    {
                        StartCoroutine(NoOverlay());

                    }
                }

                foreach (DefectInfo defect in drawing.defects)
                {
                    // Each defect is created at the stored position, then placed at that local
                    // position with z set to 0. Its text box gets its own local position in the
                    // same way.
                    GameObject newDefect = Instantiate(DefectPrefab, defect.defectpos, Quaternion.identity, DefectParent.transform);

                    Vector3 defectpos = defect.defectpos;
                    defectpos.z = 0;

                    newDefect.gameObject.transform.localPosition = defectpos;


                    DefectScript defectScript = newDefect.GetComponent<DefectScript>();

                    Vector3 textpos = defect.textpos;
                    textpos.z = 0;
                    defectScript.Textbox.gameObject.transform.localPosition = textpos;


                    TMP_InputField _input = defectScript.Textbox.gameObject.GetComponentInChildren< TMP_InputField>();

                    _input.text = defect.text;

                    // A stored size of 1 or less falls back to 8.5; a size of 12 is used as is.
                    if (defect.fontsize > 1)
                    {
                        _input.textComponent.fontSize = defect.fontsize;
                    }
                    else
                    {
                        _input.textComponent.fontSize = 8.5f;
                    }

                    // ColorUtility accepts strings such as #RRGGBB or a colour name. If parsing
                    // fails, the prefab colour stays and a warning is logged.
                    Color col;
                    if (ColorUtility.TryParseHtmlString(defect.hexcolour, out col))
                    {
                        col.a = defect.textalpha;
                        _input.textComponent.color = col;
                    }
                    else
                    {
                        Debug.LogWarning("Invalid hex color format");
                    }

                    Color highlightcol;
                    if (ColorUtility.TryParseHtmlString(defect.highlightcol, out highlightcol))
                    {
                        highlightcol.a = defect.highlightopacity;
                        defectScript.TextBoxFill.gameObject.GetComponent<Image>().color = highlightcol;
                    }
                    else
                    {
                        Debug.LogWarning("Invalid hex color format");
                    }

                    // The style flags combine; bold with underline gives Bold | Underline.
                    FontStyles fs = FontStyles.Normal;
                    if (defect.isbold)
                    {
                        fs |= FontStyles.Bold;
                    }

                    if (defect.isitalic)
                    {
                        fs |= FontStyles.Italic;
                    }

                    if (defect.isunderline)
                    {
                        fs |= FontStyles.Underline;
                    }

                    _input.textComponent.fontStyle = fs;

                    // UpdateSize runs after the text, size and style are set, so it works from the
                    // final content.
                    defectScript.UpdateSize();
                }

            }

            // A missing title block list leaves the current blocks alone, and an empty one clears
            // them and loads the defaults. Otherwise the stored blocks replace the current ones
            // and the legend is turned on.
            if (headers != null)
            {
                if (headers.Count > 0)
                {
                    TitleBlockScript tbs = menuManager.titleBlockScript;
                    if (tbs != null)
                    {
                        tbs.DestroyBlocks();
                        foreach (BlockData header in headers)
                        {
                            tbs.ImportBlock(header.headerText, header.contentText, false);

                        }
                        menuManager.isLegend.isOn = true;
                        tbs.AddLegend();
                    }

                }
                else
                {
                    menuManager.titleBlockScript.DestroyBlocks();
                    menuManager.LoadDefaults();
                }

            }


            // The editors are closed 0.3 seconds later. CleanUpLines then runs while the drainage
            // coroutine is still creating dots and lines.
            StartCoroutine(OverlayAllow());

            CleanUpLines();


        }
        catch (FileNotFoundException ex)
        {
            // Only errors raised before LoadDrawing returns reach these handlers. A missing file
            // prompts the user; any other error is only logged. Errors inside the coroutines on
            // later frames are logged by Unity on their own.
            Debug.LogError("File not found: " + ex.Message);
            if (promptscript == null)
            {
                promptscript = UnityEngine.Object.FindFirstObjectByType<MessagePromptScript>();
            }
            promptscript.SendPrompt("File not found. Please check the path and try again.", true);
        }
        catch (Exception ex)
        {
            Debug.LogError("An error occurred while loading the drawing: " + ex.Message);
            Debug.LogError("Stack Trace: " + ex.StackTrace);

        }



    }

    /// <summary>
    /// Creates all dots, then all lines, waiting for each coroutine to finish. It then reports
    /// completion and the auto-save state, and warns when the opened path lies in the auto-save
    /// folder. Lines must come after dots, because LoadLines links them by searching DotParent for
    /// matching codes.
    /// </summary>
    private IEnumerator LoadDrainage(List<DotInfo> DotListData, List<LineInfo> LineListData)
    {





        layerscript.ToggleLines();

        // Zero totals cause no division, because neither loop body runs.
        totalItems = DotListData.Count + LineListData.Count;
        itemsProcessed = 0;

        // Set while the dots and lines are created, over later frames: an opened Aco gets its saved line.
        isLoading = true;
        yield return StartCoroutine(LoadDots(DotListData));


        yield return StartCoroutine(LoadLines(LineListData));
        isLoading = false;


        promptscript.SendPrompt("Loading Progress: 100%", true);

        drawingManager = UnityEngine.Object.FindFirstObjectByType<DrawingManager>();

        promptscript.SendPrompt("Opened '" + drawingManager.FileName + "'", false);

        if (tb.AutoSaveOn == true)
        {
            promptscript.SendPrompt("AutoSave Is Enabled", false);
        }
        else
        {
            promptscript.SendPrompt("AutoSave Is Disabled", false);
        }

        string autoSaveFolderPath = Path.Combine(Application.persistentDataPath, "AutoSaveBackUp");

        // Contains matches any path inside the auto-save backup folder.
        if (filePath.Contains(autoSaveFolderPath))
        {
            promptscript.SendPrompt("This drawing is a temporary auto-save. Warning: Please save your drawing to avoid any potential loss.", false);
        }
    }

    /// <summary>
    /// Creates one dot per record per frame. It restores the chamber properties, type, text styling
    /// and colour, and for Aco drains also the size, pivot, rotation and connection point. Each dot
    /// starts with no line links; LoadLines adds them.
    /// </summary>
    private IEnumerator LoadDots(List<DotInfo> DotListData)
    {
        foreach (DotInfo IncomingdotInfo in DotListData)
        {
            GameObject dotPrefabToUse = DotPrefab;
            // Default pivot for drains. A stored pivot of exactly (0, 0) is treated as not set, so
            // (0.5, 0.5) is used as stored but (0, 0) becomes (0, 1).
            Vector2 pivot = new Vector2(0f, 1f);
            if (IncomingdotInfo.objTag == "Aco")
            {
                dotPrefabToUse = AcoPrefab;


                if (IncomingdotInfo.Pivot != Vector2.zero)

                {
                    pivot = IncomingdotInfo.Pivot;
                }


            }

            Vector3 defPos = IncomingdotInfo.position;

            // Instantiated under DotParent with the stored value as a world position, then moved
            // to it as a local position further down. The object is named after the reference
            // text.
            GameObject NewDot = Instantiate(dotPrefabToUse, defPos, Quaternion.identity, DotParent.transform);
            NewDot.name = IncomingdotInfo.reference;

            if (IncomingdotInfo.objTag != null)
            {
                // Assigning a tag that is not defined in the project's tag list throws, so stored
                // tags must exist there. A missing tag keeps the prefab's tag.
                NewDot.tag = IncomingdotInfo.objTag;
            }


            ChamberProperties Chamber = NewDot.GetComponent<ChamberProperties>();



            // For drains, the ChamberProperties to configure is the one on the drain's point,
            // which is switched on first.
            if (IncomingdotInfo.objTag != null && IncomingdotInfo.objTag == "Aco")
            {

                var Drain = NewDot.GetComponent<DrainScript>();
                if (Drain != null)
                {
                    Drain.Point.SetActive(true);
                    Chamber = Drain.Point.gameObject.GetComponent<ChamberProperties>();

                }
                else
                {
                    Debug.LogWarning("DrainScript Not Found!");
                }

                NewDot.GetComponent<RectTransform>().pivot = pivot;

            }

            // Only the z angle is restored here; several chamber types below reapply all three
            // stored angles.
            Chamber.Chamber.transform.rotation = Quaternion.Euler(0, 0, IncomingdotInfo.rotation.z);

            NewDot.transform.localPosition = IncomingdotInfo.position;
            Chamber.ReferenceInputField.text = IncomingdotInfo.reference;
            Chamber.ILInputField.text = IncomingdotInfo.invertlevel;
            Chamber.code = IncomingdotInfo.code;

            // A stored size of 0 keeps the prefab's font size.
            if (IncomingdotInfo.refsize != 0)
            {
                Chamber.ReferenceInputField.textComponent.fontSize = IncomingdotInfo.refsize;

            }
            if (IncomingdotInfo.ilsize != 0)
            {
                Chamber.ILInputField.textComponent.fontSize = IncomingdotInfo.ilsize;

            }

            Chamber.ReferenceText.transform.localPosition = IncomingdotInfo.refpos;




            Chamber.SetRefColourFromHex(IncomingdotInfo.RefHexColour);
            Chamber.SetILColourFromHex(IncomingdotInfo.ILHexColour);

            // A blind point loses its chamber style and takes the object name BlindPoint in place
            // of the reference name.
            if (IncomingdotInfo.isblindpoint)
            {
                Chamber.ChamberBlind = true;
                NewDot.GetComponent<ChamberProperties>().NoneStyle();
                NewDot.gameObject.name = "BlindPoint";
                Chamber.LineControllers.Reverse();

            }

            if (IncomingdotInfo.isbranchMh)
            {
                Chamber.Branchpoint = true;
            }

            // The saved sewer type is restored; a chamber type below may set it again.
            if (Enum.TryParse(IncomingdotInfo.Sewertype, out ChamberProperties.SewerType sewertype))
            {
                Chamber.SetSewerType(sewertype);
            }

            string chambertype = IncomingdotInfo.chambertype;



            // Each chamber type string is tested on its own. Both naming schemes map to the same
            // style; for example, CircleClosed and FMH.Circle both call FMH_Circle. A string that
            // matches none of these makes no style call.
            if (chambertype == "CircleClosed" || chambertype == "FMH.Circle")
            {
                Chamber.FMH_Circle();
            }
            if (chambertype == "CircleOpen" || chambertype == "SMH.Circle")
            {
                Chamber.SMH_Circle();
            }
            if (chambertype == "SquareClosed" || chambertype == "FMH.Square")
            {
                Chamber.FMH_Square();
            }
            if (chambertype == "SquareOpen" || chambertype == "SMH.Square")
            {
                Chamber.SMH_Square();
            }
            if (chambertype == "FMH.Triangle")
            {
                Chamber.FMH_Triangle();
            }
            if (chambertype == "SMH.Triangle")
            {
                Chamber.SMH_Triangle();
            }
            if (chambertype == "FIC.Circle")
            {
                Chamber.FIC_Circle();
            }
            if (chambertype == "SIC.Circle")
            {
                Chamber.SIC_Circle();
            }
            if (chambertype == "FIC.Square")
            {
                Chamber.FIC_Square();
            }
            if (chambertype == "SIC.Square")
            {
                Chamber.SIC_Square();
            }
            if (chambertype == "FIC.Rect")
            {
                Chamber.FIC_Rect();
            }
            if (chambertype == "SIC.Rect")
            {
                Chamber.SIC_Rect();
            }
            if (chambertype == "Gully")
            {
                Chamber.gully();
            }
            // Outfall and RectOpen are styled here directly: a flag, a fixed square size of 300 or
            // 400 units, a sprite from ChamberStyleManager, and then the full stored rotation.
            if (chambertype == "Outfall")
            {
                Chamber.outfall_style = true;
                Chamber.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 300);
                Chamber.ChamberStyle.sprite = CSM.Outfall;
                Chamber.Chamber.transform.rotation = Quaternion.Euler(IncomingdotInfo.rotation);

            }
            if (chambertype == "RectOpen")
            {
                Chamber.rect_open = true;
                Chamber.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);

                Chamber.ChamberStyle.sprite = CSM.RectOpen;

                Chamber.Chamber.transform.rotation = Quaternion.Euler(IncomingdotInfo.rotation);


            }
            if (chambertype == "Node")
            {
                Chamber.Node();
            }
            if (chambertype == "RWP")
            {
                Chamber.RWP();
            }
            if (chambertype == "SVP")
            {
                Chamber.SVP();
            }
            if (chambertype == "Point")
            {
                Chamber.Point();
            }
            if (chambertype == "SinkGully")
            {
                Chamber.SinkGully();
            }
            if (chambertype == "None")
            {
                Chamber.NoneStyle();
            }
            if (chambertype == "Blind")
            {
                Chamber.NoneStyle();
            }
            if (chambertype == "HydroBrake")
            {
                Chamber.HydroBrake();
                Chamber.Chamber.transform.rotation = Quaternion.Euler(IncomingdotInfo.rotation);
            }
            if (chambertype == "Interceptor")
            {
                Chamber.Interceptor();
                Chamber.Chamber.transform.rotation = Quaternion.Euler(IncomingdotInfo.rotation);
            }
            if (chambertype == "SepticTank")
            {
                Chamber.SepticTank();
                Chamber.Chamber.transform.rotation = Quaternion.Euler(IncomingdotInfo.rotation);
            }
            if (chambertype == "Soakaway")
            {
                Chamber.Soakaway();
                Chamber.Chamber.transform.rotation = Quaternion.Euler(IncomingdotInfo.rotation);
            }
            if (chambertype == "RE")
            {
                Chamber.RoddingEye();
                Chamber.Chamber.transform.rotation = Quaternion.Euler(IncomingdotInfo.rotation);
            }

            // A bend replaces any chamber style set above with NoneStyle.
            if (IncomingdotInfo.isbend)
            {
                Chamber.isBend = true;
                NewDot.GetComponent<ChamberProperties>().NoneStyle();
            }




            // Attachment points are restored only where the chamber has them.
            if (Chamber.AttachPointA != null)
            {
                Chamber.AttachPointA.transform.localPosition = IncomingdotInfo.AttachPosA;
            }

            if (Chamber.AttachPointB != null)
            {
                Chamber.AttachPointB.transform.localPosition = IncomingdotInfo.AttachPosB;
            }
            // Both font styles start from Normal and take the stored bold, italic and underline.
            FontStyles Reffontstyles = FontStyles.Normal;

            FontStyles ILfontstyles = FontStyles.Normal;

            if (IncomingdotInfo.isRefbold)
            {
                Reffontstyles |= FontStyles.Bold;
            }
            if (IncomingdotInfo.isILbold)
            {
                ILfontstyles |= FontStyles.Bold;
            }

            if (IncomingdotInfo.isRefitalic)
            {
                Reffontstyles |= FontStyles.Italic;
            }
            if (IncomingdotInfo.isILitalic)
            {
                ILfontstyles |= FontStyles.Italic;
            }

            if (IncomingdotInfo.isRefunderline)
            {
                Reffontstyles |= FontStyles.Underline;
            }
            if (IncomingdotInfo.isILunderline)
            {
                ILfontstyles |= FontStyles.Underline;
            }





            // The highlight is shown only when it is flagged and a colour is stored; its alpha is
            // then replaced by the stored opacity.
            if (IncomingdotInfo.ishighlight && IncomingdotInfo.highlightcol != null)
            {
                Chamber.TextSelected.SetActive(true);
                Chamber.SetHighlightColFromHex(IncomingdotInfo.highlightcol);


                Color highcol = Chamber.TextSelected.gameObject.GetComponent<Image>().color;
                highcol.a = IncomingdotInfo.highlightopacity;
                Chamber.TextSelected.gameObject.GetComponent<Image>().color = highcol;

            }



            Chamber.ReferenceInputField.textComponent.fontStyle = Reffontstyles;
            Chamber.ILInputField.textComponent.fontStyle = ILfontstyles;





            // Drain geometry is applied after styling, in this order: connection point, size,
            // pivot, a z-only rotation, then the drain point style.
            if (IncomingdotInfo.objTag != null && IncomingdotInfo.objTag == "Aco")
            {
                var Drain = NewDot.GetComponent<DrainScript>();

                Drain.Point.GetComponent<RectTransform>().anchoredPosition = IncomingdotInfo.ConnectionPoint;
                NewDot.gameObject.GetComponent<RectTransform>().sizeDelta = IncomingdotInfo.DrainSize;
                NewDot.GetComponent<RectTransform>().pivot = pivot;


                if (IncomingdotInfo.DrainRotation == Vector3.zero)
                {
                    NewDot.gameObject.transform.localRotation = Quaternion.Euler(0, 0, 0);
                }
                else
                {
                    NewDot.gameObject.transform.localRotation = Quaternion.Euler(0, 0, IncomingdotInfo.DrainRotation.z);
                }



                Chamber.DrainPointStlye();






            }

            // Chamber colour and opacity are applied last, when a hex colour is present.
            if (IncomingdotInfo.colorHex != null)
            {

                Chamber.SetChamberColorWithHex(IncomingdotInfo.colorHex, IncomingdotInfo.colorOpacity);
            }

            // Any line links on the new dot are cleared; LoadLines rebuilds them from each line's
            // dotCodes.
            Chamber.LineControllers.Clear();

            // Update progress
            itemsProcessed += 1;
            // Progress is rounded to the nearest percent; 1 of 3 items shows 33%.
            int progressPercentage = Mathf.RoundToInt((float)itemsProcessed / totalItems * 100);


            promptscript.SendPrompt($"Loading Progress: {progressPercentage}%", true);
            // Wait for the next frame
            yield return null;
        }


    }

    /// <summary>
    /// Creates one line per record per frame. Each line is hidden while it is set up, gets its
    /// type, colour, style, overlays and flags, is linked to the dots whose codes it lists, and is
    /// then shown with its overlays rebuilt.
    /// </summary>
    private IEnumerator LoadLines(List<LineInfo> LineListData)
    {
        foreach (LineInfo linedata in LineListData)
        {
            // Created at the parent's position, then moved to the stored local position.
            GameObject line = Instantiate(LinePrefab, LineParent.transform.position, Quaternion.identity, LineParent.transform);

            line.name = linedata.Line_Name;

            line.transform.localPosition = linedata.lineobjpos;

            line.GetComponent<LineRenderer>().enabled = false;

            var lm = line.GetComponent<lineController>();

            // Only Foul, Storm or Combined set a type flag; any other value sets none.
            if (linedata.Type != null && linedata.Type != string.Empty)
            {
                if (linedata.Type == "Foul")
                {
                    lm.Foul = true;
                }
                else if (linedata.Type == "Storm")
                {
                    lm.Storm = true;
                }
                else if (linedata.Type == "Combined")
                {
                    lm.Combined = true;
                }
            }



            if (linedata.Color != null)
            {
                // The stored colour is read as hex digits with # put in front, so FF0000 parses as
                // red. A bad value is logged and the prefab colour stays.
                string hexColor = "#" + linedata.Color;
                Color color;
                if (ColorUtility.TryParseHtmlString(hexColor, out color))
                {
                    lm.ThisLineRenderer.startColor = color;
                    lm.ThisLineRenderer.endColor = color;
                }
                else
                {
                    Debug.LogError("Invalid HEX color code: " + hexColor);
                }
            }




            if (linedata.linetype != null)
            {
                lm.SetLineTypeByString(linedata.linetype, lm);
            }



            foreach (RefOverlayInfo overlaydata in linedata.RefOverlays)
            {
                // Each overlay is created under the line's reference container. Sizes stored as
                // Vector3 are narrowed back to a Vector2 sizeDelta.
                GameObject refoverlay = Instantiate(refprefab, overlaydata.refobjposition, Quaternion.identity, lm.ReferenceParent.transform);
                refoverlay.gameObject.name = overlaydata.name;


                var refoverlayProperties = refoverlay.GetComponentInChildren<ReferenceScript>();

                RectTransform refTransform = refoverlayProperties.gameObject.GetComponent<RectTransform>();

                refoverlayProperties.gameObject.transform.localPosition = overlaydata.refobjposition;

                refTransform.sizeDelta = (Vector2)overlaydata.refobjscale;

                refoverlayProperties.Reference.gameObject.transform.localPosition = overlaydata.reftextpos;


                refoverlayProperties.Reference.GetComponent<RectTransform>().sizeDelta = (Vector2)overlaydata.reftextscale;

                if (overlaydata.reftextsize != 0)
                {
                    refoverlayProperties.PipeReference.textComponent.fontSize = overlaydata.reftextsize;
                }

                Color color;
                if (ColorUtility.TryParseHtmlString(overlaydata.textcolor, out color))
                {
                    color.a = overlaydata.textalpha;
                    refoverlayProperties.PipeReference.textComponent.color = color;
                }
                else
                {
                    Debug.LogWarning("Invalid hex color format");
                }

                FontStyles refFontstyles = FontStyles.Normal;

                if (overlaydata.isbold)
                {
                    refFontstyles |= FontStyles.Bold;
                }

                if (overlaydata.isitalic)
                {
                    refFontstyles |= FontStyles.Italic;
                }

                if (overlaydata.isunderline)
                {
                    refFontstyles |= FontStyles.Underline;
                }



                if (overlaydata.ishighlight && overlaydata.highlightcol != null)
                {

                    refoverlayProperties.SetHighlightColFromHex(overlaydata.highlightcol);

                    Image highlight = refoverlayProperties.PipeReference.gameObject.GetComponent<Image>();

                    Color highcol = highlight.color;
                    highcol.a = overlaydata.highlightopacity;
                    highlight.color = highcol;

                }


                refoverlayProperties.PipeReference.textComponent.fontStyle = refFontstyles;




                // UpdateOverlay runs before Size, Material and Length are set, and
                // UpdateReferences runs after.
                refoverlayProperties.UpdateOverlay();
                refoverlayProperties.Size = overlaydata.size;
                refoverlayProperties.Material = overlaydata.material;
                refoverlayProperties.Length = overlaydata.length;
                refoverlayProperties.UpdateReferences();


            }

            // The gully, blind, branched and downstream flags are only ever set to true here;
            // otherwise the prefab's values hold.
            if (linedata.isgullyline)
            {
                lm.isgullyline = true;
            }


            if (linedata.blindline)
            {
                lm.blindline = true;
            }

            // Exactly true flips the arrow, and any other stored text unflips it. With no stored
            // value, only branched lines flip.
            if (linedata.arrowflip != null)
            {
                if (linedata.arrowflip == "true")
                {


                    lm.arrowlinerenderer.flipDirection = true;


                }
                else
                {
                    lm.arrowlinerenderer.flipDirection = false;
                }
            }
            else
            {
                if (linedata.branchedline)
                {
                    lm.arrowlinerenderer.flipDirection = true;

                }
            }



            // Only the text False, as bool.ToString writes it, turns isCreate off; anything else,
            // null included, turns it on.
            if (linedata.isCreate == "False")
            {
                lm.arrowlinerenderer.isCreate = false;
            }
            else
            {
                lm.arrowlinerenderer.isCreate = true;
            }



            if (linedata.branchedline)
            {
                lm.isbranched = true;
            }

            if (linedata.isDownStream)
            {
                lm.isDownStream = true;
            }

            //READ DOT CODE
            foreach (string dotCode in linedata.dotCodes)
            {
                // Each code is matched against every dot under DotParent, with drains resolved
                // through DrainScript.Dot. A dot joins the line once, in dotCodes order, and
                // records this line both as its line and in its LineControllers. With codes [A, B]
                // and dots A, B, C, the line gets [A, B].
                foreach (Transform dot in DotParent.transform)
                {
                    ChamberProperties chamber = null;
                    if (dot.gameObject.tag != "Chamber")
                    {
                        chamber = dot.gameObject.GetComponent<DrainScript>().Dot;
                    }
                    else
                    {
                        chamber = dot.gameObject.GetComponent<ChamberProperties>();
                    }

                    if (chamber.code == dotCode)
                    {
                        if (lm.dots.Contains(chamber) == false)
                        {
                            lm.dots.Add(chamber);
                            chamber.line = lm;

                            if (!chamber.LineControllers.Contains(lm))
                            {
                                chamber.LineControllers.Add(lm);
                            }

                        }

                    }

                }
            }

            // The renderer is enabled only once the dots are attached, and then the overlays are
            // rebuilt.
            lm.ThisLineRenderer.enabled = true;
            lm.RebuildOverlays();


            // Update progress
            itemsProcessed += 1;
            int progressPercentage = Mathf.RoundToInt((float)itemsProcessed / totalItems * 100);


            promptscript.SendPrompt($"Loading Progress: {progressPercentage}%", true);
            // Wait for the next frame
            yield return null;

        }

    }

    /// <summary>
    /// Rebuilds every environment entry within the call, one list at a time. Each item is
    /// instantiated under its parent, placed at its stored local position with a z-only rotation,
    /// sized, and then given its code, colours and styles.
    /// </summary>
    private void LoadEnvironment(List<EnvironmentInfo> EnvironmentDataList)
    {
        foreach (EnvironmentInfo data in EnvironmentDataList)
        {

            //LoadDimensions
            foreach (DimensionInfo dimension in data.dimensions)
            {

                // A dimension root is built from scratch with a RectTransform and a
                // DimensionScript. It is parented before the stored local position is applied, so
                // that position is relative to DimensionParent, and its z is then zeroed.
                GameObject dim = new GameObject();
                dim.gameObject.name = "Dimension";
                dim.AddComponent<RectTransform>();

                dim.transform.SetParent(DimensionParent.transform);
                dim.transform.localPosition = dimension.Position;

                dim.AddComponent<DimensionScript>();
                DimensionScript dims = dim.GetComponent<DimensionScript>();


                Vector3 dimpos = dim.transform.localPosition;
                dimpos.z = 0f;
                dim.transform.localPosition = dimpos;


                foreach (PosSizeinfo partInfo in dimension.Dimdata)
                {

                    // Parts are matched by name. B1, B2 and Line become brackets, Text becomes a
                    // text part, and Area becomes an invisible bracket that is handed to any
                    // MoveObject under the root. Parts with other names are skipped.
                    if (partInfo.name == "B1")
                    {
                        GameObject part = Instantiate(BracketPrefab, partInfo.position, Quaternion.identity, dim.transform);
                        part.GetComponent<RectTransform>().sizeDelta = partInfo.size;
                        part.gameObject.name = "B1";
                        dims.B1 = part.gameObject;
                        part.transform.localPosition = partInfo.position;
                        // Keeps the prefab's x and y angles and takes the stored z.
                        part.transform.rotation = Quaternion.Euler(part.transform.rotation.eulerAngles.x,part.transform.rotation.eulerAngles.y, partInfo.rotation.z);
                    }
                    if (partInfo.name == "B2")
                    {
                        GameObject part = Instantiate(BracketPrefab, partInfo.position, Quaternion.identity, dim.transform);
                        part.GetComponent<RectTransform>().sizeDelta = partInfo.size;
                        part.gameObject.name = "B2";
                        dims.B2 = part.gameObject;
                        part.transform.localPosition = partInfo.position;

                        part.transform.rotation = Quaternion.Euler(part.transform.rotation.eulerAngles.x,part.transform.rotation.eulerAngles.y, partInfo.rotation.z);
                    }

                    if (partInfo.name == "Line")
                    {
                        GameObject part = Instantiate(BracketPrefab, partInfo.position, Quaternion.identity, dim.transform);
                        part.GetComponent<RectTransform>().sizeDelta = partInfo.size;
                        part.gameObject.name = "Line";
                        dims.Line = part.gameObject;
                        part.transform.localPosition = partInfo.position;
                        part.transform.rotation = Quaternion.Euler(part.transform.rotation.eulerAngles.x,part.transform.rotation.eulerAngles.y, partInfo.rotation.z);
                    }

                    if (partInfo.name == "Text")
                    {
                        GameObject part = Instantiate(TextPrefab_Dim, partInfo.position, Quaternion.identity, dim.transform);
                        part.gameObject.name = "Text";
                        dims.Text = part.gameObject;

                        var tis = part.GetComponentInChildren<TextInputScript>();


                        // The placeholder text Text is not written back, so the prefab's default
                        // text stays.
                        if (partInfo.textinput != "Text")
                        {
                            tis.SetText(partInfo.textinput);
                        }

                        part.transform.localPosition = partInfo.position;
                        part.GetComponent<RectTransform>().sizeDelta = partInfo.size;
                        part.transform.rotation = Quaternion.Euler(part.transform.rotation.eulerAngles.x,part.transform.rotation.eulerAngles.y, partInfo.rotation.z);
                        // The dimension's font size is set on the text part.
                        part.GetComponent<TextInputScript>().inputField.textComponent.fontSize = dimension.fontsize;
                    }

                    if (partInfo.name == "Area")
                    {
                        GameObject part = Instantiate(BracketPrefab, partInfo.position, Quaternion.identity, dim.transform);
                        part.gameObject.name = "Area";
                        dims.Area = part;
                        part.GetComponent<Image>().enabled = false;
                        part.GetComponent<RectTransform>().sizeDelta = partInfo.size;
                        part.transform.localPosition = partInfo.position;
                        part.transform.rotation = Quaternion.Euler(part.transform.rotation.eulerAngles.x,part.transform.rotation.eulerAngles.y, partInfo.rotation.z);
                        MoveObject mo = dim.gameObject.GetComponentInChildren<MoveObject>();

                        if (mo != null)
                        {
                            mo.Area = part.gameObject;
                        }

                    }
                }




            }

            //LoadPLots
            foreach (PlotInfo plotdata in data.plots)
            {

                // Created at the world origin under PlotParent, then moved to the stored local
                // position with a z-only rotation.
                GameObject NewPlot = Instantiate(PlotBasePrefab, new Vector3(0, 0, 0), Quaternion.identity, PlotParent.transform);
                NewPlot.gameObject.name = plotdata.name;
                NewPlot.gameObject.transform.localPosition =  plotdata.PlotPos;

                NewPlot.gameObject.transform.rotation = Quaternion.Euler(0, 0, plotdata.PlotRotation.z);


                LineGenerator _plotlinegen = NewPlot.GetComponent<LineGenerator>();

                MeshClickHandler clickHandler = NewPlot.GetComponent<MeshClickHandler>();

                foreach (PlotPointInfo plotpoints in plotdata.points)
                {

                    // Each stored point becomes a child of the plot, and positionCount grows with
                    // it so the renderer has one position per point. The point's size grows by
                    // half, so 20 by 20 becomes 30 by 30, and its normal button colour turns
                    // clear.
                    GameObject plotpoint = Instantiate(PointPrefab, plotpoints.position, Quaternion.identity, NewPlot.gameObject.transform);
                    plotpoint.gameObject.transform.localPosition = plotpoints.position;

                    _plotlinegen.Points.Add(plotpoint);

                    _plotlinegen.LR.positionCount += 1;

                    plotpoint.GetComponent<RectTransform>().sizeDelta = plotpoint.GetComponent<RectTransform>().sizeDelta * 1.5f;

                    ColorBlock ColBlock = plotpoint.GetComponent<Button>().colors;
                    ColBlock.normalColor = Color.clear;
                    plotpoint.GetComponent<Button>().colors = ColBlock;

                }
                clickHandler.islocked = plotdata.islocked;
                // Locked plots hide their points and disable their MoveWithGridScript. Unlocked
                // plots show them, enable it, and set a transparent black button colour.
                if (plotdata.islocked)
                {
                    if (_plotlinegen != null)
                    {
                        foreach (GameObject point in _plotlinegen.Points)
                        {
                            point.GetComponent<Image>().enabled = false;
                            point.GetComponent<MoveWithGridScript>().enabled = false;
                        }
                    }
                }
                else
                {
                    if (_plotlinegen != null)
                    {
                        foreach (GameObject point in _plotlinegen.Points)
                        {
                            point.GetComponent<Image>().enabled = true;
                            point.GetComponent<MoveWithGridScript>().enabled = true;

                            Button button = point.gameObject.GetComponent<Button>();
                            Color newcolor = Color.black;
                            newcolor.a = 0;
                            ColorBlock colorBlock = button.colors;
                            colorBlock.normalColor = newcolor;
                            button.colors = colorBlock;
                        }
                    }

                }

                // The outline and colours go through LineGenerator's setters.
                _plotlinegen.SetOutLine(plotdata.isOutline);
                _plotlinegen.SetOutLineColourFromHex(plotdata.OutlineColour);
                _plotlinegen.SetInfilColourFromHex(plotdata.InfilColour);

            }

            // Squares are placed like circles and text boxes: local position, size, then z-only
            // rotation. ShapeScript settings apply only when the clone has one.
            foreach (ShapeInfo square in data.squares)
            {
                GameObject NewSquare = Instantiate(SquarePrefab, square.position, Quaternion.identity, SquareParent.transform);
                NewSquare.name = square.name;
                NewSquare.gameObject.GetComponent<RectTransform>().sizeDelta = square.size;
                NewSquare.transform.localPosition = square.position;
                
                NewSquare.transform.rotation = Quaternion.Euler(0, 0, square.rotation.z);


                ShapeScript sh = NewSquare.gameObject.GetComponent<ShapeScript>();

                if (sh != null)
                {

                    sh.code = square.code;


                    bool outline = true;

                    if (!square.isoutline)
                    {
                        outline = false;
                    }

                    sh.SetOutLine(outline);
                    sh.SetOutLineColourFromHex(square.outlineColour);
                    sh.SetInfilColourFromHex(square.InfilColour);
                }

            }

            foreach (ShapeInfo circle in data.circles)
            {
                GameObject NewCircle = Instantiate(CirclePrefab, circle.position, Quaternion.identity, CircleParent.transform);
                NewCircle.name = circle.name;
                NewCircle.gameObject.GetComponent<RectTransform>().sizeDelta = circle.size;


                // A circle stored with zero size is given 100 by 100.
                if (circle.size.x == 0 && circle.size.y == 0)
                {
                    NewCircle.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
                }


                NewCircle.transform.localPosition = circle.position;

                NewCircle.transform.rotation = Quaternion.Euler(0, 0, circle.rotation.z);


                ShapeScript sh = NewCircle.gameObject.GetComponent<ShapeScript>();

                if (sh != null)
                {
                    sh.code = circle.code;

                    sh.SetOutLine(circle.isoutline);
                    sh.SetOutLineColourFromHex(circle.outlineColour);
                    sh.SetInfilColourFromHex(circle.InfilColour);
                }


            }

            foreach (LineShapeInfo lineshape in data.lines)
            {
                GameObject NewLine = Instantiate(LineBasePrefab, LineShapeParent.transform.position, Quaternion.identity, LineShapeParent.transform);
                NewLine.name = lineshape.name;

                LineDrawController ldc = NewLine.GetComponent<LineDrawController>();

                // A looped shape closes its LineRenderer.
                if (lineshape.islooped)
                {
                    ldc.islooped = true;
                    ldc.lr.loop = true;
                }


                foreach (PointInfo point in lineshape.points)
                {

                    // Points are hidden and ignore raycasts, and positionCount grows by one for
                    // each.
                    GameObject pointobj = Instantiate(LinePointPrefab, point.position, Quaternion.identity, NewLine.transform);
                    pointobj.transform.localPosition = point.position;
                    ldc.Points.Add(pointobj);

                    Image pointImage = pointobj.GetComponent<Image>();
                    pointImage.raycastTarget = false;
                    pointImage.enabled = false;

                    ldc.lr.positionCount += 1;
                }

                // The line type is set before the segments are rebuilt. Colour and opacity follow
                // only when a colour is stored.
                ldc.SetLineType(lineshape.linetype);
                ldc.UpdateLineSegments();

                if (lineshape.hexcol != null && lineshape.hexcol != string.Empty)
                {
                    ldc.SetColFromHex(lineshape.hexcol);
                    ldc.SetOpacity(lineshape.opacity);
                }


            }

            // Text boxes get position, z-only rotation and size before their text, font size and
            // colours.
            foreach (TextBoxInfo textbox in data.textboxes)
            {
                GameObject newTB = Instantiate(TextBoxPrefab, textbox.position, Quaternion.identity, TextBoxParent.transform);

                newTB.transform.localPosition = textbox.position;

                newTB.transform.rotation = Quaternion.Euler(0, 0, textbox.rotation.z);
                newTB.gameObject.GetComponent<RectTransform>().sizeDelta = textbox.size;


                TextBoxScript tbs = newTB.GetComponent<TextBoxScript>();
                tbs.code = textbox.code;

                tbs.TextBoxField.text = textbox.text;
                tbs.TextBoxField.textComponent.fontSize = textbox.fontsize;

                // The button's normal colour is set to transparent black.
                Button newbutton = tbs.gameObject.GetComponent<Button>();
                ColorBlock colorBlock = newbutton.colors;
                Color clear = Color.black;
                clear.a = 0;
                colorBlock.normalColor = clear;
                newbutton.colors = colorBlock;


                Color col;
                if (ColorUtility.TryParseHtmlString(textbox.hexcolour, out col))
                {
                    col.a = textbox.textalpha;
                    tbs.TextBoxField.textComponent.color = col;
                }
                else
                {
                    Debug.LogWarning("Invalid hex color format");
                }


                FontStyles fs = FontStyles.Normal;
                if (textbox.isbold)
                {
                    fs |= FontStyles.Bold;
                }

                if (textbox.isitalic)
                {
                    fs |= FontStyles.Italic;
                }

                if (textbox.isunderline)
                {
                    fs |= FontStyles.Underline;
                }



                // The highlight colour is set first, and its alpha is then replaced by the stored
                // opacity on the input field's Image.
                if (textbox.ishighlight && textbox.highlightcol != null)
                {

                    tbs.SetHighlightColFromHex(textbox.highlightcol);


                    Color highcol = tbs.TextBoxField.gameObject.GetComponent<Image>().color;
                    highcol.a = textbox.highlightopacity;
                    tbs.TextBoxField.gameObject.GetComponent<Image>().color = highcol;

                }

                tbs.TextBoxField.textComponent.fontStyle = fs;
                // The size is updated before the text box is refreshed.
                tbs.UpdateSize();

                tbs.UpdateTextBox();


            }

            foreach (AssetInfo asset in data.assets)
            {
                GameObject assetPrefab = null;
                Transform parent = null;
                // Names map to prefabs exactly as saved, case included: Bush, Road_Straight,
                // Road_bend_90, Road_T_Junction, Cross_Intersection_Road and Road_bend_45. A name
                // that matches none of them creates nothing.
                if (asset.name == "Bush")
                {
                    assetPrefab = AssetPrefab;
                    parent = BushParent;
                }
                if (asset.name == "Road_Straight")
                {
                    assetPrefab = Road_Straight;
                    parent = RoadParent;
                }
                if (asset.name == "Road_bend_90")
                {
                    assetPrefab = Road_Bend_90;
                    parent = RoadParent;
                }
                if (asset.name == "Road_T_Junction")
                {
                    assetPrefab = Road_T_Junction;
                    parent = RoadParent;
                }
                if (asset.name == "Cross_Intersection_Road")
                {
                    assetPrefab = Road_CrossRoad;
                    parent = RoadParent;
                }
                if (asset.name == "Road_bend_45")
                {
                    assetPrefab = Road_Bend_45;
                    parent = RoadParent;
                }




                if (assetPrefab != null)
                {
                    GameObject NewAsset = Instantiate(assetPrefab, asset.pos, Quaternion.identity, parent.transform);
                    // The clone is renamed to the stored name, so the next save writes the same
                    // road name instead of one ending in (Clone).
                    NewAsset.gameObject.name = asset.name;
                    NewAsset.transform.localPosition = asset.pos;
                    NewAsset.GetComponent<RectTransform>().sizeDelta = asset.size;

                    // A clone of the prefab named AssetPrefab is treated as a bush and gets
                    // BushSprite and its code; clones tagged Road get their code on RoadScript.
                    if (assetPrefab.name == "AssetPrefab")
                    {
                        NewAsset.GetComponent<Image>().sprite = BushSprite;
                        NewAsset.gameObject.GetComponent<ShapeScript>().code = asset.code;
                    }

                    if (NewAsset.gameObject.tag == "Road")
                    {

                        NewAsset.gameObject.GetComponent<RoadScript>().code = asset.code;

                       

                    }

                    NewAsset.transform.rotation = Quaternion.Euler(0, 0, asset.rotation.z);


                }









            }
        }
    }

    /// <summary>
    /// Waits 0.5 seconds before applying a non-zero scale.
    /// </summary>
    private IEnumerator AdjustScale(Vector3 ImageScale)
    {


        if (ImageScale != Vector3.zero)
        {
            yield return new WaitForSeconds(0.5f);
            drawingManager.SetImageScale(ImageScale);
        }
    }

    /// <summary>
    /// Applies the saved grid and opacity settings 0.2 seconds after it starts: the overlay viewer
    /// texture, the dot or square grid, the opacities with their slider values, and the guide, grid
    /// and snap toggles.
    /// </summary>
    private IEnumerator setGridSettings(float ImageOpacity, float GridOpacity, string gridType, bool gridStatus, bool guideLines)
    {
        yield return new WaitForSeconds(0.2f);

        DrawingManager dm = UnityEngine.Object.FindFirstObjectByType<DrawingManager>();

        OverlayManager _overlayman = UnityEngine.Object.FindFirstObjectByType<OverlayManager>();

        GridSettings gs = UnityEngine.Object.FindFirstObjectByType<GridSettings>();

        if (_overlayman != null && dm != null)
        {

            if (dm.overlayImage.texture != null)
            {
                _overlayman.SetOverlayViewer(dm.overlayImage.texture);

            }

            _overlayman.gridType = gridType;

            // Any grid type other than Dot gets the square grid.
            if (gridType == "Dot")
            {
                gs.SetDotGrid();
            }
            else
            {
                gs.SetSquareGrid();
            }

            // When both opacities are zero, defaults of 0.5 for the image and 0.97 for the grid
            // are used instead.
            if (ImageOpacity == 0 && GridOpacity == 0)
            {
                _overlayman.ImageOpacity = 0.5f;
                _overlayman.GridOpacity = 0.97f;

                _overlayman.ImageOpacitySlider2.value = 0.5f;
                _overlayman.GridSlider.value = 0.97f;

                _overlayman.UpdateImageOpacity(_overlayman.ImageOpacitySlider2);
                _overlayman.UpdateGridOpacity();
            }
            else
            {
                _overlayman.ImageOpacity = ImageOpacity;
                _overlayman.GridOpacity = GridOpacity;

                _overlayman.ImageOpacitySlider2.value = ImageOpacity;
                _overlayman.GridSlider.value = GridOpacity;

                _overlayman.UpdateImageOpacity(_overlayman.ImageOpacitySlider2);
                _overlayman.UpdateGridOpacity();

            }

            // Each flag is set to the opposite of the wanted state before the toggle calls below;
            // for gridStatus true, GridStatus is false when ToggleGrid runs. Snap is set to false
            // before SnapToggle.
            if (guideLines == false)
            {
                gs.GridGuide = true;
            }
            else
            {
                gs.GridGuide = false;
            }

            if (gridStatus == false)
            {
                gs.GridStatus = true;
            }
            else
            {
                gs.GridStatus = false;
            }

            gs.GridSnap = false;
            gs.SnapToggle();
            gs.ToggleGuide();
            gs.ToggleGrid();




        }
    }

    /// <summary>
    /// After 0.3 seconds, closes the text editor tab and hides the shape editor, for whichever of
    /// them is present.
    /// </summary>
    private IEnumerator OverlayAllow()
    {


        yield return new WaitForSeconds(0.3f);
        foreach (Transform line in LineParent.transform)
        {
            lineController lm = line.GetComponent<lineController>();
        }

        TextEditorScript te = UnityEngine.Object.FindFirstObjectByType<TextEditorScript>();

        if (te != null)
        {
            te.CloseTab();
        }

        ShapeEditorScript shapeeditor = UnityEngine.Object.FindFirstObjectByType<ShapeEditorScript>();

        if (shapeeditor != null)
        {
            shapeeditor.HideShapeEditor();
        }
    }


    /// <summary>
    /// Returns the texture as base64 PNG, or null when it is missing or not a Texture2D.
    /// EncodeToPNG needs a texture whose pixels are readable.
    /// </summary>
    private string SaveSpriteImageAsBase64(Texture texture)
    {
        Debug.Log("Saving Image!");

        if (texture != null && texture is Texture2D)
        {
            byte[] imageBytes = ((Texture2D)texture).EncodeToPNG();
            return Convert.ToBase64String(imageBytes);
        }

        return null;
    }

    /// <summary>
    /// Copies the RawImage texture through ToTexture2D, so textures of any type can be encoded,
    /// then returns it as base64 PNG. Returns null when there is no texture.
    /// </summary>
    private string SaveRawImageTextureAsBase64(RawImage rawImage)
    {
        if (rawImage != null && rawImage.texture != null)
        {
            byte[] imageBytes = ToTexture2D(rawImage.texture).EncodeToPNG();
            return Convert.ToBase64String(imageBytes);
        }
        return null;
    }

    /// <summary>
    /// Blits the texture into a temporary render texture and makes that the active target, because
    /// ReadPixels reads from the active one. The pixels are copied into a new Texture2D of the same
    /// size, then the previous active target is restored and the temporary texture released.
    /// </summary>
    private Texture2D ToTexture2D(Texture texture)
    {
        RenderTexture renderTexture = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        Graphics.Blit(texture, renderTexture);
        RenderTexture currentRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;
        Texture2D texture2D = new Texture2D(texture.width, texture.height);
        texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        texture2D.Apply();
        RenderTexture.active = currentRenderTexture;
        RenderTexture.ReleaseTemporary(renderTexture);
        return texture2D;
    }

    /// <summary>
    /// Decodes base64 into a texture, which LoadImage resizes to the image. Empty input gives null,
    /// and text that is not valid base64 throws FormatException.
    /// </summary>
    private Texture2D LoadTextureFromBase64(string base64String)
    {
        if (!string.IsNullOrEmpty(base64String))
        {
            byte[] imageBytes = Convert.FromBase64String(base64String);
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(imageBytes); // This automatically resizes the texture dimensions to match the image
            return texture;
        }
        return null;
    }

    /// <summary>
    /// Decodes the base64 image into the drawing's overlay RawImage, shows it and enables the
    /// overlay edit button. An empty string, or no DrawingManager, resets the overlay after 0.5
    /// seconds instead.
    /// </summary>
    private void BuildSpriteFromBase64(string base64Image)
    {

        drawingManager = UnityEngine.Object.FindFirstObjectByType<DrawingManager>();
        if (!string.IsNullOrEmpty(base64Image) && drawingManager != null)
        {


            // Convert the Base64 string to a byte array
            byte[] imageBytes = Convert.FromBase64String(base64Image);

            // Create a new Texture2D and load the image data
            Texture2D texture = new Texture2D(1, 1);


            texture.LoadImage(imageBytes);

            // Create a sprite from the texture
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

            // Activate the overlay image and set its texture to the loaded one
            drawingManager.overlayImage.gameObject.SetActive(true);
            RawImage overlayImage = drawingManager.overlayImage;

            if (overlayImage != null)
            {
                overlayImage.texture = sprite.texture;
            }

            Toolbar toolbar = UnityEngine.Object.FindFirstObjectByType<Toolbar>();

            if (toolbar != null)
            {
                toolbar.OverlayEditButton.interactable = true;
            }
        }
        else
        {
            StartCoroutine(NoOverlay());
        }
    }

    void AdjustRawImageSize(RawImage rawImage, Sprite overlay)
    {
        // Get the RectTransform of the RawImage
        RectTransform rawImageRect = rawImage.rectTransform;

        // Calculate the aspect ratio of the image
        float imageAspect = overlay.rect.width / overlay.rect.height;

        // Get the current size of the RawImage's RectTransform
        float rectWidth = rawImageRect.rect.width;
        float rectHeight = rawImageRect.rect.height;

        // Check if the RectTransform has a larger width or height
        if (rectWidth / rectHeight > imageAspect)
        {
            // If the RectTransform is wider, adjust the height to maintain the image's aspect ratio
            float newHeight = rectHeight;
            float newWidth = newHeight * imageAspect;
            rawImageRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
        }
        else
        {
            // If the RectTransform is taller, adjust the width to maintain the image's aspect ratio
            float newWidth = rectWidth;
            float newHeight = newWidth / imageAspect;
            rawImageRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        }

        // Center the RawImage's anchored position to ensure it is centered within its parent
        rawImageRect.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Resizes the RawImage to its texture's pixel size scaled to fit parentTransform's rect, then
    /// centres it. A 2000 by 1000 texture in an 800 by 600 rect is wider than the rect, so it
    /// scales by 800/2000 = 0.4 to 800 by 400. LoadDrawing passes the image's own RectTransform, so
    /// the fit is made against its current size.
    /// </summary>
    void SetNativeSizeWithinBounds(RawImage rawImage, RectTransform parentTransform)
    {
        Debug.Log("Setting Native!");
        // Get the RectTransform for the RawImage
        RectTransform rectTransform = rawImage.rectTransform;

        // Get the native size of the texture
        float originalWidth = rawImage.texture.width;
        float originalHeight = rawImage.texture.height;

        // Get the size of the parent RectTransform
        float parentWidth = parentTransform.rect.width;
        float parentHeight = parentTransform.rect.height;

        // Calculate the aspect ratios
        float imageAspect = originalWidth / originalHeight;
        float parentAspect = parentWidth / parentHeight;

        float scaleFactor = 1f;
        // Determine the scale factor to fit within the parent's bounds while maintaining the aspect ratio
        if (imageAspect > parentAspect)
        {

            scaleFactor = parentWidth / originalWidth;


        }
        else
        {


            scaleFactor = parentHeight / originalHeight;



        }



        // Set the size of the RawImage to the scaled native size
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, originalWidth * scaleFactor);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, originalHeight * scaleFactor);

        // Center it in the parent
        rectTransform.anchoredPosition = Vector2.zero;
    }


    /// <summary>
    /// After 0.5 seconds, enables the overlay edit button and resets the overlay manager.
    /// </summary>
    private IEnumerator NoOverlay()
    {
        yield return new WaitForSeconds(0.5f);
        Toolbar toolbar = UnityEngine.Object.FindFirstObjectByType<Toolbar>();
        OverlayManager overlayManager = UnityEngine.Object.FindFirstObjectByType<OverlayManager>();
        toolbar.OverlayEditButton.interactable = true;
        overlayManager.Reset();



    }

    /// <summary>
    /// Destroys every line whose lineController has no dots. Lines are collected first and
    /// destroyed afterwards, so the child list does not change mid-loop; Destroy takes effect at
    /// the end of the frame.
    /// </summary>
    public void CleanUpLines()
    {
        List<GameObject> removelinelist = new List<GameObject>();
        foreach (Transform _line in LineParent)
        {
            var line = _line.GetComponent<lineController>();

            if (line != null)
            {
                if (line.dots.Count == 0)
                {
                    removelinelist.Add(_line.gameObject);
                }

            }

        }

        foreach (GameObject remove in removelinelist)
        {
            Destroy(remove.gameObject);
            Debug.Log("Cleaned Up Lines");
        }
    }

    /// <summary>
    /// Runs only with auto-save on. A drawing that has a path is saved there through SaveDrawing,
    /// which shows the usual prompt; a drawing without one goes to a new backup file.
    /// </summary>
    void AutoSaveDrawing()
    {

        if (tb.AutoSaveOn)
        {
            drawingManager = UnityEngine.Object.FindFirstObjectByType<DrawingManager>();

            if (drawingManager != null)
            {
                if (!string.IsNullOrEmpty(drawingManager.FilePath))
                {
                    Debug.Log("Saved to existing Filepath!");
                    SaveDrawing(false);
                }
                else
                {
                    Debug.Log("Creating AutoSave Backup File!");
                    CreateAutoSaveFile();
                }

            }
        }

    }

    /// <summary>
    /// Writes a silent backup into the AutoSaveBackUp folder, named AutoSave_ plus the local time
    /// as year, month and day, an underscore, then hours, minutes and seconds, and renames the
    /// drawing to match. If the folder then holds more than 10 files of any kind, the oldest by
    /// creation time is deleted, one per call, so 11 files become 10.
    /// </summary>
    private void CreateAutoSaveFile()
    {
        string autosaveFolder = Path.Combine(Application.persistentDataPath, "AutoSaveBackUp");

        // Ensure the directory exists
        if (!Directory.Exists(autosaveFolder))
        {
            Directory.CreateDirectory(autosaveFolder);
        }

        // Generate a unique filename
        string timestamp = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
        string uniqueFilename = "AutoSave_" + timestamp;
        drawingManager = UnityEngine.Object.FindFirstObjectByType<DrawingManager>();
        if (drawingManager != null)
        {
            drawingManager.FileName = uniqueFilename;
        }

        string autoSaveFileName = uniqueFilename + ".drainage";


        // Combine folder path with filename
        string fullFilePath = Path.Combine(autosaveFolder, autoSaveFileName);

        SaveDrawingAlgorithm(uniqueFilename, fullFilePath, false);


        // Manage file count
        string[] files = Directory.GetFiles(autosaveFolder);
        if (files.Length > 10)
        {

            // Sort files based on creation time
            System.Array.Sort(files, (a, b) => File.GetCreationTime(a).CompareTo(File.GetCreationTime(b)));

            // Delete the oldest file
            File.Delete(files[0]);
        }


    }

    /// <summary>
    /// Flattens the dots nested in old-format lines into one list, keeping the first record for
    /// each code. Lines holding A, B and B, C give A, B, C, with B taken from the first line.
    /// </summary>
    private List<DotInfo> ConvertLoadedDotsList(List<LineInfo> OldLineInfo)
    {
        List<DotInfo> dotList = new List<DotInfo>();
        HashSet<string> uniqueDotCodes = new HashSet<string>();

        foreach (LineInfo lineData in OldLineInfo)
        {
            foreach (DotInfo dotData in lineData.dots)
            {
                if (!uniqueDotCodes.Contains(dotData.code))
                {
                    uniqueDotCodes.Add(dotData.code);
                    dotList.Add(dotData);

                }
            }
        }

        return dotList;
    }

    /// <summary>
    /// Copies each old line into a new LineInfo whose dotCodes lists its nested dots' codes in
    /// order, duplicates included; LoadLines skips a dot that is already on the line.
    /// </summary>
    private List<LineInfo> ConvertLoadedLineList(List<LineInfo> oldLineInfo)
    {
        List<LineInfo> newlinedata = new List<LineInfo>();

        foreach (var line in oldLineInfo)
        {
            List<string> dotcodes = new List<string>();
            foreach (var dot in line.dots)
            {
                dotcodes.Add(dot.code);
            }

            LineInfo newline = new LineInfo(line.Line_Name, line.lineobjpos, line.Color, line.Type, line.branchedline, line.isDownStream, line.blindline, line.isgullyline, line.RefOverlays, dotcodes, line.arrowflip, line.linetype, line.isCreate);
            newlinedata.Add(newline);

        }
        return newlinedata;
    }







}
