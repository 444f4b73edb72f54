/*
 * Keeps one drawn drainage pipe run as an ordered list of chambers and redraws its LineRenderer
 * from that list in every LateUpdate, routing through attach points on special chamber styles.
 * Addpoint appends chambers while drawing and copies the DrainageTool mode flags (foul, storm,
 * combined, drain, blind, branch) onto the chamber and the line. Addblind joins a new run into the
 * middle of DrainageTool.CoreLine by inserting the chamber into the core segment it lies on, then
 * destroys this controller. RemoveLineSegment splits the run at an overlay and passes the later
 * chambers to DrainageTool.CreateLineAfterDot. Arrow and overlay children are refreshed by delayed
 * coroutines after each change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;


public class lineController : MonoBehaviour
{
    [Header("")]
    public Transform ReferenceParent;


    /// <summary>
    /// Found in Awake. It supplies the drawing mode flags and the shared PreviousDot, currentDot,
    /// TempLineController and CoreLine state that this class reads and writes.
    /// </summary>
    private DrainageTool DrainageTool;
    private LineRenderer lr;

    /// <summary>
    /// The chambers of this run in drawing order. LateUpdate draws them in this order and removes
    /// entries whose objects have been destroyed.
    /// </summary>
    [Header("Dots")]
    public List<ChamberProperties> dots;
    public string LineType;
    public bool Foul;
    public bool Storm;
    public bool Combined;
    [HideInInspector] public GameObject selecteddot;
    [HideInInspector] public GameObject OldDot;

    [Header("Line Overlays")]
    public ArrowLineRenderer arrowlinerenderer;
    public AddOverlayToLineRenderer AddOverlaysScript;

    [Header("Line Renderer")]
    public LineRenderer ThisLineRenderer;
    [Header("Blind Point Positions")]
    public List<Vector3> BlindPointPositions = new List<Vector3>();


    [HideInInspector] public Button lastdotbutton;
    private GhostMH ghostmh;
    [Header("")]
    public ActionManager actionmanager;

    [HideInInspector] public bool BlindActive;


    [Header("Line Mat Type")]
    public bool isDefault = true;

    [Header("Destroyed Chamber")]
    public GameObject DestroyedDot;

    /// <summary>
    /// The two chambers of the segment found by the most recent segment search in Addblind,
    /// RemoveLineSegment or FindNearByDotsByPoint.
    /// </summary>
    [HideInInspector] public GameObject dot1, dot2;
    /// <summary>
    /// Counts the chambers added through Addpoint, and names the line object.
    /// </summary>
    private int Lineindex;
    public bool blindline;

    public bool isbranched;
    public bool isgullyline;
    public bool isDrainLine;

    public bool isDashed;
    public bool isDotted;
    public bool isDashDot;

    [Header("")]
    public bool isDownStream;

    public int totaldots;



    public void Awake()
    {
     

        // The renderer starts empty. Nothing is drawn until LateUpdate has at least two chambers
        // to draw.
        lr = GetComponent<LineRenderer>();
        lr.positionCount = 0;
        dots = new List<ChamberProperties>();

        DrainageTool = FindFirstObjectByType<DrainageTool>();
        ghostmh = FindFirstObjectByType<GhostMH>();

        actionmanager = FindFirstObjectByType<ActionManager>();

        isDefault = true;

        
    }
    void Start()
    {
        arrowlinerenderer = gameObject.GetComponentInChildren<ArrowLineRenderer>();
        AddOverlaysScript = gameObject.GetComponentInChildren<AddOverlayToLineRenderer>();
    }

    public void Addpoint(ChamberProperties dot)
    {

        // The new chamber becomes the tool's previous and current chamber, so the next pipe drawn
        // starts from it.
        OldDot = dot.gameObject;
        DrainageTool.PreviousDot = dot.gameObject;
        DrainageTool.currentDot = dot.gameObject;


        // Lineindex is raised only at the end of this method, so the name uses the count before
        // this chamber. Adding the third chamber names the line "line:2".
        gameObject.name = "line:" + Lineindex.ToString();
        
        // The index is the chamber's position in dots, because dots.Count is read before the Add
        // below. The first chamber gets 0.
        dot.index = dots.Count;
        dot.SetLine(this);
         dot.name = dot.index.ToString();

        // A single chamber has no segment. The child overlay scripts are fetched again here
        // because Start may not have run yet on a line created in the same frame.
        if (dot.index > 0)
        {
            arrowlinerenderer = gameObject.GetComponentInChildren<ArrowLineRenderer>();
            AddOverlaysScript = gameObject.GetComponentInChildren<AddOverlayToLineRenderer>();

            StartCoroutine(UpdateOverlays());
        }




        //manhole creation from line var
        if (DrainageTool.FoullineON || DrainageTool.StormlineON || DrainageTool.Blind || DrainageTool.CombinedlineOn || DrainageTool.Branch)
        {
            // These mode checks are independent. With both foul and storm on, chamber 0 is named
            // "FW0" and then "SWFW0", and the later storm block leaves Storm true and Foul false.
            if (DrainageTool.FoullineON)
            {
                dot.gameObject.name = "FW" + dot.gameObject.name;

                dot.ChamberFoul = true;
                Foul = true;
                Storm = false;
                Combined = false;            

            }
            if (DrainageTool.StormlineON)
            {
                dot.gameObject.name = "SW" + dot.gameObject.name;

                dot.ChamberStorm = true;
                Foul = false;
                Storm = true;
                Combined = false;
            }
            if (DrainageTool.CombinedlineOn)
            {
                dot.gameObject.name = "Combined" + dot.gameObject.name;
                dot.ChamberCombined = true;
                Foul = false;
                Storm = false;
                Combined = true;
            }

            // Drain mode marks storm on the chamber and the line without clearing Foul or
            // Combined.
            if (DrainageTool.isDrain)
            {
                dot.ChamberStorm = true;
                Storm = true;
            }

            if (DrainageTool.Blind)
            {
                dot.gameObject.name = "B-"+ dot.gameObject.name;
            }

            // BranchMode is consumed by the first chamber added in branch mode. Arrows are
            // flipped so they point toward the run being joined. This needs arrowlinerenderer,
            // which is only set when Start has run or when the chamber index is above 0.
            if (DrainageTool.BranchMode)
            {
                isbranched = true;

                DrainageTool.BranchMode = false;

                arrowlinerenderer.flipDirection= true;
                
            }
        } 

        // This only grows the count. LateUpdate sets the real count from the chambers each frame.
        lr.positionCount +=1;

       

        Lineindex +=1;

        dots.Add(dot);


        DrainageTool.Drawing = true;

        // GhostMH is looked up again on each call rather than taken from the value cached in
        // Awake.
        ghostmh = FindFirstObjectByType<GhostMH>();
        ghostmh.LastDot = dot.gameObject;
    }

    /// <summary>
    /// Adds a blind junction point. When this controller has no chambers yet, the point is spliced
    /// into the core line's segment under it. In every case it is appended here, and this
    /// controller is destroyed.
    /// </summary>
    public void Addblind(ChamberProperties blindpoint)
    {
        // OldDot keeps its previous value when the tool has no previous chamber.
        if (DrainageTool.PreviousDot != null)
        {
            OldDot = DrainageTool.PreviousDot.gameObject;
        }

        blindpoint.index = dots.Count;

        blindpoint.SetLine(this);
        blindpoint.name = blindpoint.index.ToString();

       

        // Index 0 means this controller had no chambers, so the point starts a branch off the core
        // line.
        if (blindpoint.index < 1)
        { 
            DrainageTool.EndCurrentLine();

            if(OldDot != null)
            {
                // The chamber the branch came from goes first in this controller's list.
                dots.Add(OldDot.GetComponent<ChamberProperties>());

            }
            else
            {
                OldDot = DrainageTool.PreviousDot;
            }

            
                     
            blindpoint.gameObject.name = "BlindPoint";

            lineController tempLineController = DrainageTool.TempLineController;
            // Addpoint gives the point the temporary line's index, sets it on that line and
            // applies the mode flags. Branch mode is consumed there whenever any drawing mode is
            // on.
            tempLineController.Addpoint(blindpoint);

            // This runs only when Addpoint above left BranchMode set, which happens when no
            // drawing mode flag was on. The overlays are rebuilt so the flipped arrows show at
            // once.
            if (DrainageTool.BranchMode)
            {
                tempLineController.arrowlinerenderer.flipDirection = true;

                tempLineController.RebuildOverlays();

                DrainageTool.BranchMode = false;
            }
           

            lineController coreLine = DrainageTool.CoreLine;

            // A temporary run that is not marked downstream is flagged as a blind line.
            if (!tempLineController.GetComponent<lineController>().isDownStream)
            {
                tempLineController.GetComponent<lineController>().blindline = true;
            }
                  

            // lets split the lineControllerCore and create some new segments.
            // Boxes of pipes that meet at a corner overlap: the pipe the point lies on wins.
            float nearest = float.MaxValue;
            // Each consecutive pair of core chambers is one pipe. The last pair that passes the
            // box test with the smallest detour wins.
            for (int i = 0; i < coreLine.dots.Count - 1; i++)
            {
                if (IsPositionBetweenDots(blindpoint.transform.position, coreLine.dots[i], coreLine.dots[i + 1]) && Detour(blindpoint.transform.position, coreLine.dots[i], coreLine.dots[i + 1]) < nearest)
                {
                    nearest = Detour(blindpoint.transform.position, coreLine.dots[i], coreLine.dots[i + 1]);
                    dot1 = coreLine.dots[i].gameObject;
                    dot2 = coreLine.dots[i + 1].gameObject;
                }
            }

            // At this point we are at the blindpoint position and the dots.
            // Rebuild the line renderer

            if (dot1 == null || dot2 == null)
            {
                Debug.LogError("Unable to find valid dot1 or dot2 for blindpoint connection in lineController.");
                return;
            }


            // The point goes in just before dot2. With core chambers [A, B, C] and the point on
            // B–C, dot2 is C at index 2, so the list becomes [A, B, P, C].
            coreLine.dots.Insert(coreLine.dots.IndexOf(dot2.GetComponent<ChamberProperties>()), blindpoint);

            

            // One more chamber means one more renderer position. The overlays are rebuilt for the
            // new segment split.
            coreLine.lr.positionCount += 1;
            coreLine.RebuildOverlays();

            // The line the point was last set on is added to the point's line list once.
            // Duplicates are skipped.
            if (!blindpoint.LineControllers.Contains(blindpoint.line))
            {
                blindpoint.LineControllers.Add(blindpoint.line);
                Debug.Log("Added LC!");
            }

            // After this the point's line is the core line. The other line stays reachable through
            // LineControllers.
            blindpoint.line = coreLine;
            

         

            lr.positionCount += 1;
        }
                


        // Together with the increment above, the count rises by two on a first call, matching the
        // OldDot plus point pair in dots.
        lr.positionCount += 1;

        dots.Add(blindpoint);

        OldDot = blindpoint.gameObject;

        //Destroy the Live Line RENDERER
        Destroy(gameObject);
    }

    /// <summary>
    /// This is an axis-aligned box test on x and y, widened by tolerance on each side. For chambers
    /// at (0,0) and (4,2), (2,1) passes and (5,1) fails. A horizontal pipe's box is only 2 ×
    /// tolerance tall.
    /// </summary>
    public bool IsPositionBetweenDots(Vector2 position, ChamberProperties dot1, ChamberProperties dot2, float tolerance = 0.001f)
    {
        Vector2 min = new Vector2(Mathf.Min(dot1.transform.position.x, dot2.transform.position.x), Mathf.Min(dot1.transform.position.y, dot2.transform.position.y));
        Vector2 max = new Vector2(Mathf.Max(dot1.transform.position.x, dot2.transform.position.x), Mathf.Max(dot1.transform.position.y, dot2.transform.position.y));

        return position.x >= min.x - tolerance && position.x <= max.x + tolerance &&
               position.y >= min.y - tolerance && position.y <= max.y + tolerance;
    }

    /// <summary>
    /// How much longer the way from dot1 to dot2 is through the position than straight: 0 on the
    /// pipe, so of the pipes whose boxes hold a position the one with the least is the one it is on.
    /// </summary>
    public float Detour(Vector2 position, ChamberProperties dot1, ChamberProperties dot2)
    {
        // For a pipe from (0,0) to (4,0), a point at (2,0) gives 2 + 2 − 4 = 0, and a point at
        // (2,1) gives about 2.24 + 2.24 − 4 ≈ 0.47.
        return Vector2.Distance(position, dot1.transform.position) + Vector2.Distance(position, dot2.transform.position) - Vector2.Distance(dot1.transform.position, dot2.transform.position);
    }

    /// <summary>
    /// This colours the renderer found in Awake at both ends, so the whole line is one colour.
    /// </summary>
    public void SetColor(Color color)
    {
        lr.startColor = color;
        lr.endColor = color;
    }
    /// <summary>
    /// This rebuilds every renderer position from the chambers each frame, after they may have
    /// moved. index is the next position to write.
    /// </summary>
    public void LateUpdate()
    {
        if (dots.Count >= 2)
        {

            if (gameObject == null || lr == null)
            {
                return;
            }

            // Each write sets positionCount to index + 1. Once anything is written, the renderer
            // holds exactly this frame's positions, and positions left from earlier frames are
            // dropped.
            int index = 0;
            
            for (int i = 0; i < dots.Count; i++)
            {


                if (dots[i] != null)
                {
                    Vector3 position = dots[i].transform.position;
                    // z is flattened to 0 so all positions lie in one plane, matching the 2D tests
                    // above.
                    position.z = 0f;

                    // Special chambers are drawn through their attach points instead of, or as
                    // well as, their centre.
                    if (dots[i].HydroBrake_Style || dots[i].Interceptor_Style || dots[i].SepticTank_Style || dots[i].Soakaway_Style || dots[i].FIC_Rect_Style || dots[i].SIC_Rect_Style) // Is dot a Hydrobrake
                    {
                        // For septic tanks and soakaways only AttachPointA is drawn, and only
                        // while it is active. The chamber centre is never added.
                        if (dots[i].SepticTank_Style || dots[i].Soakaway_Style)
                        {
                            if (dots[i].AttachPointA != null)
                            {
                                if (dots[i].AttachPointA.activeSelf)
                                {
                                    if (lr == null || gameObject == null || dots[i] == null) // IS PROPER LINE (FW-001-002 ect).
                                    {
                                        return;
                                    }

                                    lr.positionCount = index + 1;
                                    Vector3 attachPositionA = dots[i].AttachPointA.transform.position;
                                    attachPositionA.z = 0f;

                                   
                                    lr.SetPosition(index, attachPositionA);
                                    index++;
                                }

                            }
                        }
                        else
                        {

                            // Chambers marked as point A or point B add nothing to this line.
                            if (!dots[i].isPointA && !dots[i].isPointB)
                            {
                                // Because at least two chambers are present, the first and last
                                // entries are different objects. First and last get one attach
                                // point, and middle chambers get both.
                                if (dots[i] == dots[dots.Count - 1] || dots[i] == dots[0]) // Is last or first in list
                                {
                                    if (dots[i] == dots[0]) // Is First
                                    {
                                      

                                        if (lr == null)
                                        {
                                            return;
                                        }

                                        // The run leaves its first chamber from the centre out
                                        // through AttachPointB.
                                        AddPosition(lr, ref index, position);



                                        if (dots[i].AttachPointB != null)
                                        {
                                            if (lr == null || gameObject == null || dots[i] == null) // IS PROPER LINE (FW-001-002 ect).
                                            {
                                                return;
                                            }

                                            Vector3 attachPointB = dots[i].AttachPointB.transform.position;
                                            attachPointB.z = 0f;

                                            
                                            // The attach point is skipped when another line at
                                            // this chamber already draws it.
                                            AddPositionIfNotUsed(lr, ref index, attachPointB, dots[i]);
                                            

                                        }

                                    }
                                    else // Is last
                                    {
                                       // The run enters its last chamber at an attach point and
                                       // ends at the centre.
                                       GameObject attachPoint = dots[i].AttachPointA;

                                       // When this line is not branched but the chamber belongs to
                                       // a branched line, this line arrives at AttachPointB
                                       // instead.
                                       if(!isbranched && dots[i].line.isbranched)
                                        {
                                            attachPoint = dots[i].AttachPointB;
                                        }


                                        if (attachPoint != null)
                                        {
                                            if (lr == null || gameObject == null || dots[i] == null) // IS PROPER LINE (FW-001-002 ect).
                                            {
                                                return;
                                            }

                                            Vector3 attachPosition = attachPoint.transform.position;
                                            attachPosition.z = 0;

                                            AddPositionIfNotUsed(lr, ref index, attachPosition, dots[i]);
                                           
                                            
                                        }

                                        if (lr == null)
                                        {
                                            return;
                                        }

                                        AddPosition(lr, ref index, position);

                                      
                                    }
                                }
                                else // Dot is in the middle, can have both AttachPoints.
                                {

                                    // In a middle chamber the path runs in at AttachPointA,
                                    // through the centre and out at AttachPointB. With both attach
                                    // points present, that is three positions.
                                    if (dots[i].AttachPointA != null) // Dot has AttachPointA
                                    {

                                        if (lr == null || gameObject == null || dots[i] == null) // IS PROPER LINE (FW-001-002 ect).
                                        {
                                            return;
                                        }

                                        

                                        Vector3 attachPointA = dots[i].AttachPointA.transform.position;
                                        attachPointA.z = 0;

                                        AddPosition(lr, ref index, attachPointA);


                                    }

                                    if (lr == null)
                                    {
                                        return;
                                    }

                                    

                                    AddPosition(lr, ref index, position);

                                    if (dots[i].AttachPointB != null) // Dot has AttachPointB
                                    {

                                        if (lr == null || gameObject == null || dots[i] == null) // IS PROPER LINE (FW-001-002 ect).
                                        {
                                            return;
                                        }

                                       

                                        Vector3 attachPointB = dots[i].AttachPointB.transform.position;
                                        attachPointB.z = 0;

                                        AddPosition(lr, ref index, attachPointB);

                                    }



                                }

                            }


                        }


                    }
                    else // Not a Hydrobrake etc.
                    {

                        
                        // Ordinary chambers add one position at their centre.
                        if (lr == null || gameObject == null || dots[i] == null) // IS PROPER LINE (FW-001-002 ect).
                        {
                            return;
                        }

                        

                        lr.positionCount = index + 1;
                        lr.SetPosition(index, position);
                        index++;
                    }

                }
                else // Dot has been Deleted.
                {
                  
                    // Removing during the loop shifts later dots down, so i is stepped back for
                    // the next dot to be drawn this frame.
                    dots.Remove(dots[i]);

                    i--;

                    
                }

            }
           
        }


    }

    /// <summary>
    /// Adds the position unless a renderer of another line at this chamber already holds the same
    /// point. This keeps an attach point shared by lines from being drawn twice.
    /// </summary>
    private void AddPositionIfNotUsed(LineRenderer lr, ref int index, Vector3 position, ChamberProperties dot)
    {
        if (lr == null || gameObject == null) // IS PROPER LINE (FW-001-002 ect).
        {
            return;
        }

        bool used = false;
        

        // The other lines' positions may come from this frame or the previous one, depending on
        // which LateUpdate ran first.
        foreach (lineController controller in dot.LineControllers)
        {
           
            if (controller.lr != lr)
            {
                for (int j = 0; j < controller.lr.positionCount; j++)
                {
                    // Unity's Vector3 == treats nearly equal vectors as equal, so tiny float
                    // differences still count as used.
                    if (controller.lr.GetPosition(j) == position)
                    {
                        used = true;
                        break;
                    }
                }
            }
            if (used) break;
        }

        if (!used)
        {
            lr.positionCount = index + 1;
            lr.SetPosition(index, position);
            index++;
        }
    }

        /// <summary>
        /// This grows the renderer by one, writes at index, and advances index for the next write.
        /// </summary>
        private void AddPosition(LineRenderer lr, ref int index, Vector3 position)
        {
            lr.positionCount = index + 1;
            lr.SetPosition(index, position);
            index++;
        }

    /// <summary>
    /// The short waits let the renderer positions settle in LateUpdate before the arrows and then
    /// the overlays are rebuilt from them.
    /// </summary>
    IEnumerator UpdateOverlays()
    {
      

        yield return new WaitForSeconds(0.1f);

        arrowlinerenderer.UpdateArrows();

        yield return new WaitForSeconds(0.1f);
        AddOverlaysScript.UpdateOverlays();

    }

    /// <summary>
    /// The flags are checked in order, so a later true flag overrides: Combined beats Storm, which
    /// beats Foul. LineType is left unchanged when none is set.
    /// </summary>
    public void GetLineType()
    {


        if (Foul)
        {
            LineType = "Foul";
        }
        if (Storm)
        {
            LineType = "Storm";
        }
        if (Combined)
        {
            LineType = "Combined";
        }

        

    }


    /// <summary>
    /// Logs and does nothing if either child overlay script is missing. Otherwise it clears and
    /// redraws them through Rebuild.
    /// </summary>
    public void RebuildOverlays()
    {
        if (AddOverlaysScript == null)
        {
            Debug.LogError("AddOverlaysScript is not assigned.");
            return;
        }

        if (arrowlinerenderer == null)
        {
            Debug.LogError("arrowlinerenderer is not assigned.");
            return;
        }

        StartCoroutine(Rebuild());      
    }

    IEnumerator Rebuild()
    {
        if (AddOverlaysScript == null)
        {
            Debug.LogError("AddOverlaysScript is not assigned.");
            yield break;
        }

        if (arrowlinerenderer == null)
        {
            Debug.LogError("arrowlinerenderer is not assigned.");
            yield break;
        }

        // Old overlays are cleared at once. The redraw waits 0.2 s so the positions rebuilt in
        // LateUpdate are in place first.
        AddOverlaysScript.Clear();
        arrowlinerenderer.ClearArrows();

        yield return new WaitForSeconds(0.2f);

        arrowlinerenderer.UpdateArrows();
        AddOverlaysScript.UpdateOverlays();
    }



    /// <summary>
    /// Returns six hex digits with no leading '#'. A pure red start colour gives "FF0000".
    /// </summary>
    public string GetLineColorAsHEX()
    {
          return ColorUtility.ToHtmlStringRGB(ThisLineRenderer.startColor);
    }


    /// <summary>
    /// Removes the pipe under the overlay. Chambers up to dot1 stay on this line, and dot2 onward
    /// become a new line if at least two remain. This line is destroyed when one chamber or fewer
    /// is left.
    /// </summary>
    public void RemoveLineSegment(GameObject overlay)
    {
        bool LastDot = false;

        // Of the pipes whose boxes hold the overlay, the one it lies on.
        float nearest = float.MaxValue;
        for (int i = 0; i < dots.Count - 1; i++)
        {
            if (IsPositionBetweenDots(overlay.transform.position, dots[i], dots[i + 1]) && Detour(overlay.transform.position, dots[i], dots[i + 1]) < nearest)
            {
                nearest = Detour(overlay.transform.position, dots[i], dots[i + 1]);
                dot1 = dots[i].gameObject;
                dot2 = dots[i + 1].gameObject;
            }
        }
        if (dot1 == null || dot2 == null)
        {
            Debug.LogError("Unable to find valid dot1 or dot2 for blindpoint connection in lineController.");
            return;
        }

        Debug.Log("Removing Line Between: " + dot1.gameObject.name + " : " + dot2.gameObject.name);

        ////SPLIT LINE HERE!

        ChamberProperties DotA = dot1.GetComponent<ChamberProperties>();
        ChamberProperties DotB = dot2.GetComponent<ChamberProperties>();

        // This records in foundreferences the references of every segment as the line stood before
        // the split.
        FindAllReferencesBetweenDots();

        int index = dots.IndexOf(dot1.GetComponent<ChamberProperties>());

        // With dots [A, B, C, D] and the overlay on B–C, index is 1, AfterDots is [C, D] and this
        // line keeps [A, B].
        List<ChamberProperties> AfterDots = dots.GetRange(index + 1, dots.Count - index - 1);

        dots.RemoveRange(index + 1, dots.Count - index - 1);

        //This checks for the last line
        if (dots.Count <= 1)
        {
            Debug.Log("Only one dot left. Deleting the line.");
            ThisLineRenderer.positionCount = 0;
            LastDot = true;
        }

        // Positions are written from chamber centres only. LateUpdate replaces them with the
        // attach-point routing on the next frame.
        ThisLineRenderer.positionCount = dots.Count;

        if (dots.Count > 1)
        {
            for (int i = 0; i < dots.Count; i++)
            {
                Vector3 position = dots[i].transform.position;
                position.z = 0f;
                ThisLineRenderer.SetPosition(i, position);
            }
        }
        RebuildOverlays();

        // With the overlay on A–B of [A, B], AfterDots is [B] alone, so no new line is made, and
        // this line is left with [A] and deleted.
        if (AfterDots.Count > 1)
        {
            Debug.Log("Creating New Line For AfterDots!");
            DrainageTool.CreateLineAfterDot(AfterDots, this);
        }
        else
        {
            Debug.Log("AfterDots is less than or equal to 1!");
        }

        // The line is unlinked from both end chambers before it is destroyed, so they no longer
        // list it.
        if (LastDot)
        {
            // Remove this from the Chamber
            if (DotA.LineControllers.Contains(this))
            {
                DotA.LineControllers.Remove(this);
            }

            if (DotB.LineControllers.Contains(this))
            {
                DotB.LineControllers.Remove(this);
            }


            Destroy(this.gameObject);
        }
        else
        {
             // The cleanup waits one second, after the 0.2 s Rebuild has redrawn the overlays.
             StartCoroutine(CleanUpOverlays());
        }




    }


    
    /// <summary>
    /// After one second, the overlay script's CleanUp is run on the shortened line.
    /// </summary>
    IEnumerator CleanUpOverlays()
    {
        yield return new WaitForSeconds(1);

        AddOverlaysScript.CleanUp();

    }


    /// <summary>
    /// Finds the pipe the point lies on, using the same box and detour test. It returns its start
    /// chamber for dotNum 0, its end chamber for dotNum 1, and null for any other number.
    /// </summary>
    public GameObject FindNearByDotsByPoint(GameObject point, int dotNum)
    {

        // Of the pipes whose boxes hold the point, the one it lies on.
        float nearest = float.MaxValue;
        for (int i = 0; i < dots.Count - 1; i++)
        {
            if (IsPositionBetweenDots(point.transform.position, dots[i], dots[i + 1]) && Detour(point.transform.position, dots[i], dots[i + 1]) < nearest)
            {
                nearest = Detour(point.transform.position, dots[i], dots[i + 1]);
                dot1 = dots[i].gameObject;
                dot2 = dots[i + 1].gameObject;
            }
        }
        if (dot1 == null && dot2 == null)
        {
            return null;
        }

        if(dotNum == 0)
        {
            return dot1;
        }
        else if(dotNum == 1)
        {
            return dot2;
        }

      



        return null;
    }

    /// <summary>
    /// This returns the first child of ReferenceParent whose ReferenceScript links Dot1 to Dot2 in
    /// that order. Swapped arguments do not match.
    /// </summary>
    public GameObject FindReferenceBetweenDots(GameObject Dot1, GameObject Dot2)
    {
        foreach (Transform child in ReferenceParent.transform)
        {


            GameObject CurrentReference = child.gameObject;

            ReferenceScript refScript = CurrentReference.GetComponent<ReferenceScript>();

            if (refScript != null)
            {
                if (refScript.dot1 == Dot1 && refScript.dot2 == Dot2)
                {
                    return CurrentReference;
                }
            }
            else
            {
                Debug.LogWarning("Refscript is Null for " + CurrentReference.name);
            }
        }

        Debug.LogWarning("Unable to find Reference From dots");

        return null;
    }


    public List<ReferenceScript> foundreferences = new List<ReferenceScript>();
    /// <summary>
    /// Collects the references of each consecutive chamber pair, in line order. Each pair is
    /// checked against every child, so the cost is the number of pairs times the number of
    /// children.
    /// </summary>
    public List<ReferenceScript> FindAllReferencesBetweenDots()
    {
        // Clear empties the list returned by the previous call, because that list is the one
        // stored in this field.
        foundreferences.Clear();
        List<ReferenceScript> AllFoundReferencesBetweenDots = new List<ReferenceScript>();

        // Iterate through consecutive pairs of dots
        for (int i = 0; i < dots.Count - 1; i++)
        {
            ChamberProperties dot1Properties = dots[i];
            ChamberProperties dot2Properties = dots[i + 1];

            // Iterate through all references
            foreach (Transform child in ReferenceParent.transform)
            {


                GameObject CurrentReference = child.gameObject;
                ReferenceScript refScript = CurrentReference.GetComponent<ReferenceScript>();

                if (refScript != null)
                {
                    // Check if the reference's dots match the current pair of dots
                    if (refScript.dot1 == dot1Properties.gameObject && refScript.dot2 == dot2Properties.gameObject)
                    {

                        AllFoundReferencesBetweenDots.Add(refScript);

                       
                    }
                }
                else
                {
                    Debug.LogWarning("Refscript is Null for " + CurrentReference.name);
                }
            }
        }

        // The field now holds the same list that is returned to the caller.
        foundreferences = AllFoundReferencesBetweenDots;
        Debug.Log("Found References: " + foundreferences.Count.ToString());



        return AllFoundReferencesBetweenDots;
    }

    /// <summary>
    /// The flags are checked in order, so the last true one wins: DashDot over Dotted over Dashed
    /// over Default.
    /// </summary>
    public string GetLineStyleType()
    {
       string LineStyle = "";

        if (isDefault)
        {
            LineStyle = "Default";
        }
        if (isDashed)
        {
            LineStyle = "DashedLine";
        }
        if (isDotted)
        {
            LineStyle = "DottedLine";
        }
        if (isDashDot)
        {
            LineStyle = "DashDotLine";
        }

        return LineStyle;
    }


        /// <summary>
        /// Sets the style flag named by linetype on this controller, then has the line-type script
        /// apply it to lc. Other style flags keep their values, so GetLineStyleType reports the
        /// highest one set.
        /// </summary>
        public void SetLineTypeByString(string linetype, lineController lc)
        {
            PropertiesManager propertiesmanager = FindFirstObjectByType<PropertiesManager>();
            if (propertiesmanager == null)
            {
                Debug.LogWarning("Unable to find script");
            }
            if (linetype != string.Empty)
            {

                // Nothing changes without a PropertiesManager or a target line.
                if (propertiesmanager != null && lc != null)
                {
                    if (linetype == "Default")
                    {
                        isDefault = true;
                        propertiesmanager.linetypescript.GetLineType(lc);
                    }
                    if (linetype == "DashedLine")
                    {
                        isDashed = true;
                        propertiesmanager.linetypescript.GetLineType(lc);

                    }
                    if (linetype == "DottedLine")
                    {
                        isDotted = true;
                        propertiesmanager.linetypescript.GetLineType(lc);
                    }
                    if (linetype == "DashDotLine")
                    {
                        isDashDot = true;
                        propertiesmanager.linetypescript.GetLineType(lc);
                    }

                    // This runs for any non-empty string, including names that match no style.
                    propertiesmanager.linetypescript.ChangeLineType(lc);


                }





            }
        }



}
