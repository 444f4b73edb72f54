/*
 * Lets the user draw drainage pipe lines in a Unity scene: it places chamber objects
 * (ChamberProperties) along a lineController, adds bends, branches from an existing chamber, ends
 * a line on a blind point or on another chamber, and rebuilds lines from segments or from lists of
 * dots. Update turns mouse and keyboard input into calls while toolbar.linemode is on. A
 * left-click release calls AddDot, a right click calls Addbend, Space switches between upstream
 * and downstream while the line has at most one dot, and Enter or Escape calls EndCurrentLine. All
 * methods share CurrentLine, BranchedChamber, currentDot and the public mode flags: the
 * Foul/Storm/Combined type, Branch, Blind, ContinueLine, isChamberPointBranch and the drain-tool
 * flags. EndCurrentLine resets most of these, so the flags are only meaningful while a line is in
 * progress. Start must run first to find the scene managers and read the line colours. Each
 * created chamber is recorded with actionmanager.AddAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Expects a Canvas on the same GameObject, since Start reads GetComponent&lt;Canvas&gt;() and
/// assigns its worldCamera without a null check.
/// </summary>
public class DrainageTool : MonoBehaviour
{
    /// <summary>
    /// Scene managers are looked up once in Start with FindFirstObjectByType; toolbar and ghostmh
    /// are fetched again inside some methods just before they are used.
    /// </summary>
    private Toolbar toolbar;
    private Camera cam;
    private Canvas canvas;
    private GhostMH ghostmh;
    private GridManager grid;
    private CursorManager cursormgr;
    private SelectionManager selectionmgr;
    private MessagePromptScript promptscript;
    private HelperTextScript helpertext;
    private PanScript panscript;
    private ActionManager actionmanager;
    private ChamberStyleManager CSM;

    /// <summary>
    /// Gate for left-click placement: Update sets it true on every left press and release, and
    /// clears it after a long hold while panning; StartStormDrain clears it so the click that
    /// started the drain cannot also place a chamber.
    /// </summary>
    private bool canPlace = true;
    [Header("Current Line")]
    public lineController CurrentLine;
    [Header("Current Index")]
    public int currentindex;
    [Header("Current Chamber")]
    public GameObject currentDot = null;

    [Header("Last Chamber")]
    public GameObject PreviousDot = null;
    [Header("Continue Line Dot")]
    public GameObject ContinueDot = null;
    [HideInInspector]
    public GameObject TempBlindObj = null;
    [HideInInspector]
    public GameObject FocusedOverlay = null;
    [HideInInspector]
    public lineController TempLineController;//Store the line controller of the line being branch from
    [HideInInspector]
    public lineController CoreLine;
    [HideInInspector]
    public OverlayLine TempOverlay;
    [Header("Status:")]
    public bool FoullineON = false;
    public bool StormlineON = false;
    public bool CombinedlineOn = false;
    /// <summary>
    /// BranchMode means an upstream branch is being drawn from BranchedChamber, while Branch makes
    /// Addbend take its branch path; AddBranch and ChangeToUpstream set both, and
    /// ChangeToDownstream and EndCurrentLine clear both.
    /// </summary>
    public bool BranchMode;
    public bool Branch;
    /// <summary>
    /// Set by AddBlind. While it is true AddDot places nothing, Addbend does nothing and Update
    /// ignores Enter and Escape.
    /// </summary>
    public bool Blind;
    public bool isoverlayhover;
    /// <summary>
    /// When true, AddDot and Update attach the line to ChamberToAttach instead of placing a new
    /// chamber.
    /// </summary>
    public bool ChamberHovering;
    public bool ChamberMoving;
    /// <summary>
    /// Makes Addbend flip the toolbar direction only once per branch; EndCurrentLine clears it.
    /// </summary>
    public bool BranchArrow;
    public bool Drawing;
    public bool ContinueLine;
    public bool ChamberIsSelect;
    public bool DrainMode;
    /// <summary>
    /// Set by AddBranch when the source chamber is in septic tank or soakaway style. The next
    /// AddDot, Addbend or AttachToChamber then creates a separate NoneStyle point at the ghost's
    /// SendPos, so the tank itself is never one of the line's dots.
    /// </summary>
    public bool isChamberPointBranch;
    [Header("Colors")]
    public Color FoulColour;
    public Color StormColour;
    public Color CombinedColour;
    [HideInInspector]
    [SerializeField] private PenCanvas penCanvas;

    [Header("Chamber Prefab")]
    [SerializeField] private GameObject ChamberPrefab;
    [Header("Lines")]
    public Transform lineparent;
    [SerializeField] private GameObject lineprefab;
    [HideInInspector]
    public Vector3 BlindPointPOS;
    [Header("Chambers Parent")]
    public Transform dotparent;
    [Header("Debug")]
    public GameObject ChamberToAttach = null;
    /// <summary>
    /// Chamber a branch or tank continuation started from; it stays shown as selected until the
    /// line ends or attaches.
    /// </summary>
    public GameObject BranchedChamber = null;

    [Header("")]
    public Transform DefectParent;

    /// <summary>
    /// Drain tool flags, set one at a time by AddGully through AddOutfall. isSK and isWC change the
    /// "Point" style in SetStyle, isgully and isRWP re-select the same tool after a line ends, and
    /// isOutfall ends the line at its second chamber.
    /// </summary>
    [Header("")]
    public bool isgully = false;
    public bool isRWP = false;
    public bool isSinkGully = false;
    public bool isSVP= false;
    public bool isDrain = false;
    public bool isSK = false;
    public bool isWC = false;
    public bool isOutfall = false;

    /// <summary>
    /// Buffer reused by ImportReferences; it is cleared at the start of each run.
    /// </summary>
    private List<GameObject> references = new List<GameObject>(); // List to hold found references

    /// <summary>
    /// Seconds the left button has been held; over 0.5 while panning cancels the placement.
    /// </summary>
    private float holdTimer = 0f;
    /// <summary>
    /// Start index of the line-renderer segment chosen by FindClosest, with nearestPointIndex2
    /// always one higher; both stay -1 until FindClosest first runs.
    /// </summary>
    private int nearestPointIndex1 = -1;
    private int nearestPointIndex2 = -1;
    private LineOptions LineOptions;
    /// <summary>
    /// Renderer whose polyline MoveDot slides a blind point along.
    /// </summary>
    private LineRenderer BlindPointLine;
    private GameObject blinddot;

    /// <summary>
    /// True only between AddBranch and the next placed point or bend. If the line ends by Enter or
    /// Escape in that state, Update removes the last recorded action, which is the "Branched
    /// Chamber" entry.
    /// </summary>
    private bool actionStarted = false;

    /// <summary>
    /// Resolves every manager reference, points the canvas at the found camera, then reads the line
    /// colours, which replace any colours set in the inspector.
    /// </summary>
    public void Start()
    {
        cam = FindFirstObjectByType<Camera>();
        canvas = GetComponent<Canvas>();
        canvas.worldCamera = cam;
        toolbar = FindFirstObjectByType<Toolbar>();
        grid = FindFirstObjectByType<GridManager>();
        cursormgr = FindFirstObjectByType<CursorManager>();
        selectionmgr = FindFirstObjectByType<SelectionManager>();
        LineOptions = FindFirstObjectByType<LineOptions>();
        promptscript = FindFirstObjectByType<MessagePromptScript>();
        helpertext = FindFirstObjectByType<HelperTextScript>();
        panscript = FindFirstObjectByType<PanScript>();
        ghostmh = FindFirstObjectByType<GhostMH>();
        actionmanager = FindFirstObjectByType<ActionManager>();
        CSM = FindFirstObjectByType<ChamberStyleManager>();

        SetLineColours();


    }

    /// <summary>
    /// Finishes whatever is being drawn and returns the tool to its idle state. Many methods call
    /// it first to close an earlier line, so it also clears the drain-tool flags; callers that need
    /// those flags afterwards, such as AddBlind and AttachToChamber, read them before calling.
    /// </summary>
    public void EndCurrentLine()
    {

        if (BranchedChamber != null)
        {
            BranchedChamber.GetComponent<ChamberProperties>().StopSelected();
        }

        // Exactly one dot (count greater than 0 and less than 2): the first renderer vertex is
        // pinned onto that chamber, so the unfinished line does not trail off to the last cursor
        // position.
        if (CurrentLine != null && CurrentLine.dots.Count > 0 && CurrentLine.dots.Count < 2 && CurrentLine.dots[0] != null)
        {
            CurrentLine.ThisLineRenderer.SetPosition(0, CurrentLine.dots[0].transform.position);
        }

        if (BranchMode)
        {
            BranchMode = false;

            // The branch is removed from the chamber's LineControllers before Destroy, so the
            // chamber keeps no reference to the destroyed line.
            if (CurrentLine.dots.Count <= 1)// If no more points were added, delete branch
            {
                BranchedChamber.GetComponent<ChamberProperties>().LineControllers.Remove(CurrentLine);
                Destroy(CurrentLine.gameObject);
            }
        }
        Drawing = false;
        toolbar.linemode = false;
        CurrentLine = null;
        FoullineON = false;
        StormlineON = false;
        CombinedlineOn = false;
        isgully = false;
        isRWP = false;
        isSinkGully = false;
        isSVP = false;
        isSK = false;
        isWC = false;
        isOutfall = false;
        isDrain = false;
        Branch = false;
        BranchMode = false;
        Blind = false;
        BranchArrow = false;
        toolbar.continueLine = false;
        toolbar.EditPrompt.SetActive(false);
        toolbar.DrainTools.SetActive(true);
        toolbar.ToolsUI.SetActive(true);


        ContinueLine = false;


        if (BranchedChamber != null)
        {
            BranchedChamber.GetComponent<ChamberProperties>().StopSelected();
        }

       

        if (helpertext != null)
        {
            helpertext.ClearHelpTexts();
        }
       


        grid.DefaultSnapMode();
        cursormgr.Default();
        toolbar.EditFocusExit();
        // An empty style makes SetStyle fall back to NoneStyle for the first chamber of the next
        // line.
        ghostmh.CurrentStyle = "";
    }

    /// <summary>
    /// Handles a left-click placement. An optional tank prelude runs first, then the block for the
    /// active line type adds or attaches a chamber, and finally the helper texts are refreshed for
    /// the new dot count.
    /// </summary>
    public void AddDot()
    {
        // The chamber styles clear isOutfall, so it is read before a style is set.
        bool isOutfallLine = isOutfall;
        // Branching or continuing from a soakaway or septic tank: unless a chamber is hovered, a
        // NoneStyle point is inserted at index 0 at the ghost's SendPos, and the normal placement
        // below then adds the clicked chamber in the same call. If a chamber is hovered, the click
        // does nothing.
        if (isChamberPointBranch)
        {
            if (BranchMode)
            {
                Debug.Log("Branch From Tank Mode");
                if (BranchedChamber != null)
                {
                    ChamberProperties cp = BranchedChamber.GetComponent<ChamberProperties>();

                    if (cp.Soakaway_Style || cp.SepticTank_Style)
                    {
                        if (!ChamberHovering)
                        {
                            if (CurrentLine != null)
                            {

                                Vector3 ghostpos = ghostmh.SendPos;
                                // z is zeroed in world space for Instantiate and again in
                                // dotparent's local space, so the point lies on the parent's plane
                                // even when the parent has a z offset.
                                ghostpos.z = 0f;
                                GameObject chamberGO = Instantiate(ChamberPrefab, ghostpos, Quaternion.identity, dotparent);
                                ChamberProperties chamber = chamberGO.GetComponent<ChamberProperties>();

                                Vector3 localPos = chamber.transform.localPosition;
                                localPos.z = 0f;
                                chamber.transform.localPosition = localPos;

                                chamber.NoneStyle();


                                CurrentLine.dots.Insert(0, chamber);
                                // The renderer keeps one position per dot, so its count is reset
                                // to the dot count after every insert.
                                CurrentLine.ThisLineRenderer.positionCount = CurrentLine.dots.Count;
                                chamber.line = CurrentLine;
                                chamber.LineControllers.Add(CurrentLine);
                                isChamberPointBranch = false;
                            }

                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            else if (ContinueLine)
            {
                Debug.Log("Continue From Tank Mode");
                if (BranchedChamber != null)
                {
                    ChamberProperties cp = BranchedChamber.GetComponent<ChamberProperties>();

                    if (cp.Soakaway_Style || cp.SepticTank_Style)
                    {
                        if (!ChamberHovering)
                        {
                            if (CurrentLine != null)
                            {

                                Vector3 ghostpos = ghostmh.SendPos;
                                ghostpos.z = 0f;
                                GameObject chamberGO = Instantiate(ChamberPrefab, ghostpos, Quaternion.identity, dotparent);
                                ChamberProperties chamber = chamberGO.GetComponent<ChamberProperties>();

                                Vector3 localPos = chamber.transform.localPosition;
                                localPos.z = 0f;
                                chamber.transform.localPosition = localPos;

                                chamber.NoneStyle();

                                CurrentLine.dots.Insert(0, chamber);
                                CurrentLine.ThisLineRenderer.positionCount = CurrentLine.dots.Count;
                                chamber.line = CurrentLine;
                                chamber.LineControllers.Add(CurrentLine);
                                isChamberPointBranch = false;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
        }

        // The line is created lazily at the cursor on the first click, so the first chamber also
        // becomes the line's first dot.
        if (FoullineON && !Blind)
        {
            if (CurrentLine == null)
            {
                CurrentLine = Instantiate(lineprefab, grid.cursor.transform.position, Quaternion.identity, lineparent).GetComponent<lineController>();
            }
            if (ContinueLine)
            {
                ContinueLine = false;
            }

            if (!ChamberHovering)
            {
                ChamberProperties chamber = Instantiate(ChamberPrefab, grid.cursor.transform.position, Quaternion.identity, dotparent).GetComponent<ChamberProperties>();
                CurrentLine.Addpoint(chamber);
                SetStyle(chamber, isOutfallLine);
                actionmanager.AddAction(chamber.gameObject);
            }

            // Without a target the flag is cleared and AddDot runs again, so the click still
            // places a new chamber; the recursive call also refreshes the helper texts before this
            // call continues.
            if (ChamberHovering)
            {
                if (ChamberToAttach != null)
                {
                    AttachToChamberCheck(ChamberToAttach);
                }
                else
                {
                    ChamberHovering = false;
                    AddDot();
                }

            }

            // Attaching can end the line through EndCurrentLine, which leaves CurrentLine null.
            if (CurrentLine != null)
            {
                CurrentLine.SetColor(FoulColour);
            }

        }

        if (StormlineON && !Blind)
        {
            if (CurrentLine == null)
            {
                CurrentLine = Instantiate(lineprefab, grid.cursor.transform.position, Quaternion.identity, lineparent).GetComponent<lineController>();
            }

            if (ContinueLine)
            {
                ContinueLine = false;
            }

            if (!ChamberHovering)
            {
                ChamberProperties chamber = Instantiate(ChamberPrefab, grid.cursor.transform.position, Quaternion.identity, dotparent).GetComponent<ChamberProperties>();
                CurrentLine.Addpoint(chamber);

                // Storm chambers get the square style first; SetStyle runs afterwards and applies
                // the ghost's current style method, or NoneStyle when there is none.
                chamber.SMH_Square();

                SetStyle(chamber, isOutfallLine);
                actionmanager.AddAction(chamber.gameObject);
            }

            if (ChamberHovering)
            {
                if (ChamberToAttach != null)
                {
                    AttachToChamberCheck(ChamberToAttach);
                }
                else
                {
                    Debug.Log("ChamberToAttach Not available");
                    ChamberHovering = false;
                    AddDot();
                }

            }

            if (CurrentLine != null)
            {
                CurrentLine.SetColor(StormColour);
            }
        }

        // Same steps as the foul block, with the combined colour.
        if (CombinedlineOn && !Blind)
        {
            if (CurrentLine == null)
            {
                CurrentLine = Instantiate(lineprefab, grid.cursor.transform.position, Quaternion.identity, lineparent).GetComponent<lineController>();
            }
            if (ContinueLine)
            {
                ContinueLine = false;
            }
            if (!ChamberHovering)
            {
                ChamberProperties chamber = Instantiate(ChamberPrefab, grid.cursor.transform.position, Quaternion.identity, dotparent).GetComponent<ChamberProperties>();
                CurrentLine.Addpoint(chamber);
                SetStyle(chamber, isOutfallLine);
                actionmanager.AddAction(chamber.gameObject);
            }

            if (ChamberHovering)
            {
                if (ChamberToAttach != null)
                {
                    AttachToChamberCheck(ChamberToAttach);
                }
                else
                {
                    ChamberHovering = false;
                    AddDot();
                }

            }

            if (CurrentLine != null)
            {
                CurrentLine.SetColor(CombinedColour);
            }
        }

        // Any placement cancels the toolbar's continue-line state and the storm drain mode set by
        // StartStormDrain.
        toolbar.continueLine = false;

        if (DrainMode)
        {
            DrainMode = false;
        }

        // Show helper texts while a line is being drawn
        if (helpertext != null && CurrentLine != null)
        {
            // Space only switches direction while the line has at most one dot (see Update), so
            // that hint is offered only for the first point.
            if (CurrentLine.dots.Count <= 1)
            {
                helpertext.AddHelpText(
                    new KeyValuePair<Sprite, string>(helpertext.LeftMouseButton, "[Place]"),
                    new KeyValuePair<Sprite, string>(helpertext.RightMouseButton, "[Add Bend]"),
                    new KeyValuePair<Sprite, string>(helpertext.SpaceBar, "[Change Direction]"),
                    new KeyValuePair<Sprite, string>(helpertext.RotateKey, "[Rotate]"),
                    new KeyValuePair<Sprite, string>(helpertext.EnterKey, "[Finish Line]")
                    );
            }
            else
            {
                helpertext.AddHelpText(
                    new KeyValuePair<Sprite, string>(helpertext.LeftMouseButton, "[Place]"),
                    new KeyValuePair<Sprite, string>(helpertext.RightMouseButton, "[Add Bend]"),
                    new KeyValuePair<Sprite, string>(helpertext.RotateKey, "[Rotate]"),
                    new KeyValuePair<Sprite, string>(helpertext.EnterKey, "[Finish Line]")
                    );
            }
        }

        // A point was placed, so Enter or Escape must no longer undo the branch action.
        actionStarted = false;
    }

    /// <summary>
    /// Ends the current pipe at a blind connection on an overlay line. The old line is kept in
    /// TempLineController, and a new line holding only the blind point is built. Both lines are
    /// coloured by type, the blind chamber is recorded, the tool is reset, and the gully or RWP
    /// tool is re-selected after a short delay.
    /// </summary>
    public void AddBlind()
    {
        // Copied now because EndCurrentLine below clears isgully and isRWP.
        bool isgullyline = false;
        bool isRWPline = false;
        //Check if is gully
        if (isgully)
        {
            isgullyline = true;
        }

        if (isRWP)
        {
            isRWPline = true;
        }

        //get the previous line controller
        TempLineController = CurrentLine;
        CurrentLine.gameObject.name = "BlindLine";
        Blind = true; 
        
        // The new line receives only the blind point, through Addblind.
        CurrentLine = null;

        if (CurrentLine == null)
        {
            CurrentLine = Instantiate(lineprefab, grid.cursor.transform.position, Quaternion.identity, lineparent).GetComponent<lineController>();
        }

        if (PreviousDot != null)
        {
            PreviousDot.GetComponent<ChamberProperties>().IslastbfBlind = true;
        }

        ChamberProperties chamber = Instantiate(ChamberPrefab, TempOverlay.blindPoint_.transform.position, Quaternion.identity, dotparent).GetComponent<ChamberProperties>();
        chamber.NoneStyle();
        chamber.gameObject.name = "BlindPoint";
        chamber.ChamberBlind = true;

        // LineSegment and MoveDot read LineControllers[0] of a blind point as the line it sits on;
        // the Contains check keeps CoreLine from being listed twice.
        if (!chamber.LineControllers.Contains(CoreLine))
        {
            chamber.LineControllers.Add(CoreLine);
            Debug.Log("Added LC!");
        }

        TempBlindObj = chamber.gameObject;

        if (FoullineON)
        {
            chamber.ChamberFoul = true;
            CurrentLine.SetColor(FoulColour);
            TempLineController.SetColor(FoulColour);
        }

        if (StormlineON)
        {
            chamber.ChamberStorm = true;
            CurrentLine.SetColor(StormColour);
            TempLineController.SetColor(StormColour);
        }

        if (CombinedlineOn)
        {
            chamber.ChamberCombined = true;
            CurrentLine.SetColor(Color.black);
            TempLineController.SetColor(Color.black);

            Debug.Log("Combined");
        }

        CurrentLine.Addblind(chamber);
        actionmanager.AddAction(chamber.gameObject, "Blind Connection");
        EndCurrentLine();

        // The coroutines wait 0.2 s and then re-select the tool, so they run after EndCurrentLine
        // has cleared the flags.
        if (isgullyline)
        {
            StartCoroutine(ContinueGully());
        }

        if (isRWPline)
        {
            StartCoroutine(ContinueRWP());
        }
    }

    /// <summary>
    /// Starts a branch line from currentDot, which must not be null. The new line takes the colour
    /// of the chamber's own line, or otherwise of the chamber's type flag (foul by default). The
    /// chamber becomes the line's first dot unless it is a tank style. The step is recorded so
    /// Enter or Escape can undo it before any point is placed.
    /// </summary>
    public void AddBranch()
    {
        // Fetched again here because Addbend and SetStyle later use ghostmh.
        ghostmh = FindFirstObjectByType<GhostMH>();
        Branch = true;
        BranchMode = true;
        Drawing = true;
        BranchedChamber = currentDot;
        isoverlayhover = false;
        ChamberHovering = false;
        //Turn on selecting UI
        ChamberProperties chamber = BranchedChamber.GetComponent<ChamberProperties>();
        chamber.ShowSelected();
        chamber.Branchpoint = true;
        CurrentLine = Instantiate(lineprefab, grid.cursor.transform.position, Quaternion.identity, lineparent).GetComponent<lineController>();
        CurrentLine.isbranched = true;
        CurrentLine.gameObject.name = "Branch";

        if (chamber.line != null)
        {
            CurrentLine.SetColor(chamber.line.ThisLineRenderer.startColor);
        }
        else
        {
            // Foul is the fallback when the chamber has none of the three type flags.
            Color startColour = FoulColour;
            if (chamber.ChamberFoul)
            {
                startColour = FoulColour;
            }
            else if (chamber.ChamberStorm)
            {
                startColour = StormColour;
            }
            else if (chamber.ChamberCombined)
            {
                startColour = CombinedColour;

            }
            CurrentLine.SetColor(startColour);
            // A chamber with no line adopts the new branch as its line.
            chamber.line = CurrentLine;
        }

        ChamberProperties chamberpoint = currentDot.GetComponent<ChamberProperties>();

        // A tank is not added as a dot; isChamberPointBranch makes the next placement insert a
        // separate starting point instead.
        if (!chamberpoint.SepticTank_Style && !chamberpoint.Soakaway_Style)
        {
            CurrentLine.dots.Add(currentDot.GetComponent<ChamberProperties>());
            CurrentLine.ThisLineRenderer.positionCount++;
        }
        else
        {
            isChamberPointBranch= true;
        }

        // Contains keeps the branch from being listed twice if the chamber already holds it.
        if (!currentDot.GetComponent<ChamberProperties>().LineControllers.Contains(CurrentLine))
        {
            currentDot.GetComponent<ChamberProperties>().LineControllers.Add(CurrentLine);
        }
        promptscript.SendPrompt("Use spacebar to change line direction.", true);

        if (helpertext != null)
        {
            helpertext.AddHelpText(
               new KeyValuePair<Sprite, string>(helpertext.LeftMouseButton, "[Place]"),
               new KeyValuePair<Sprite, string>(helpertext.RightMouseButton, "[Add Bend]"),
               new KeyValuePair<Sprite, string>(helpertext.EnterKey, "[Finish Line]"),
               new KeyValuePair<Sprite, string>(helpertext.SpaceBar, "[Change Direction]")
           );
        }
        actionmanager.AddAction(currentDot, "Branched Chamber");
        actionStarted = true;
        toolbar.EditFocus();
    }

    /// <summary>
    /// Handles a right-click bend. It does nothing while a blind connection is pending or the
    /// cursor is over a chamber or overlay. Every bend is a NoneStyle chamber flagged isBend and
    /// subscribed to MoveDot, so it can be dragged later with the select tool.
    /// </summary>
    public void Addbend()
    {
        if (!Blind && !ChamberHovering && !isoverlayhover)
        {
            GameObject addedPoint = null;
            // The tank prelude also runs here. Branch or !Branch below always creates the bend in
            // the same call and overwrites addedPoint, so only the bend is recorded as the action.
            if (isChamberPointBranch )
            {
                if (CurrentLine != null)
                {

                    Vector3 ghostpos = ghostmh.SendPos;
                    ghostpos.z = 0f;
                    addedPoint = Instantiate(ChamberPrefab, ghostpos, Quaternion.identity, dotparent);
                    ChamberProperties chamber = addedPoint.GetComponent<ChamberProperties>();
                    Vector3 localPos = chamber.transform.localPosition;
                    localPos.z = 0f;
                    chamber.transform.localPosition = localPos;

                    chamber.NoneStyle();


                    CurrentLine.dots.Insert(0, chamber);
                    CurrentLine.ThisLineRenderer.positionCount = CurrentLine.dots.Count;
                    chamber.line = CurrentLine;
                    chamber.LineControllers.Add(CurrentLine);
                    isChamberPointBranch = false;
                }

            }
            if (Branch)
            {
                if (ContinueLine)
                {
                    ContinueLine = false;
                }
                addedPoint = Instantiate(ChamberPrefab, grid.cursor.transform.position, Quaternion.identity, dotparent);
                ChamberProperties bend = addedPoint.GetComponent<ChamberProperties>();
               

                ChamberProperties currentChamber =  currentDot.GetComponent<ChamberProperties>();
                // The checks are independent, so a later one wins: a chamber flagged both foul and
                // combined gives the combined colour.
                if (currentChamber.ChamberFoul)
                {
                    CurrentLine.SetColor(FoulColour);
                }

                if (currentChamber.ChamberStorm)
                {
                    CurrentLine.SetColor(StormColour);
                }

                if (currentChamber.ChamberCombined)
                {
                    CurrentLine.SetColor(CombinedColour);
                }

                CurrentLine.Addpoint(bend);
                toolbar = FindFirstObjectByType<Toolbar>();
                // Only the first bend of a branch flips the toolbar direction; BranchArrow stays
                // true until EndCurrentLine.
                if (BranchArrow == false)
                {
                    toolbar.FlipDirection();
                    BranchArrow = true;
                }

                if (ghostmh != null)
                {
                    ghostmh.BranchModeIs = false;
                }
                bend.NoneStyle(); // Set default style for new dots
                bend.OnDragEvent += MoveDot;
                bend.isBend = true;
            }
            if (!Branch)
            {
                if (ContinueLine)
                {
                    ContinueLine = false;
                }
                if (CurrentLine == null)
                {
                    CurrentLine = Instantiate(lineprefab, grid.cursor.transform.position, Quaternion.identity, lineparent).GetComponent<lineController>();
                }
                // else-if order gives foul priority when more than one type flag is on; the flag
                // is stored on the line as well as its colour.
                if (FoullineON)
                {
                    CurrentLine.Foul = true;
                    CurrentLine.SetColor(FoulColour);
                }
                else if (StormlineON)
                {
                    CurrentLine.Storm = true;
                    CurrentLine.SetColor(StormColour);
                }
                else if (CombinedlineOn)
                {
                    CurrentLine.Combined = true;
                    CurrentLine.SetColor(CombinedColour);
                }
                addedPoint = Instantiate(ChamberPrefab, grid.cursor.transform.position, Quaternion.identity, dotparent);
                ChamberProperties bend = addedPoint.GetComponent<ChamberProperties>();
                CurrentLine.Addpoint(bend);
                bend.NoneStyle(); // Set default style for new dots
                bend.OnDragEvent += MoveDot;

                bend.isBend = true;
            }

            if (addedPoint != null)
            {
                actionmanager.AddAction(addedPoint, "Add Bend");
            }
            
            
            actionStarted = false;

        }
    }
    /// <summary>
    /// Ends the current line on an existing chamber. With a tank branch pending, a new NoneStyle
    /// point at the ghost position is appended instead of the chamber itself. Otherwise the chamber
    /// becomes the last dot. A branch is deselected and unmarked, the line is ended, and the action
    /// is recorded against the target chamber in both cases.
    /// </summary>
    public void AttachToChamber(GameObject chamber)
    {
        if (isChamberPointBranch)
        {
            if (CurrentLine != null)
            {
                Vector3 ghostpos = ghostmh.SendPos;
                ghostpos.z = 0f;
                GameObject chamberGO = Instantiate(ChamberPrefab, ghostpos, Quaternion.identity, dotparent);
                ChamberProperties edgePoint = chamberGO.GetComponent<ChamberProperties>();

                Vector3 localPos = edgePoint.transform.localPosition;
                localPos.z = 0f;
                edgePoint.transform.localPosition = localPos;

                edgePoint.NoneStyle();

                // Appended at the end, unlike the tank prelude in AddDot and Addbend which inserts
                // at index 0, because here the tank is where the line finishes.
                CurrentLine.dots.Add(edgePoint);
                CurrentLine.ThisLineRenderer.positionCount = CurrentLine.dots.Count;
                CurrentLine.RebuildOverlays();
                edgePoint.line = CurrentLine;
                edgePoint.LineControllers.Add(CurrentLine);
                isChamberPointBranch = false;

                Debug.Log("Attach To Tank");
                if (Branch)
                {
                    BranchedChamber.GetComponent<ChamberProperties>().StopSelected();
                    CurrentLine.isbranched = false;// to flip the dot
                }
                EndCurrentLine();

            }
        }
        else
        {
            // Read before EndCurrentLine clears them, so the gully or RWP tool can be re-selected
            // afterwards.
            bool isgullyline = false;
            bool isRWPline = false;
            //Check if is gully
            if (isgully)
            {
                isgullyline = true;
            }

            if (isRWP)
            {
                isRWPline = true;
            }

            ChamberProperties attachedChamber = chamber.GetComponent<ChamberProperties>();
            if (!attachedChamber.LineControllers.Contains(CurrentLine))
            {
                attachedChamber.LineControllers.Add(CurrentLine);
            }
            CurrentLine.dots.Add(attachedChamber);
            CurrentLine.ThisLineRenderer.positionCount = CurrentLine.dots.Count;
            // Overlays are rebuilt after positionCount matches the new dot count.
            CurrentLine.RebuildOverlays();
            if (Branch)
            {
                BranchedChamber.GetComponent<ChamberProperties>().StopSelected();
                CurrentLine.isbranched = false;// to flip the dot
            }
            EndCurrentLine();
            Debug.Log("Attached to chamber: " + chamber.name);

            if (isgullyline)
            {
                StartCoroutine(ContinueGully());
            }

            if (isRWPline)
            {
                StartCoroutine(ContinueRWP());
            }
        }
        actionmanager.AddAction(chamber, "Attached To Chamber");

    }

    /// <summary>
    /// Selects the gully tool: switches the toolbar to a storm line and leaves isgully as the only
    /// drain tool flag; isDrain is not changed by this or the other tool setters.
    /// </summary>
    public void AddGully()
    {
        toolbar.StormLine();
        isgully = true;
        isRWP = false;
        isSinkGully = false;
        isSVP = false;
        isSK= false;
        isWC = false;
        isOutfall = false;
        
    }

    public void AddRWP()
    {
        toolbar.StormLine();
        isgully = false;
        isRWP = true;
        isSinkGully = false;
        isSVP = false;
        isSK = false;
        isWC = false;
        isOutfall = false;
    }

    /// <summary>
    /// Sink gully uses a foul line.
    /// </summary>
    public void AddSinkGully()
    {
        toolbar.FoulLine();
        isgully = false;
        isRWP = false;
        isSinkGully= true;
        isSVP = false;
        isSK = false;
        isWC = false;
        isOutfall = false;
    }
    /// <summary>
    /// SVP uses a foul line.
    /// </summary>
    public void ADDSVP()
    {
        toolbar.FoulLine();
        isgully = false;
        isRWP = false;
        isSinkGully = false;
        isSVP = true;
        isSK = false;
        isWC = false;
        isOutfall = false;
    }
    /// <summary>
    /// With isSK set, SetStyle replaces a "Point" style with "SKStyle".
    /// </summary>
    public void AddSK()
    {
        toolbar.FoulLine();
        isgully = false;
        isRWP = false;
        isSinkGully = false;
        isSVP = false;
        isSK =true;
        isWC = false;
        isOutfall = false;
    }
    /// <summary>
    /// With isWC set, SetStyle replaces a "Point" style with "WCStyle".
    /// </summary>
    public void AddWC()
    {
        toolbar.FoulLine();
        isgully = false;
        isRWP = false;
        isSinkGully = false;
        isSVP = false;
        isSK = false;
        isWC = true;
        isOutfall = false;
    }

    /// <summary>
    /// Outfall uses a storm line. With isOutfall set, SetStyle ends the line once it has two dots,
    /// so the second placed chamber is the last.
    /// </summary>
    public void AddOutfall()
    {
        toolbar.StormLine();
        isgully = false;
        isRWP = false;
        isSinkGully = false;
        isSVP = false;
        isSK = false;
        isWC = false;
        isOutfall = true;

       helpertext.AddHelpText(
               new KeyValuePair<Sprite, string>(helpertext.LeftMouseButton, "[Place Outfall]"),
               new KeyValuePair<Sprite, string>(helpertext.RightMouseButton, "[Add Outfall]"),
               new KeyValuePair<Sprite, string>(helpertext.Rkey, "[Rotate Outfall]"),
               new KeyValuePair<Sprite, string>(helpertext.EnterKey, "[Finish Line]")
           );

        // Marks the line as continuing, which AddDot clears on its next placement.
        ContinueLine = true;
    }

    /// <summary>
    /// Restarts drawing as a storm drain line starting at point, on its line or on a new one when it
    /// has none. The point's old line controllers are all replaced, and clicks stay off until the
    /// next mouse press.
    /// </summary>
    public void StartStormDrain(ChamberProperties point)
    {
        if (CurrentLine != null)
        {
            // Any line in progress is ended before the point's own line is reused.
            EndCurrentLine();
        }

        toolbar.StormLine();
        // A reused line has its dots cleared below, so it restarts with only this point.
        if (point.line != null)
        {
            CurrentLine = point.line;
        }
        else
        {
            CurrentLine = Instantiate(lineprefab, point.transform.position, Quaternion.identity, lineparent).GetComponent<lineController>();
        }
        CurrentLine.SetColor(StormColour);
        Drawing = true;
        toolbar.linemode = true;

        //Disable click right away
        canPlace = false;

        ghostmh = FindFirstObjectByType<GhostMH>();
        //Assign previous dots
        ghostmh.LastDot = point.gameObject;
        StormlineON = true;
        //Add start point
        CurrentLine.dots.Clear();
        CurrentLine.ThisLineRenderer.positionCount = 0;
        CurrentLine.dots.Insert(0, point);
        CurrentLine.ThisLineRenderer.positionCount++;
        //line type
        CurrentLine.Storm = true;
        // DrainMode is cleared by the next AddDot.
        isDrain = true;
        DrainMode = true;
        ChamberProperties dot = point.gameObject.GetComponent<ChamberProperties>();
        dot.enabled = true;
        dot.line = CurrentLine;
        dot.ChamberStorm = true;
        dot.LineControllers.Clear();
        dot.LineControllers.Add(CurrentLine);

        point.Deselect();

    }

    /// <summary>
    /// Wraps a single chamber in a new one-dot line that is ended at once, replacing the chamber's
    /// previous line controllers. The SaveManager cleanup then runs if a SaveManager exists.
    /// </summary>
    public void CreateLine(ChamberProperties point)
    {
        if (CurrentLine != null)
        {
            EndCurrentLine();
        }
        CurrentLine = Instantiate(lineprefab, point.transform.position, Quaternion.identity, lineparent).GetComponent<lineController>();
        CurrentLine.Addpoint(point);
        point.line = CurrentLine;
        point.LineControllers.Clear();
        point.LineControllers.Add(CurrentLine);
        EndCurrentLine();

        SaveManager savemgr = FindFirstObjectByType<SaveManager>();
        if (savemgr != null)
        {
            savemgr.CleanUpLines();
        }
    }

    /// <summary>
    /// Builds a two-dot line from dot1 to dot2, taking its line type from dot1 and its colour from
    /// newcol, and returns it. The new line stays as CurrentLine until the next EndCurrentLine; any
    /// line already in progress is ended first.
    /// </summary>
    public lineController LineSegment(ChamberProperties dot1, ChamberProperties dot2, Color newcol)
    {
        if (CurrentLine != null)
        {
            EndCurrentLine();
        }
        CurrentLine = Instantiate(lineprefab, dot1.transform.position, Quaternion.identity, lineparent).GetComponent<lineController>();


        if (dot1.ChamberFoul)
        {
            CurrentLine.Foul = true;
            CurrentLine.GetLineType();
        }

        if (dot1.ChamberStorm)
        {
            CurrentLine.Storm = true;
            CurrentLine.GetLineType();
        }

        if (dot1.ChamberCombined)
        {
            CurrentLine.Combined = true;
            CurrentLine.GetLineType();
        }

        dot1.line = CurrentLine;
        dot2.line = CurrentLine;
        dot1.LineControllers.Add(CurrentLine);
        dot2.LineControllers.Add(CurrentLine);


        // A blind point keeps the line it sits on (LineControllers[0]) as its line while still
        // listing the new segment.
        if (dot1.ChamberBlind)
        {
            lineController lc = dot1.LineControllers[0];
            dot1.line = lc;
        }

        if (dot2.ChamberBlind)
        {
            lineController lc = dot2.LineControllers[0];
            dot2.line = lc;
        }

        CurrentLine.SetColor(newcol);
        CurrentLine.gameObject.name = "Segment";


        // The arrow renderer is pointed at this object's LineRenderer before the dots and overlays
        // are set.
        CurrentLine.arrowlinerenderer.lineRenderer = CurrentLine.gameObject.GetComponent<LineRenderer>();
        CurrentLine.dots.AddRange(new ChamberProperties[] { dot1, dot2 });
        CurrentLine.ThisLineRenderer.positionCount = 2;
        CurrentLine.RebuildOverlays();

        isoverlayhover = false;

        SaveManager savemgr = FindFirstObjectByType<SaveManager>();
        if (savemgr != null)
        {
            savemgr.CleanUpLines();
        }
        return CurrentLine;
    }

    /// <summary>
    /// Moves dots into a new line that copies the old line's type, colour, arrow direction and
    /// blind, gully and drain flags. Each dot's reference to the old line is swapped for the new
    /// one. The old line's reference data is then copied across by a delayed coroutine.
    /// </summary>
    public lineController CreateLineAfterDot(List<ChamberProperties> dots, lineController line)
    {
        if (CurrentLine != null)
        {
            EndCurrentLine();
        }
        CurrentLine = Instantiate(lineprefab, dots[0].transform.position, Quaternion.identity, lineparent).GetComponent<lineController>();

        if (line.Foul)
        {
            CurrentLine.Foul = true;
            CurrentLine.SetColor(FoulColour);
            CurrentLine.GetLineType();
        }

        if (line.Storm)
        {
            CurrentLine.Storm = true;
            CurrentLine.SetColor(StormColour);
            CurrentLine.GetLineType();
        }

        if (line.Combined)
        {
            CurrentLine.Combined = true;
            CurrentLine.SetColor(CombinedColour);
            CurrentLine.GetLineType();
        }


        // Arrow direction is copied only from lines that are not branches; branched lines are
        // reversed further down instead.
        if (line.isbranched)
        {
            Debug.Log("Line is branched :0");
        }
        else
        {
            if (line.arrowlinerenderer.flipDirection)
            {
                CurrentLine.arrowlinerenderer.flipDirection = true;
            }
            else
            {
                CurrentLine.arrowlinerenderer.flipDirection = false;
            }
        }


        // The list itself is taken over, not copied, so the Reverse below also reorders the
        // caller's list, and the position loop uses the reversed order.
        CurrentLine.dots = dots;
        CurrentLine.ThisLineRenderer.positionCount = dots.Count;
        CurrentLine.RebuildOverlays();

        //loop through the dots to move them onto the new line
        foreach (ChamberProperties dot in dots)
        {
            //removes previous reference to prevent re-overwriting the point
            if (dot.LineControllers.Contains(line))
            {
                dot.LineControllers.Remove(line);
            }
            
            dot.line = CurrentLine;
            dot.LineControllers.Add(CurrentLine);
        }

        if (line.blindline)
        {
            CurrentLine.blindline = true;
        }

        //bool reverse the dots to make it downstream
        if (line.isbranched)
        {
            // A branch is drawn upstream from its source chamber, so reversing the list makes the
            // new line run downstream; the count does not change.
            CurrentLine.dots.Reverse();
        }


        if (line.isgullyline)
        {
            CurrentLine.isgullyline = true;
        }

        if (line.isDrainLine)
        {
            CurrentLine.isDrainLine = true;
        }

        // The renderer gets its positions now, not at its first LateUpdate: the overlays its Start
        // builds keep their lengths, which the rebuild reads to hide the arrows of short pipes.
        for (int i = 0; i < dots.Count; i++)
            CurrentLine.ThisLineRenderer.SetPosition(i, dots[i].transform.position);
        isoverlayhover = false;

        //----------------Reference Handler------------------
        StartCoroutine(ImportReferences(line, CurrentLine));

        return CurrentLine;
    }

    /// <summary>
    /// Copies Size, Material and Length from the old line's references to the new line's
    /// references, pairing them by index. Only inactive references are taken, and those still
    /// attached to a dot of the old line are dropped. With 3 kept old references and 2 new ones,
    /// the first two are copied and the third is ignored. The waits total 0.9 s.
    /// </summary>
    private IEnumerator ImportReferences(lineController line, lineController newline)
    {
        yield return new WaitForSeconds(0.3f);

        references.Clear();

        List<GameObject> referencesToRemove = new List<GameObject>();

        foreach (ReferenceScript reference in line.foundreferences)
        {
            if (reference != null)
            {
                GameObject referenceObject = reference.gameObject;

                // The Contains check skips a reference that appears twice in foundreferences.
                if (!referenceObject.activeSelf && !references.Contains(referenceObject))
                {
                    references.Add(referenceObject);
                }
            }
        }

        yield return new WaitForSeconds(0.2f);

        for (int i = references.Count - 1; i >= 0; i--)
        {
            // Skips references destroyed during the wait.
            if (references[i] == null)
                continue;

            ReferenceScript refscript = references[i].GetComponent<ReferenceScript>();
            foreach (ChamberProperties dot in line.dots)
            {
                // A reference matching on both ends is added twice; the second List.Remove below
                // finds nothing and changes nothing.
                if (dot.gameObject == refscript.dot1 || dot.gameObject == refscript.dot2)
                {
                    referencesToRemove.Add(references[i]);
                }
            }
        }

        foreach (GameObject ref_ in referencesToRemove)
        {
            references.Remove(ref_);
        }

        yield return new WaitForSeconds(0.2f);


        //----------------New Reference to be attached------------------

        List<ReferenceScript> newrefs = newline.FindAllReferencesBetweenDots();
        yield return new WaitForSeconds(0.2f);

        // Pairs only as many as both lists hold, so neither index runs past its list.
        int count = Mathf.Min(references.Count, newrefs.Count);

        for (int i = 0; i < count; i++)
        {
            ReferenceScript source = references[i].GetComponent<ReferenceScript>();
            ReferenceScript target = newrefs[i];

            target.Size = source.Size;
            target.Material = source.Material;
            target.Length = source.Length;

            target.UpdateReferences();
        }

    }

    /// <summary>
    /// Continues the current line into a NoneStyle merge point offset 2.5 units in x and y from the
    /// target. The line is not ended.
    /// </summary>
    public void CombineToMH(GameObject Target)
    {
        if (CurrentLine != null)
        {
            Debug.Log("Combine To MH: " + Target.name);

            Vector3 targetpos = Target.transform.localPosition;
            targetpos.z = 0f;
            // Instantiate's position is overwritten by the localPosition assignment below, so the
            // offset is applied in dotparent's local space: a target at local (10, 4) gives a
            // merge point at (12.5, 6.5).
            targetpos.y += 2.5f; targetpos.x += 2.5f;
            ChamberProperties Mergepoint = Instantiate(ChamberPrefab, targetpos, Quaternion.identity, dotparent).GetComponent<ChamberProperties>();
            Mergepoint.NoneStyle();
            Mergepoint.transform.localPosition = targetpos;

            CurrentLine.Addpoint(Mergepoint);


            CurrentLine.arrowlinerenderer.arrowOffset = 0.1f;
            

        }
    }

    /// <summary>
    /// Drag handler that bends subscribe to through OnDragEvent; it acts only while the select tool
    /// is active. A normal chamber jumps to the grid cursor. A blind point slides along the
    /// polyline of the line it sits on, to the spot nearest the mouse.
    /// </summary>
    public void MoveDot(ChamberProperties dot)
    {
        if (selectionmgr.is_selecttool)
        {
            if (!dot.ChamberBlind)
            {
                toolbar = FindFirstObjectByType<Toolbar>();
                dot.transform.position = grid.cursor.transform.position;
                toolbar.ExitMenu();

            }
            else
            {
                if (dot.line.blindline && !dot.LineControllers[0].blindline)//if line is confirmed blind, then pick the latest one, or else it'll reference the same line
                {
                    BlindPointLine = dot.LineControllers[0].ThisLineRenderer;
                }
                else
                {
                    BlindPointLine = dot.line.ThisLineRenderer;
                }

                blinddot = dot.gameObject;


                // FindClosest sets blinddot's position and the segment indices; the projection
                // below repeats it on the same segment.
                FindClosest();

                Vector3 linePoint1 = BlindPointLine.GetPosition(nearestPointIndex1);
                Vector3 linePoint2 = BlindPointLine.GetPosition(nearestPointIndex2);
                // Calculate the direction of the line segment
                Vector3 lineDirection = (linePoint2 - linePoint1).normalized;

                // Project the follow point onto the line
                float projectionLength = Vector3.Dot(GetMousePosition() - linePoint1, lineDirection);
                float lineLength = Vector3.Distance(linePoint1, linePoint2);
                // The clamp keeps the point on the segment: for a segment from (0,0) to (4,0) and
                // the mouse at (6,1), the projection is 6, clamped to 4, giving (4,0).
                float clampedProjectionLength = Mathf.Clamp(projectionLength, 0f, lineLength);
                Vector3 nearestPoint = linePoint1 + lineDirection * clampedProjectionLength;

                // Update the object's position
                blinddot.transform.position = nearestPoint;



            }

        }
    }

    /// <summary>
    /// Scans every pair of consecutive renderer positions for the segment nearest the mouse, moves
    /// blinddot onto it, and stores the segment's two indices. The line needs at least two
    /// positions.
    /// </summary>
    public void FindClosest()
    {

        float closestDistance = float.MaxValue;
        int closestSegmentIndex = 0;

        for (int i = 0; i < BlindPointLine.positionCount - 1; i++)
        {
            Vector3 point1 = BlindPointLine.GetPosition(i);
            Vector3 point2 = BlindPointLine.GetPosition(i + 1);

            // Calculate the distance from the follow point to the line segment
            float distance = DistanceToLineSegment(GetMousePosition(), point1, point2);

            // Update the closest segment index if the calculated distance is smaller
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestSegmentIndex = i;
            }
        }

        // Calculate the nearest point on the line based on the closest segment
        Vector3 linePoint1 = BlindPointLine.GetPosition(closestSegmentIndex);
        Vector3 linePoint2 = BlindPointLine.GetPosition(closestSegmentIndex + 1);
        Vector3 lineDirection = (linePoint2 - linePoint1).normalized;
        float projectionLength = Vector3.Dot(GetMousePosition() - linePoint1, lineDirection);
        float SegmentLength = Vector3.Distance(linePoint1, linePoint2);
        float clampedProjectionLength = Mathf.Clamp(projectionLength, 0f, SegmentLength);
        Vector3 nearestPoint = linePoint1 + lineDirection * clampedProjectionLength;

        blinddot.transform.position = nearestPoint;
        nearestPointIndex1 = closestSegmentIndex;
        nearestPointIndex2 = closestSegmentIndex + 1;
    }

    /// <summary>
    /// EndCurrentLine already clears all three type flags, so exactly one is on afterwards; the
    /// same holds for StormLine and CombinedLine below.
    /// </summary>
    public void FoulLine()
    {

        EndCurrentLine();

        StormlineON = false;
        FoullineON = true;
        CombinedlineOn = false;

    }

    public void StormLine()
    {
        EndCurrentLine();
        FoullineON = false;
        StormlineON = true;
        CombinedlineOn = false;
    }

    public void CombinedLine()
    {
        EndCurrentLine();

        FoullineON = false;
        StormlineON = false;
        CombinedlineOn = true;
    }


    //Settings
    private void SetLineColours()
    {
        FoulColour = LineOptions.FoulLine;
        StormColour = LineOptions.StormLine;
        CombinedColour = LineOptions.CombinedLine;

    }

    //Change to downstream mode
    private void ChangeToDownstream()
    {
        BranchMode = false;
        Branch = false;
        ContinueLine = true;

        //Get Chamber type
        if (currentDot != null)
        {
            ContinueDot = currentDot;
        }

        // CurrentLine must not be null whenever currentDot is set, because it is written without a
        // check.
        if (currentDot != null)
        {
            ChamberProperties chamber = currentDot.GetComponent<ChamberProperties>();
            CurrentLine.isbranched = false;
            CurrentLine.blindline = false;
            CurrentLine.isDownStream = true;

            if (chamber.ChamberFoul)
            {
                FoullineON = true;
                StormlineON = false;
                CombinedlineOn = false;
            }
            else if (chamber.ChamberStorm)
            {
                FoullineON = false;
                StormlineON = true;
                CombinedlineOn = false;
            }
            else if (chamber.ChamberCombined)
            {
                FoullineON = false;
                StormlineON = false;
                CombinedlineOn = true;
            }

        }

    }

    //Change to upstream mode
    private void ChangeToUpstream()
    {

        BranchMode = true;
        Branch = true;
        ContinueLine = false;
        CurrentLine.isDownStream = false;
    }

    /// <summary>
    /// Receive ChamberHovering from cursor manager to attach the pipe to chamber.
    /// </summary>
    /// <param name="chamber"></param>
    private void AttachToChamberCheck(GameObject chamber)
    {
        if (chamber != null)
        {
            lineController chamberline = chamber.GetComponent<ChamberProperties>().line;
            ChamberProperties cp = chamber.GetComponent<ChamberProperties>();

            // On the line's own chamber only a tank style can be attached; any other chamber shows
            // the prompt and is deselected.
            if (chamberline == CurrentLine)
            {
                
                if (cp.SepticTank_Style || cp.Soakaway_Style)
                {
                    AttachToChamber(chamber);
                }
                else
                {
                    //Display prompt
                    Debug.Log("Unable to attach to same line");
                    promptscript.SendPrompt("Unable to connect to the same system.", true);

                    //Deselect! This is because branch is being selected!
                    chamber.GetComponent<ChamberProperties>().Deselect();
                    chamber.GetComponent<ChamberProperties>().StopSelected();

                    if (currentDot != null)
                    {
                        currentDot.GetComponent<ChamberProperties>().StopSelected();
                    }
                }
            }
            else
            {
                // On a different line, Shift continues through a merge point with CombineToMH, and
                // a plain click ends the line on the chamber.
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    CombineToMH(chamber);
                }
                else
                {
                    AttachToChamber(chamber);
                }
            }

        }
    }

    //To find if the follow point can be located on a line
    private float DistanceToLineSegment(Vector3 point, Vector3 linePoint1, Vector3 linePoint2)
    {
        // Calculate the direction of the line segment
        Vector3 lineDirection = linePoint2 - linePoint1;
        float lineLength = lineDirection.magnitude;
        Vector3 normalizedLineDirection = lineDirection / lineLength;

        // Project the point onto the line
        float projectionLength = Vector3.Dot(point - linePoint1, normalizedLineDirection);

        // Calculate the nearest point on the line
        if (projectionLength <= 0f)
        {
            // If the projection length is negative or zero, the nearest point is at linePoint1
            return Vector3.Distance(point, linePoint1);
        }
        else if (projectionLength >= lineLength)
        {
            // If the projection length is greater than or equal to the line length, the nearest point is at linePoint2
            return Vector3.Distance(point, linePoint2);
        }
        else
        {
            // Calculate the nearest point on the line using interpolation
            Vector3 nearestPoint = linePoint1 + projectionLength * normalizedLineDirection;
            return Vector3.Distance(point, nearestPoint);
        }
    }

    /// <summary>
    /// Uses Camera.main rather than the cam found in Start; z is flattened to 0 to match the plane
    /// the lines lie on.
    /// </summary>
    private Vector3 GetMousePosition()
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePos.z = 0f;
        return mousePos;

    }

    /// <summary>
    /// adding this to fix style reset
    /// </summary>
    /// <param name="dot"></param>
    private void SetStyle(ChamberProperties dot, bool isOutfallLine)
    {
        // Copies the ghost's rotation, then applies the ghost's current style by calling the
        // ChamberProperties method with that name through reflection. An empty style gives
        // NoneStyle. Outfall lines end here after their second chamber.
        if (dot != null)
        {
            dot.Chamber.transform.rotation = ghostmh.GhostMH_.transform.rotation;
            string methodName = ghostmh.CurrentStyle;

            // The first chamber of a line resets the ghost's StyleSet flag.
            if (CurrentLine.dots.Count <= 1)
            {
                ghostmh.StyleSet = false;
            }

            if (!string.IsNullOrEmpty(methodName)) // Check if methodName is not null or empty
            {
                // With the SK or WC tool on, the generic "Point" style becomes its specific
                // variant.
                if (methodName == "Point")
                {
                    if (isSK)
                    {
                        methodName = "SKStyle";
                    }
                    else if (isWC)
                    {
                        methodName = "WCStyle";
                    }
                }

                    Type dotType = dot.GetType();

                    // Get all instance methods of the ChamberProperties type, including non-public ones
                    MethodInfo[] methodInfos = dotType.GetMethods(
                        BindingFlags.NonPublic |
                        BindingFlags.Public |
                        BindingFlags.Instance
                    );

                    // Check if the method with the specified name exists
                    bool methodFound = false;
                    // Instance methods, public or not, are matched by name only; the first match
                    // is called with no arguments. If no method matches, an error is logged and
                    // the chamber keeps its current style.
                    foreach (MethodInfo methodInfo in methodInfos)
                    {
                        if (methodInfo.Name == methodName)
                        {
                            // Invoke the method
                            methodInfo.Invoke(dot, null);
                            methodFound = true;
                            break;
                        }
                    }

                    if (!methodFound)
                    {
                        Debug.LogError("No method named '" + methodName + "' was found in the type '" + dotType.FullName + "'.");
                    }

            }
            else
            {
                
                dot.NoneStyle();
            }

            // The flag is passed in from AddDot, which read it before any style was applied. With
            // 1 dot the line goes on; at 2 dots it ends.
            if (isOutfallLine)
            {
                if (CurrentLine.dots.Count > 1)
                {
                    EndCurrentLine();
                }
            }
        }
    }

    /// <summary>
    /// Reads input every frame. Placement, bends, Shift preview and Space switching apply only in
    /// line mode, and Enter or Escape ends the line unless a blind connection is pending.
    /// </summary>
    public void Update()
        {
        // Check if cursor is hovering over blind overlay,and cursor state is able to add
        if (Blind)
        {
            if (!cursormgr.isAddMode && penCanvas.ishovering)
            {
                cursormgr.AddMode();
            }
        }

        // For making bend
        if (toolbar.linemode)
        {
            if (Input.GetMouseButtonDown(0))
            {
                holdTimer = 0f;
                canPlace =  true;
                panscript.AllowPanOverride = true;
                helpertext.HighlightPrompt(helpertext.LeftMouseButton, true);
            }
            if (Input.GetMouseButton(0))
            {
                holdTimer += Time.deltaTime;

                // Holding for 0.6 s while the view pans clears canPlace, so the release places
                // nothing.
                if (holdTimer > 0.5f && panscript.isPanning)
                {
                    canPlace = false;
                }
            }
            if (Input.GetMouseButtonUp(0))
                {
                // A chamber is placed on release, not on press, so a click that turns into a pan
                // does not place one.
                if (!panscript.isPanning && canPlace && toolbar.linemode && !isoverlayhover && penCanvas.ishovering)
                {
                    AddDot();
                }
                panscript.AllowPanOverride = false;
                holdTimer = 0f;
                canPlace = true;
            }

                // Right click to add bend
                if (Input.GetMouseButtonDown(1) && !ChamberHovering && !isoverlayhover)
                {
                    Addbend();
                    helpertext.HighlightPrompt(helpertext.RightMouseButton, true);
                }

            // Shift key will pause dragging and merge instead
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (ChamberHovering && ChamberToAttach != null)
                {
                    ChamberProperties chamberprops = ChamberToAttach.GetComponent<ChamberProperties>();

                    // While Shift is held, a hovered square chamber is shown with the SMH_Square
                    // sprite as a preview of merging; only the sprite changes, not the style
                    // flags.
                    if (chamberprops.FMH_Square_Style)
                    {
                        chamberprops.Chamber.GetComponent<Image>().sprite = CSM.SMH_Square;
                    }

                    // Display prompt
                    helpertext.AddHelpText(
               new KeyValuePair<Sprite, string>(helpertext.LeftMouseButton, "[Add Line]")
               );
                }
            }
            //Bring back when release
            else if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
            {
                if (ChamberHovering && ChamberToAttach != null)
                {
                    ChamberProperties chamberprops = ChamberToAttach.GetComponent<ChamberProperties>();

                    if (chamberprops.FMH_Square_Style)
                    {
                        chamberprops.Chamber.GetComponent<Image>().sprite = CSM.FMH_Square;
                        helpertext.ClearHelpTexts();
                    }
                }
            }

            // Space Bar for flipping line
            if (CurrentLine != null)
                {
                    // Flip branch point 
                    if (Input.GetKeyDown(KeyCode.Space) && CurrentLine.dots.Count <= 1)
                    {
                        helpertext.HighlightPrompt(helpertext.SpaceBar, true);

                        if (BranchMode)
                        {
                            ChangeToDownstream();
                        }
                        else
                        {
                            ChangeToUpstream();
                        }
                    }
                }
        }

        // Pressing enter will end line
        if (toolbar.linemode && !Blind)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape))
            {
                helpertext.HighlightPrompt(helpertext.EnterKey, true);
                // Resets the pan offset before the line is ended.
                panscript.panelOffset = Vector2.zero;
                EndCurrentLine();

                if (actionStarted && actionmanager.ActionList != null && actionmanager.ActionList.Count > 0)
                {
                    //Cancel last action added
                    actionmanager.ActionList.Remove(actionmanager.ActionList[actionmanager.ActionList.Count - 1]);
                    actionStarted = false;
                }
            }
        }
    }

    /// <summary>
    /// Waits 0.2 s so EndCurrentLine's reset has finished, then re-selects the gully tool for the
    /// next line.
    /// </summary>
    private IEnumerator ContinueGully()
    {
        yield return new WaitForSeconds(0.2f);

        AddGully();
        Debug.Log("Create Gully!");
    }

    /// <summary>
    /// Same delay as ContinueGully, then re-selects the RWP tool.
    /// </summary>
    private IEnumerator ContinueRWP()
    {
        yield return new WaitForSeconds(0.2f);

        AddRWP();
        Debug.Log("Create Gully!");
    }

    /// <summary>
    /// Clears every drain tool flag, including isDrain, without ending the line or changing its
    /// type.
    /// </summary>
    public void UncheckDrainBools()
    {
        isgully = false;
        isRWP = false;
        isSinkGully = false;
        isSVP = false;
        isDrain = false;
        isSK = false;
        isWC = false;
        isOutfall = false;
    }
}
