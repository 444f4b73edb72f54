/*
 * Drives one clickable overlay that sits on a pipe drawn by a LineRenderer: hover help texts,
 * selection, deletion with the Delete key, a properties panel on right click, and the "blind" mode
 * that joins the line being drawn onto this pipe. Blind mode starts in Click or
 * InitBlindPointFunction, which call FindClosest to choose the nearest segment and place a marker.
 * Update then slides the marker along that segment with the mouse until a left release (AddBlind)
 * or right release (CancelBlind). Coordination with other overlays goes through flags on the
 * shared DrainageTool (Drawing, Blind, FocusedOverlay, CurrentLine, CoreLine, TempOverlay,
 * ChamberHovering). Start must run before any handler, because every reference is looked up there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OverlayLine : MonoBehaviour
{
    /// <summary>
    /// Shared tool state read and written by every overlay; its FocusedOverlay decides which
    /// overlay may keep a blind marker.
    /// </summary>
    private DrainageTool Draintool;
    public LineRenderer Line;
    private lineController linecontroller;


    private GhostMH ghostMHScript;
    private ChamberProperties Chamberproperties;
    private Toolbar toolbar;
    private ReferenceScript currentlineref;
    private CursorManager cursormanager;
    private HelperTextScript helperText;

    [HideInInspector]
    public GameObject lineobj;
    [Header("Blind Point")]
    public GameObject BlindPoint_Prefab;
    /// <summary>
    /// The marker instance for blind mode, parented under the tool's dot parent; it is recreated by
    /// FindClosest and destroyed when blind mode ends.
    /// </summary>
    public GameObject blindPoint_;

    [Header("Blind Point Pos")]
    public Vector3 Blindpos;
    /// <summary>
    /// True only while this overlay owns the blind connection in progress; Update moves the marker
    /// only while this is set.
    /// </summary>
    [Header("BlindPoint?")]
    public bool isblindactive = false;
    [Header("Hovering?")]
    public bool PipeHovering;
    [Header("OverlayGlow")]
    public GameObject OverlayGlow;
    private PropertiesManager propertiesManager;
    public GameObject BindedRef;
    /// <summary>
    /// Set by any mouse button in Click, cleared by Deselect or by a sibling's left click; while
    /// set, the Delete key removes the segment.
    /// </summary>
    public bool isSelected = false;
    private PenCanvas pencanvas;
    public Color SelectedColor;
    public Color DisabledColor;
    /// <summary>
    /// The normalColor of this button's ColorBlock shows the overlay state: disabled colour when
    /// idle, highlighted when it holds blind focus, SelectedColor when its properties are open.
    /// </summary>
    public Button OverlayBttn;

    // Start is called before the first frame update
    public void Start()
    {
        Draintool = FindFirstObjectByType<DrainageTool>();
        ghostMHScript = FindFirstObjectByType<GhostMH>();
        cursormanager = FindFirstObjectByType<CursorManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        
        // GetComponentInParent also checks this object itself; lineobj, currentlineref and
        // linecontroller below are all taken from this same LineRenderer object.
        Line = GetComponentInParent<LineRenderer>();
        toolbar = FindFirstObjectByType<Toolbar>();
        lineobj = Line.gameObject;

        currentlineref = Line.GetComponentInChildren<ReferenceScript>();

        helperText = FindFirstObjectByType<HelperTextScript>();

        // A left click on the pen canvas deselects this overlay; OnDestroy removes the handler
        // again.
        pencanvas.OnPenCanvasLeftClickEvent += Deselect;

        linecontroller = Line.gameObject.GetComponent<lineController>();

        OverlayBttn = OverlayGlow.GetComponent<Button>();
    }

    void OnDestroy()
    {
        // Without this, the canvas event would still hold Deselect after the overlay is destroyed.
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }

    // Update is called once per frame
    public void Update()
    {
        // Only one overlay can hold blind focus. FindClosest on another overlay sets
        // FocusedOverlay to that overlay, so here the old owner sees the change on its next frame,
        // drops its marker and goes back to the idle colour; the owner shows the highlighted
        // colour.
        if (Draintool.FocusedOverlay != null && isblindactive)
        {
            if (gameObject != Draintool.FocusedOverlay)
            {
                isblindactive = false;
                Destroy(blindPoint_.gameObject);
                Color newdisabledcolor = OverlayBttn.colors.disabledColor;
                ColorBlock colors = OverlayBttn.colors;
                colors.normalColor = newdisabledcolor;
                OverlayBttn.colors = colors;
            }
            else
            {
                Color highlightedColor = OverlayBttn.colors.highlightedColor;
                ColorBlock colors = OverlayBttn.colors;
                colors.normalColor = highlightedColor;
                OverlayBttn.colors = colors;
            }

        }

        // The marker follows the segment stored by FindClosest, not whichever segment is nearest
        // this frame, so moving past a bend leaves it clamped on the same segment.
        if (isblindactive)
        {
            if (blindPoint_ != null)
            {
                Vector3 p1 = Line.GetPosition(nearestPointIndex1);
                Vector3 p2 = Line.GetPosition(nearestPointIndex2);

                Vector3 direction = (p2 - p1).normalized;

                // Signed distance from p1 to the mouse's foot point on the segment's line:
                // negative before p1, above the segment length past p2.
                float projectDistance = Vector3.Dot(GetMousePosition() - p1, direction);

                float segmentDistance = Vector3.Distance(p1, p2);

                // With offset -5 the clamp range is [5, length - 5], keeping the marker 5 units in
                // from each end, e.g. a 30-unit segment gives 5..25. A segment shorter than 10
                // units keeps it at its middle.
                float offset = -Mathf.Min(5f, segmentDistance / 2f);
                float clampedDistance = Mathf.Clamp(projectDistance, -offset, segmentDistance + offset);

                Vector3 closestPoint = p1 + direction * clampedDistance;
                blindPoint_.transform.position = closestPoint;
                Blindpos = closestPoint;

                // A left release confirms through AddBlind, which also waits for blindready; a
                // right release abandons the connection.
                if (Input.GetMouseButtonUp(0))
                {
                    AddBlind();
                }

                if (Input.GetMouseButtonUp(1))
                {
                    CancelBlind();
                }
            }

            
        }
        else
        {
            // Clears a marker left behind after blind mode ended by another path.
            if (blindPoint_ != null)
            {
                Destroy(blindPoint_);
            }
        }

        if (isSelected)
        {
            if (Input.GetKeyDown(KeyCode.Delete))
            {

                // The hover flag and help texts are cleared before the segment is handed to the
                // lineController for removal.
                PipeHovering = false;
                helperText.ClearHelpTexts();
                

                linecontroller.RemoveLineSegment(gameObject);

            }
        }
        

    }

    /// <summary>
    /// Sets the hover flags here and on the tool, then picks help texts by mode: a connect hint
    /// while drawing a different line, select and properties hints while idle.
    /// </summary>
    public void PipeHover()
    {
        PipeHovering = true;
        Draintool.isoverlayhover = true;

        if (Draintool.Drawing)
        {
            // Hovering the line that is being drawn offers nothing; only another line can be
            // connected to.
            if(Draintool.CurrentLine != Line.gameObject.GetComponent<lineController>())
            {
                cursormanager.AddMode();

                // Moves an existing blind connection onto this overlay. FindClosest claims
                // FocusedOverlay, the flags are cleared, and InitBlindPointFunction then starts
                // blind mode afresh here. The old owner drops its own marker in its next Update.
                if (Draintool.FocusedOverlay != null)
                {
                    if (Draintool.Blind)
                    {
                        Draintool.FocusedOverlay = null;
                        FindClosest();
                        Draintool.Blind = false;
                        isblindactive = false;
                        ghostMHScript.ResetLine();
                        if (blindPoint_.gameObject != null)
                        {
                            Destroy(blindPoint_.gameObject);
                        }
                        InitBlindPointFunction();
                        Debug.Log("Changing focus");
                    }
                }

                // The connect hint is skipped while the tool reports a chamber hover.
                if (!Draintool.ChamberHovering)
                {
                    helperText.AddHelpText(new List<KeyValuePair<Sprite, string>>
                {
                    new KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "[Connect To Line]")
                });
                }
            }
            
        }

        if (!Draintool.Drawing && !Draintool.ChamberHovering)
        {
            helperText.AddHelpText(new List<KeyValuePair<Sprite, string>>
                {
                    new KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "[Select]"),
                    new KeyValuePair<Sprite, string>(helperText.RightMouseButton, "[Properties]")
                });
        }
        

        
    }

   

    /// <summary>
    /// Restores the cursor only in drawing mode. Help texts stay as they are while selected or
    /// drawing, which keeps the Delete hint from Click; otherwise it clears them, or hands them
    /// back to the pen canvas if the pointer is still over it.
    /// </summary>
    public void ExitPipeHover()
    {
        PipeHovering = false;
        Draintool.isoverlayhover = false;

        if (Draintool.Drawing)
        {
            cursormanager.Default();
        }
        if (!isSelected)
        {
            if (!Draintool.Drawing)
            {
                if (!pencanvas.ishovering)
                {
                    helperText.ClearHelpTexts();
                }
                else
                {
                    pencanvas.SetHelpTexts();
                }
            }
        }
       

    }

    /// <summary>
    /// Confirms only when blind mode is active, no chamber is hovered and the 0.3 s delay has
    /// passed. It clears the blind and drawing flags, removes the marker and resets the ghost line.
    /// Then it lets the tool add the blind while Blindpos and the CoreLine and TempOverlay set at
    /// blind start are still in place.
    /// </summary>
    public void AddBlind()
    {
        if (isblindactive)
        {
            if (!Draintool.ChamberHovering)
            {
                if (blindready)
                {
                    isblindactive = false;
                    Draintool.Blind = false;
                    Draintool.Drawing = false;
                    Destroy(blindPoint_.gameObject);
                    ghostMHScript.ResetLine();
                    Draintool.AddBlind();
                    Button BlindBttn = OverlayGlow.GetComponent<Button>();
                    Color newdisabledcolor = BlindBttn.colors.disabledColor;
                    ColorBlock colors = BlindBttn.colors;
                    colors.normalColor = newdisabledcolor;
                    BlindBttn.colors = colors;
                }
            }
        }
    }

    /// <summary>
    /// Cancelling also ends the line currently being drawn, not just the marker, and returns the
    /// cursor and button colour to idle.
    /// </summary>
    public void CancelBlind()
    {
        
        isblindactive = false;
        cursormanager.Default();
        Draintool.EndCurrentLine();
        Draintool.Blind = false;
        Draintool.Drawing = false;

        Color newdisabledcolor = OverlayBttn.colors.disabledColor;
        ColorBlock colors = OverlayBttn.colors;
        colors.normalColor = newdisabledcolor;
        OverlayBttn.colors = colors;

        Destroy(blindPoint_.gameObject);

    }

    public void Click()
    {
        // Selection is set for any mouse button, before the button is checked.
        isSelected = true;

        if (Input.GetMouseButtonDown(0))
        {

            
            helperText.AddHelpText(new List<KeyValuePair<Sprite, string>>
                {
                    new KeyValuePair<Sprite, string>(helperText.DeleteKey, "[Delete]")
                });


            // Rearms the delay so a left release within 0.3 s of this click cannot confirm a blind
            // it just started.
            blindready = false;
            StartCoroutine(WaitForConfirmation());

            if (!isblindactive && !Draintool.ChamberHovering)
            {
                // Blind mode starts only when one line type is on and a different line is being
                // drawn. This pipe's lineController becomes CoreLine and this overlay becomes
                // TempOverlay.
                if (Draintool.FoullineON || Draintool.StormlineON || Draintool.CombinedlineOn)
                {
                    linecontroller = GetComponentInParent<lineController>();

                    if (Draintool.CurrentLine != linecontroller && Draintool.CurrentLine != null)
                    {
                        if (!Draintool.Blind)
                        {
                            FindClosest();

                            Draintool.Blind = true;
                            isblindactive = true;
                            Draintool.CoreLine = gameObject.GetComponentInParent<lineController>();
                            Draintool.TempOverlay = this;

                            helperText.AddHelpText(new List<KeyValuePair<Sprite, string>>
                            {
                                new KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "[Confirm Connection]")
                            });

                        }

                    }
                }
            }

            // When not drawing, the left click opens the toolbar's line prompt for this overlay.
            if (!Draintool.Drawing && !Draintool.ChamberHovering && linecontroller != null)
            {
                toolbar.SetLinePrompt(gameObject);
            }

            // Keeps at most one selected overlay among the children of the same parent; only the
            // flag is cleared, not the sibling's colour.
            foreach (Transform siblingTransform in transform.parent.transform)
            {
                if (siblingTransform.gameObject != gameObject)
                {
                    OverlayLine sibling = siblingTransform.GetComponent<OverlayLine>();

                    // Check if the sibling has the specific component you're checking for
                    if (sibling != null && sibling.isSelected)
                    {
                        sibling.isSelected = false;
                    }
                }
            }

        }

            // When not drawing, a right click claims the pan script's interacting object, opens
            // line properties and paints SelectedColor. Deselect later releases that claim.
            if (Input.GetMouseButtonDown(1))
        {
            
            if(Draintool.Drawing == false)
            {
                FindFirstObjectByType<PanScript>().InteractingObj = gameObject;
                propertiesManager = FindFirstObjectByType<PropertiesManager>();

                if (propertiesManager != null)
                {
                    propertiesManager.InitLineProperties(gameObject);
                    propertiesManager.CurrentOverlay = gameObject;

                    Button glowButton = OverlayGlow.GetComponent<Button>();
                    ColorBlock colors = glowButton.colors;

                    colors.normalColor = SelectedColor;

                    glowButton.colors = colors;
                }
            }

            
        }
    }

    /// <summary>
    /// The colour reset runs after the destroyed-object check; the rest is skipped when this
    /// overlay was not selected.
    /// </summary>
    public void Deselect()
    {
        // Unity's overloaded == makes this true once the object is destroyed.
        if (this == null)
            return;

        ColorBlock colors = OverlayBttn.colors;

        colors.normalColor = DisabledColor;

        OverlayBttn.colors = colors;

        if (isSelected == false)
        {
            return;
        }
        else
        {
            isSelected = false;
            // The pan claim is released only if it still points at this overlay, so a claim taken
            // by another object is kept.
            PanScript panscript = FindFirstObjectByType<PanScript>();
            
            if(panscript != null)
            {
                if(panscript.InteractingObj == gameObject)
                {
                    panscript.InteractingObj = null;
                }
            }

            if (!pencanvas.ishovering)
            {
                helperText.ClearHelpTexts();
            }
            else
            {
                pencanvas.SetHelpTexts();
            }
        }
       

        
    }

    /// <summary>
    /// Chooses the segment nearest the mouse and places a new marker at the clamped foot point,
    /// from 0 to the segment length with no end inset, unlike Update. It stores the segment's
    /// endpoint indices and claims FocusedOverlay. Example: points (0,0), (10,0), (10,10) and mouse
    /// (12,4) give distances 4.47 and 2, so segment 1 wins and the indices become 1 and 2.
    /// </summary>
    public void FindClosest()
    {
        // Destroy existing blind point if it exists
        if (blindPoint_ != null)
        {
            Destroy(blindPoint_);
        }

        // Instantiate a new blind point at the mouse position
        blindPoint_ = Instantiate(BlindPoint_Prefab, GetMousePosition(), Quaternion.identity, Draintool.dotparent.transform);
        Draintool.FocusedOverlay = gameObject;

        

        // Find the nearest line segment
        float minDistance = float.MaxValue;
        int nearestSegmentIndex = 0;

        for (int i = 0; i < Line.positionCount - 1; i++)
        {
            Vector3 linePoint1 = Line.GetPosition(i);
            Vector3 linePoint2 = Line.GetPosition(i + 1);

            float distance = DistanceToLineSegment(GetMousePosition(), linePoint1, linePoint2);

            // Strict less-than, so a tie keeps the earlier segment.
            if (distance < minDistance)
            {
                minDistance = distance;
                nearestSegmentIndex = i;
            }
        }

        // Get the positions of the nearest segment
        Vector3 segmentStart = Line.GetPosition(nearestSegmentIndex);
        Vector3 segmentEnd = Line.GetPosition(nearestSegmentIndex + 1);

        // Calculate the direction of the segment
        Vector3 direction = (segmentEnd - segmentStart).normalized;

        // Find the projection of the mouse position onto the segment
        float projectDistance = Vector3.Dot(GetMousePosition() - segmentStart, direction);

        // Calculate the length of the segment
        float segmentDistance = Vector3.Distance(segmentStart, segmentEnd);

        // Clamp the projection distance to ensure blindPoint_ stays within the segment bounds
        float clampedDistance = Mathf.Clamp(projectDistance, 0f, segmentDistance);

        // Calculate the closest point on the segment
        Vector3 closestPoint = segmentStart + direction * clampedDistance;

        blindPoint_.transform.position = closestPoint;
        Blindpos = closestPoint;

        // Store indices for further modification
        nearestPointIndex1 = nearestSegmentIndex;
        nearestPointIndex2 = nearestSegmentIndex + 1;
    }

    /// <summary>
    /// Changes the button colour only; selection and blind state are untouched.
    /// </summary>
    public void SetHighlighted()
    {
        ColorBlock colors = OverlayBttn.colors;

        colors.normalColor = SelectedColor;

        OverlayBttn.colors = colors;
    }

    public void Unhighlight()
    {
        ColorBlock colors = OverlayBttn.colors;

        colors.normalColor = DisabledColor;

        OverlayBttn.colors = colors;
    }
    /// <summary>
    /// Zeroing z keeps the marker and every distance on the z = 0 plane, whatever depth
    /// ScreenToWorldPoint returns.
    /// </summary>
    private Vector3 GetMousePosition()
    {
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePosition.z = 0.0f;
        return mousePosition;
    }

    /// <summary>
    /// Each call starts its own coroutine, so one from an earlier click that is still running can
    /// set blindready before the newest 0.3 s is over.
    /// </summary>
    IEnumerator WaitForConfirmation()
    {
        yield return new WaitForSeconds(0.3f); // Wait for 0.3 seconds
        blindready = true;
        
    }

    bool blindready = false;

    /// <summary>
    /// Distance from a point to the closest point of a segment: an end point when the projection
    /// falls outside, the foot point otherwise. A zero-length segment divides by zero, which yields
    /// NaN. NaN fails every comparison, so such a segment never wins in FindClosest.
    /// </summary>
    private float DistanceToLineSegment(Vector3 point, Vector3 linePoint1, Vector3 linePoint2)
    {
        Vector3 lineDirection = linePoint2 - linePoint1;
        float lineLength = lineDirection.magnitude;

        // Normalize the line direction
        Vector3 normalizedLineDirection = lineDirection / lineLength;

        // Project the point onto the line segment
        float projectDistance = Vector3.Dot(point - linePoint1, normalizedLineDirection);

        // Check if the projected point is within the line segment
        if (projectDistance <= 0)
        {
            return Vector3.Distance(point, linePoint1);
        }
        else if (projectDistance >= lineLength)
        {
            return Vector3.Distance(point, linePoint2);
        }
        else
        {
            // Calculate the closest point on the line segment
            Vector3 closestPoint = linePoint1 + projectDistance * normalizedLineDirection;

            // Return the distance from the point to the closest point on the line segment
            return Vector3.Distance(point, closestPoint);
        }
    }

    /// <summary>
    /// Forwards to the ReferenceScript on BindedRef or one of its children; does nothing while
    /// BindedRef is unset.
    /// </summary>
    public void UpdateBindedRefOverlay()
    {
        if(BindedRef != null)
        {
            BindedRef.GetComponentInChildren<ReferenceScript>().UpdateOverlay();
        }
    }

    int nearestPointIndex1 = 0;
    int nearestPointIndex2 = 0;

    /// <summary>
    /// The same blind start as Click's left-button branch, without the help texts or selection
    /// changes; PipeHover uses it to refocus blind mode.
    /// </summary>
    private void InitBlindPointFunction()
    {
        blindready = false;
        StartCoroutine(WaitForConfirmation());

        if (!isblindactive && !Draintool.ChamberHovering)
        {
            if (Draintool.FoullineON || Draintool.StormlineON || Draintool.CombinedlineOn)
            {
                linecontroller = GetComponentInParent<lineController>();

                if (Draintool.CurrentLine != linecontroller && Draintool.CurrentLine != null)
                {
                    Debug.Log("blind : True");
                    if (!Draintool.Blind)
                    {
                        FindClosest();

                        Draintool.Blind = true;
                        isblindactive = true;
                        Draintool.CoreLine = gameObject.GetComponentInParent<lineController>();
                        Draintool.TempOverlay = this;
                    }

                }
            }
        }
    }
}
