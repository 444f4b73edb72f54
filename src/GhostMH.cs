using UnityEngine;
using UnityEngine.UI;

public class GhostMH : MonoBehaviour
{
    [Header("Prefabs")]
    public GameObject GhostMH_prefab;
    public GameObject GhostMH_;
    public GameObject ArrowPrefab;
    [Header("Parent Target")]
    public GameObject GMH_Target;
    [Header("Chamber Styles")]
    public Image GhostMHImage;
    public Sprite CircularChamber;
    public Sprite SquareChamber;
    public GameObject LastDot;
    [Header("GhostMH LineRenderer")]
    public LineRenderer GhostmhLine;
    [Header("")]
    public GameObject TargetDot;
    [Header("")]
    public Vector3 BlindPointPos;
    [HideInInspector]  public bool BranchModeIs;
    [Header("")]
    public Transform Misc;
    public Material GhostArrows_Mat;
    public bool isShowing;
    [Header("")]
    public Vector3 SendPos;

    //finds the required tools and creates the ghostmh
    void Start()
    {
        Draintool = FindFirstObjectByType<DrainageTool>();
        grid = FindFirstObjectByType<GridManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        CMS = FindFirstObjectByType<ChamberStyleManager>();
        helpPrompt = FindFirstObjectByType<HelperTextScript>();   //gets the helper text's script of the ghost mh to trigger key pressed on the star
        isShowing = false;
        //instantiate the ghostmh
        if (GhostMH_ == null)
        {
            GhostMH_ = Instantiate(GhostMH_prefab, GetMousePosition(), Quaternion.identity, GMH_Target.transform);
            GhostMHImage = GhostMH_.GetComponent<Image>();
            Hide();
        }
    }

    //Update function that connects the drain and ghost mh
    public void Update()
    {
        //if the mouse is hovering on the plaen and the drain tool is not null
        if (pencanvas.ishovering && Draintool != null)
        {
            //if any of the connection stlyes is on
            if (Draintool.FoullineON || Draintool.StormlineON || Draintool.CombinedlineOn || Draintool.Branch || Draintool.Blind)
            {
                if (!StyleSet) //if style is not set
                {
                    FindStyle();
                }

                HandleHotKeysInput();   //keys to detect input for each button on Chambet Style tab menu

                //using rotate key to rotate the ghostmh
                if (Input.GetKeyDown(KeyCode.Q))
                {
                    helpPrompt.HighlightPrompt(helpPrompt.RotateKey, true);
                    Vector3 rotnow = GhostMHImage.transform.eulerAngles;
                    // Each press of Q or E turns the ghost by 45 degrees about z, Q clockwise and
                    // E anticlockwise.
                    rotnow.z += (-45);
                    GhostMHImage.transform.eulerAngles = rotnow;
                }
                if (Input.GetKeyDown(KeyCode.E))
                {
                    helpPrompt.HighlightPrompt(helpPrompt.RotateKey, true);
                    Vector3 rotnow = GhostMHImage.transform.eulerAngles;
                    rotnow.z += (45);
                    GhostMHImage.transform.eulerAngles = rotnow;
                }

                // Point fittings such as gullies, pipes and outfalls show the ghost only as the
                // line's first dot.
                bool showGhost = true;
                if (Draintool.isSinkGully || Draintool.isRWP || Draintool.isSVP || Draintool.isgully || Draintool.isOutfall || Draintool.isSK || Draintool.isWC)
                {
                    if (Draintool.CurrentLine != null)
                    {
                        // For point fittings the ghost is only shown before the line's first dot
                        // has been placed.
                        showGhost = Draintool.CurrentLine.dots.Count < 1;
                        GhostMH_.SetActive(showGhost);
                    }
                }
                // The arrow texture is tiled with a negative x scale in branch mode, which mirrors
                // it so it points back along the line, the same way DrawConnectionLine flips the
                // arrow object.
                GhostArrows_Mat.mainTextureScale = new Vector2(Draintool.Branch ? arrowvalue * (-1) : arrowvalue, 1);
                // While blind drawing or hovering a chamber or overlay, the ghost and its line are
                // hidden, because the connection targets that object rather than the cursor.
                if (!Draintool.Blind && !Draintool.ChamberHovering && !Draintool.isoverlayhover) //if currently not using the blind draw and the chamber is not hovering 
                {
                    GhostMH_.transform.localPosition = grid.cursor.transform.localPosition;       //copy the cursor position and use it as root position for ghost style object
                    if (showGhost) Show();
                }
                else
                {
                    GhostmhLine.positionCount = 0;
                    GhostmhLine.enabled = false;
                    Hide();
                }
            }
            else
            {
                Hide();
                // Clearing StyleSet makes FindStyle run again the next time a connection mode
                // becomes active.
                StyleSet = false;
            }
        }

        //Drain connect functions
        if (Draintool.CurrentLine != null && Draintool.Drawing && pencanvas.ishovering && Draintool != null)
        {

            // Start point of the connection line: the previous chamber while not in drain mode,
            // else the current dot, else the origin. Later steps below may override it, so their
            // order decides which anchor wins.
            Vector3 fromPos = Draintool.PreviousDot != null && !Draintool.DrainMode ? Draintool.PreviousDot.transform.position :
                Draintool.currentDot != null ? Draintool.currentDot.transform.position : new Vector3();

            //check if the current dot is not null
            if (Draintool.PreviousDot != null)
            {
                ChamberProperties previousChamber = Draintool.PreviousDot.GetComponent<ChamberProperties>();
                // Rectangular interceptors are left from attach point B, not from their centre.
                if (previousChamber.FIC_Rect_Style || previousChamber.SIC_Rect_Style)
                {
                    fromPos = previousChamber.AttachPointB.transform.position;
                }
            }


            Vector3 Target = grid.cursor.transform.position;

            //if branch mode is used
            if (Draintool.BranchMode && Draintool.currentDot != null)
            {
                ChamberProperties currentChamber = Draintool.currentDot.GetComponent<ChamberProperties>();
                // Septic tanks and soakaways connect at the cursor clamped inside the chamber's
                // bounds, and SendPos keeps that point flattened to z = 0.
                if (currentChamber.SepticTank_Style || currentChamber.Soakaway_Style)
                {
                    AdjustCursorToBounds(grid.cursor.transform.position, Draintool.currentDot, out fromPos);
                    SendPos = fromPos;
                    SendPos.z = 0;
                }
                else
                {
                    // Hydro brakes and interceptors take branches from attach point A, and other
                    // chambers from their centre.
                    fromPos = currentChamber.HydroBrake_Style || currentChamber.Interceptor_Style ?
                        currentChamber.AttachPointA.transform.position : Draintool.currentDot.transform.position;
                }

            }

            //if continue line is true
            if (Draintool.ContinueLine)
            {
                // The out parameter and the return value are the same point, so the assignment and
                // the out write agree.
                fromPos = Draintool.ContinueDot != null ? AdjustForHydroBrakeAndSepticStyles(Draintool.ContinueDot, Draintool.currentDot, out fromPos) : fromPos;

                //check if the ChamberToAttach is not null
                if (Draintool.ContinueDot != null)
                {
                    ChamberProperties previousChamber = Draintool.ContinueDot.GetComponent<ChamberProperties>();
                    // Rectangular interceptors are left from attach point B, and this overrides
                    // the hydro brake and septic adjustment made just above.
                    if (previousChamber.FIC_Rect_Style || previousChamber.SIC_Rect_Style)
                    {
                        fromPos = previousChamber.AttachPointB.transform.position;
                    }
                }
            }

            //outfall specific
            if (Draintool.isOutfall)
            {
                // An outfall always connects from the branched chamber in branch mode, otherwise
                // from the previous dot when there is one, overriding every anchor chosen above.
                // Branch mode assumes the branched chamber is not null.
                fromPos = Draintool.BranchMode ? Draintool.BranchedChamber.transform.position : Draintool.PreviousDot != null ? Draintool.PreviousDot.transform.position : fromPos;
            }

            if (CurrentStyle == "FIC_Rect" || CurrentStyle == "SIC_Rect")
            {
                RectTransform rectTransform = GhostMH_.GetComponent<RectTransform>();

                // For the FIC_Rect and SIC_Rect styles the line ends at the left edge of the
                // ghost, not its centre: centre minus half the scaled width, turned by the ghost's
                // rotation. Example: width 105, scale 1, no rotation gives an x offset of -52.5.
                Target = rectTransform.position - (rectTransform.rotation * new Vector3(rectTransform.rect.width * rectTransform.localScale.x / 2, 0, 0));
            }

            if (Draintool.Blind)
            {
                Target = Draintool.TempOverlay.Blindpos;
            }

            // Only runs once the line has at least one dot, so the first placement of a line never
            // snaps to a hovered chamber.
            if (Draintool.CurrentLine.dots.Count >= 1 && (Draintool.ChamberHovering || Draintool.isoverlayhover))
            {
                // Takes Target by ref so the cursor, rect or blind target set above is kept when
                // no attachable chamber is hovered.
                AdjustTargetForChamberHovering(ref Target);
            }

            DrawConnectionLine(fromPos, Target);  //connect the line
            // Returns early so the arrow below is only destroyed on frames when no line is being
            // drawn.
            return;
        }
        else if (GhostmhLine.enabled)
        {
            BlindPointPos = Vector3.zero;
            GhostmhLine.positionCount = 0;
            GhostmhLine.enabled = false;
        }

        //remove the arrow object when not needed
        if (arrow != null)
        {
            Destroy(arrow);
            arrowcreated = false;
        }
    }

    /// <summary>
    /// Clamps the cursor into the chamber rect, with an inset of 15 units on x and 2 on y, so the
    /// joint stays on the chamber's body. Example: bounds x from -50 to 50 limit the point to -35
    /// to 35. The cursor position is passed as a screen point with no camera.
    /// </summary>
    private void AdjustCursorToBounds(Vector3 cursorPosition, GameObject currentDot, out Vector3 adjustedPosition)
    {
        // Retrieve the RectTransform of the current chamber
        var chamber = currentDot.GetComponent<ChamberProperties>();
        RectTransform rectTransform = chamber.Chamber.GetComponent<RectTransform>();

        // Convert the cursor world position to local position relative to the chamber's RectTransform
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            rectTransform,
            cursorPosition,
            null,  // No camera specified, assuming UI canvas is screen space
            out localPoint);

        // Retrieve the bounds of the chamber's RectTransform
        Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(rectTransform);

        // Adjust the X position with an offset of 15 units from the min and max bounds
        localPoint.x = Mathf.Clamp(localPoint.x, bounds.min.x + 15f, bounds.max.x - 15f);

        // Adjust the Y position with an offset of 2 units
        localPoint.y = Mathf.Clamp(localPoint.y, bounds.min.y + 2f, bounds.max.y - 2f);

        // Convert the adjusted local position back to world space
        adjustedPosition = rectTransform.TransformPoint(localPoint);
    }


    /// <summary>
    /// adjust the cord such that hydrobrake and septtanks are not connected at the center but polygon collider
    /// </summary>
    private Vector3 AdjustForHydroBrakeAndSepticStyles(GameObject continueDot, GameObject currentDot, out Vector3 fromPos)
    {
        var continueChamber = continueDot.GetComponent<ChamberProperties>();
        if (continueChamber.HydroBrake_Style)
        {
            fromPos = continueChamber.AttachPointA.transform.position;
        }
        else if (currentDot != null && (currentDot.GetComponent<ChamberProperties>().SepticTank_Style || currentDot.GetComponent<ChamberProperties>().Soakaway_Style))
        {
            AdjustCursorToBounds(grid.cursor.transform.position,currentDot, out fromPos);
            SendPos = fromPos;
            SendPos.z = 0;
        }
        else
        {
            fromPos = continueDot.transform.position;
        }

        return fromPos;
    }

    /// <summary>
    /// Adjust the target position for hydro brake and septic tank
    /// </summary>
    private void AdjustTargetForChamberHovering(ref Vector3 target)
    {
        if (Draintool.ChamberToAttach != null)
        {
            var toAttachChamber = Draintool.ChamberToAttach.GetComponent<ChamberProperties>();

            // A chamber already in the current line is not a valid end point, so the line keeps
            // following the cursor instead of snapping back onto it.
            if (!Draintool.CurrentLine.dots.Contains(toAttachChamber))
            {
                // Hides the ghost while snapping to another chamber so the preview does not
                // overlap the chamber being attached to.
                Hide();

                if (Draintool.ChamberHovering)
                {
                    if (toAttachChamber.SepticTank_Style || toAttachChamber.Soakaway_Style)
                    {
                        AdjustCursorToBounds(grid.cursor.transform.position, Draintool.ChamberToAttach, out target);
                        SendPos = target; 
                        SendPos.z = 0;
                    }
                    else
                    {
                        target = toAttachChamber.HydroBrake_Style ?
                            toAttachChamber.AttachPointA.transform.position : Draintool.ChamberToAttach.transform.position;
                    }
                }
            }
        }
    }




    /// Ghost mh connection line
    public void DrawConnectionLine(Vector3 fromPos, Vector3 toPos)
    {
        GhostmhLine.enabled = true;
        GhostmhLine.positionCount = 2;
        GhostmhLine.SetPosition(0, fromPos);
        GhostmhLine.SetPosition(1, toPos);

        // The arrow is created once and then reused. Its position and rotation are updated every
        // frame.
        if (!arrowcreated)
        {
            CreateArrowOBJ();
        }

        if (arrow != null)
        {
            if (Draintool.Branch)
            {
                IsFlipped = true;
            }
            else
            {
                IsFlipped = false;
            }
            arrow.transform.position = GetMidPosition(fromPos, toPos, IsFlipped);
        }
    }

    //reset the cord
    public void ResetLine()
    {
        GhostmhLine.positionCount = 0;
        GhostmhLine.enabled = false;
        TargetDot = null;
        BlindPointPos = Vector3.zero;
    }

    //hide the coustom Ghostmh
    public void Hide()
    {
        if (GhostMH_.activeSelf)
        {
            GhostMH_.SetActive(false);
        }
    }

    //show the custom ghost mh after hiding
    public void Show()
    {
        if (!GhostMH_.activeSelf)
        {
            GhostMH_.SetActive(true);
        }
    }

    //pretty self explanatory, conevrts screen to world
    private Vector3 GetMousePosition()
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePos.z = 0;
        return mousePos;
    }

    //open up the prefab object for the arrow image
    private void CreateArrowOBJ()
    {
        // When an arrow already exists it is only destroyed and no new one is made in the same
        // call, so the arrow reappears only after arrowcreated is cleared.
        if (arrow != null)
        {
            Destroy(arrow);
        }
        else
        {
            arrow = Instantiate(ArrowPrefab, GhostmhLine.GetPosition(0), Quaternion.identity, Misc);
            arrowcreated = true;
        }
    }

    //uses the root position of ghostmh to connect the arrow over a travelled ratio using ratio value from distance between vectors
    private Vector3 GetMidPosition(Vector3 Pos1, Vector3 Pos2, bool flipped)
    {
        Vector3 MidPosition = (Pos1 + Pos2) / 2f;
        float distance = Vector3.Distance(Pos1, Pos2);
        float minDistance = 30f;

        // Below 30 units the arrow is hidden, because it would cover the short line.
        if (distance < minDistance)
        {
            if (arrow.activeSelf)
            {
                arrow.SetActive(false);
            }
        }
        else
        {
            if (!arrow.activeSelf)
            {
                arrow.SetActive(true);
            }
        }

        // The arrow points from Pos1 to Pos2. When flipped, 180 degrees are added so it points
        // back toward the start. Example: a line going straight right gives 0 degrees, or 180 when
        // flipped.
        float angle = Mathf.Atan2(Pos2.y - Pos1.y, Pos2.x - Pos1.x) * Mathf.Rad2Deg;
        if (flipped)
        {
            angle += 180f;
        }
        arrow.transform.rotation = Quaternion.Euler(0, 0, angle);
        return MidPosition;
    }

    [Header("")]
    public string CurrentStyle = "";

    private bool arrowcreated;

    private GameObject arrow;
    private bool IsFlipped;
    public bool StyleSet;
    public float arrowvalue = 1.53f;
    GridManager grid;

    DrainageTool Draintool;
    ChamberStyleManager CMS;
    PenCanvas pencanvas;
    HelperTextScript helpPrompt;


    /// Find the style and other settings from the active drain tool
    void FindStyle()
    {
        ResetKeyCount();
        StyleSet = true;
        GhostMHImage.enabled = true;
        GhostMH_.transform.rotation = Quaternion.identity;

        if (Draintool.isgully || Draintool.isRWP || Draintool.isOutfall || Draintool.isSinkGully || Draintool.isSVP || Draintool.isSK || Draintool.isWC)
        {
            // Once a point fitting's line has dots and branch mode is off, the ghost image is
            // turned off and the style is marked as "NoneStyle".
            if (Draintool.CurrentLine != null && Draintool.CurrentLine.dots.Count > 0 && !Draintool.Branch)
            {
                GhostMHImage.enabled = false;
                CurrentStyle = "NoneStyle";
                return;
            }
            else
            {
                currentKey = "";    // Clear the key, no text input is given
                PressCount = 0;     // Set the default style value
                if (Draintool.isgully)
                {
                    SetGM(CMS.Gully, 100); // Sets the Gully style
                    // PressCount selects which entry under the G key is highlighted: 0 for gully
                    // and 1 for sink gully.
                    PressCount = 0; // Highlight the gully style
                    CMS.HighlightKey("G", PressCount);
                }
                else if (Draintool.isRWP)
                {
                    SetGM(CMS.RWP, 50); // Sets the RWP style
                    CMS.HighlightKey("R", PressCount);
                }
                else if (Draintool.isOutfall)
                {
                    SetGM(CMS.Outfall, 300); // Sets the Outfall style
                    CMS.HighlightKey("O", PressCount);
                }
                else if (Draintool.isSinkGully)
                {
                    SetGM(CMS.SinkGully, 50); // Sets the SinkGully style
                    PressCount = 1; // Highlight the sinkgully style
                    CMS.HighlightKey("G", PressCount);
                }
                else if (Draintool.isSVP)
                {
                    SetGM(CMS.SVP, 50); // Sets the SVP style
                    CMS.HighlightKey("S", PressCount);
                }
                else if (Draintool.isSK || Draintool.isWC)
                {
                    SetGM(CMS.Point, 50); // Sets the Point style
                }
            }
        }
        else if (Draintool.FoullineON || Draintool.CombinedlineOn || Draintool.StormlineON)
        {
            // The default manhole style is only applied when no style is set yet, so a style
            // already chosen by hotkey is kept.
            if (CurrentStyle == string.Empty)
            {
                if (Draintool.FoullineON || Draintool.CombinedlineOn)
                {
                    SetGM(CMS.FMH_Square, 100);
                }
                else if (Draintool.StormlineON)
                {
                    SetGM(CMS.SMH_Square, 100);
                }
                currentKey = "M";
                PressCount = 0;
                CMS.HighlightKey("M", PressCount);
            }
        }
    }


    /// Set the styles for chambers
    private void SetGM(Sprite sprite, float size, float SizeY = 0)
    {
        if (sprite != null)
        {
            GhostMHImage.enabled = true;
            GhostMHImage.sprite = sprite;
            // The sprite's asset name becomes the style key, and the checks below and in Update
            // compare against that name, so renaming a sprite changes the behaviour.
            CurrentStyle = sprite.name;
        }
        else
        {
            GhostMHImage.enabled = false;
            GhostMHImage.sprite = null;
            CurrentStyle = "";
        }

        // Point fittings use square snapping, and every other style uses the default snap.
        if (CurrentStyle == "gully" || CurrentStyle == "SVP" || CurrentStyle == "RWP" || CurrentStyle == "Point" || CurrentStyle == "SinkGully")
        {
            grid.SnapToSquareMode();
        }
        else
        {
            grid.DefaultSnapMode();
        }

        Vector2 sizenow = new Vector2(size, size);
        // SizeY of 0 means square, so a height of exactly 0 cannot be requested.
        if (SizeY != 0)
        {
            sizenow = new Vector2(size, SizeY);
        }
        GhostMH_.GetComponent<RectTransform>().sizeDelta = sizenow;
    }

    private void ResetKeyCount()
    {
        currentKey = "";
        PressCount = 0;
    }

    [Header("")]
    public int PressCount;
    public string currentKey = "";

    void HandleHotKeysInput()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            HandleMKeyPress();
            CMS.HighlightKey("M", PressCount);
        }

        else if (Input.GetKeyDown(KeyCode.I))
        {
            HandleIKeyPress();
            CMS.HighlightKey("I", PressCount);
        }

        else if (Input.GetKeyDown(KeyCode.G))
        {
            ResetKeyCount();
            if (Draintool.FoullineON)
            {
                SetGM(CMS.SinkGully, 60);
                PressCount = 1;
            }
            else
            {
                SetGM(CMS.Gully, 100);
            }
            CMS.HighlightKey("G", PressCount);
        }

        else if (Input.GetKeyDown(KeyCode.R))
        {
            ResetKeyCount();
            SetGM(CMS.RWP, 70);
            // An index of -1 is passed to HighlightKey for keys that have no cycle of styles.
            CMS.HighlightKey("R", (-1));
        }

        else if (Input.GetKeyDown(KeyCode.S))
        {
            ResetKeyCount();
            SetGM(CMS.SVP, 70);
            CMS.HighlightKey("S", (-1));
        }

        else if (Input.GetKeyDown(KeyCode.O))
        {
            ResetKeyCount();
            // O also switches the drain tool into outfall mode, not just the ghost image.
            Draintool.isOutfall = true;
            SetGM(CMS.Outfall, 300);
            CMS.HighlightKey("O", (-1));
        }

        else if (Input.GetKeyDown(KeyCode.H))
        {
            ResetKeyCount();
            // Passing null clears the sprite and the style, so H shows no ghost image.
            SetGM(null, 60);
            CMS.HighlightKey("H", (-1));
        }
    }

    void HandleMKeyPress()
    {
        // If the current key is already M, cycle through the available styles
        if (currentKey == "M")
        {
            // Pressing M again steps through square, circle and triangle. Example: PressCount 2
            // goes back to 0.
            PressCount = (PressCount + 1) % 3; // Cycle between 0, 1, and 2
        }
        else
        {
            // If the key list is empty or the key pressed is different, start from the first style
            currentKey = "M";
            PressCount = 0;
        }

        // Switch based on the current key press count (cycling between 3 styles)
        switch (PressCount)
        {
            case 0:
                // Storm styles are used whenever foul is off, so combined lines use them too.
                if (Draintool.FoullineON)
                {
                    SetGM(CMS.FMH_Square, 100);
                }
                else
                {
                    SetGM(CMS.SMH_Square, 100);
                }
                break;
            case 1:
                if (Draintool.FoullineON)
                {
                    SetGM(CMS.FMH_Circle, 100);
                }
                else
                {
                    SetGM(CMS.SMH_Circle, 100);
                }
                break;
            case 2:
                if (Draintool.FoullineON)
                {
                    SetGM(CMS.FMH_Triangle, 100);
                }
                else
                {
                    SetGM(CMS.SMH_Triangle, 100);
                }
                break;
        }
    }

    void HandleIKeyPress()
    {
        // If the current key is already I, cycle through the available styles
        if (currentKey == "I")
        {
            PressCount = (PressCount + 1) % 3; // Cycle between 0, 1, and 2
        }
        else
        {
            // If the key list is empty or the key pressed is different, start from the first style
            currentKey = "I";
            PressCount = 0;
        }

        // Switch based on the current key press count (cycling between 3 styles)
        switch (PressCount)
        {
            case 0:
                if (Draintool.FoullineON)
                {
                    SetGM(CMS.FIC_Square, 70);
                }
                else
                {
                    SetGM(CMS.SIC_Square, 70);
                }
                break;
            case 1:
                if (Draintool.FoullineON)
                {
                    SetGM(CMS.FIC_Circle, 70);
                }
                else
                {
                    SetGM(CMS.SIC_Circle, 70);
                }
                break;
            case 2:
                if (Draintool.FoullineON)
                {
                    // The rectangular interceptor is 105 by 70, and the connection line attaches
                    // at its edge, not its centre.
                    SetGM(CMS.FIC_Rect, 105f, 70);
                }
                else
                {
                    SetGM(CMS.SIC_Rect, 105f, 70);
                }
                break;
        }
    }
}
