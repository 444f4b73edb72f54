/*
 * Places new road pieces from five prefabs: each road button resets the target, enters placing
 * mode and creates a translucent preview under RoadParent. Update moves the preview onto the
 * cursor while canMove is true; while it is false, the preview holds still until the cursor gets
 * more than 60 units away, and then it is unsnapped. A left click commits the preview at full
 * opacity and creates a new one of the same type, Q and E turn it by 45 degrees, and Return ends
 * placing and destroys the preview. RoadScript also calls UnSnapRoad on a dragged road through the
 * shared RoadObj field.
 */
using UnityEngine;

public class RoadTool : MonoBehaviour
{
    [Header("")]
    public GameObject Straight_Road;
    public GameObject T_Junction_Road;
    public GameObject Bend_90_Road;
    public GameObject Bend_45_Road;
    public GameObject Cross_Intersection_Road;

    [Header("")]
    public Transform RoadParent;

    [Header("Temp_Road")]
    public GameObject RoadObj;

    [Header("")]
    public bool isPlacingRoad = false;
    /// <summary>
    /// True lets the preview follow the cursor; false keeps it in place, and Update measures the
    /// cursor's distance from it instead.
    /// </summary>
    public bool canMove;

    [Header("TargetPos")]
    public Vector3 TargetPos = new Vector3(0f, 0f, 0f);

    [Header("")]
    public float DistanceFromCenter = 0f;
    /// <summary>
    /// Which prefab PlaceRoad creates again after each placement. EndPlacingRoad empties it, and
    /// PlaceRoad matches no prefab for an empty value.
    /// </summary>
    string CurrentType;

    // Components
    GridManager grid;
    Toolbar toolbar;
    HelperTextScript HelpText;

    // Start is called before the first frame update
    private void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        HelpText = FindFirstObjectByType<HelperTextScript>();
    }

    /// <summary>
    /// Each of the five road methods follows the same steps with its own type label and prefab;
    /// each label must match one that PlaceRoad tests.
    /// </summary>
    public void StraightRoad()
    {
        TargetPos = new Vector3(0f, 0f, 0f);
        isPlacingRoad = true;
        canMove = true;
        CurrentType = "Straight";
        CreateRoad(Straight_Road);
    }

    public void T_Junction()
    {
        TargetPos = new Vector3(0f, 0f, 0f);
        isPlacingRoad = true;
        canMove = true;
        CurrentType = "T-Junction";
        CreateRoad(T_Junction_Road);
    }

    public void Bend_90()
    {
        TargetPos = new Vector3(0f, 0f, 0f);
        isPlacingRoad = true;
        canMove = true;
        CurrentType = "90-Bend";
        CreateRoad(Bend_90_Road);
    }

    public void Bend_45()
    {
        TargetPos = new Vector3(0f, 0f, 0f);
        isPlacingRoad = true;
        canMove = true;
        CurrentType = "45-Bend";
        CreateRoad(Bend_45_Road);
    }

    public void Cross_Intersection()
    {
        TargetPos = new Vector3(0f, 0f, 0f);
        isPlacingRoad = true;
        canMove = true;
        CurrentType = "Cross-Intersection";
        CreateRoad(Cross_Intersection_Road);
    }

    // Update is called once per frame
    public void Update()
    {
        if (isPlacingRoad && RoadObj != null)
        {
            if (canMove)
            {
                // While free, the preview sits exactly on the cursor every frame.
                TargetPos = grid.cursor.transform.localPosition;
                RoadObj.transform.localPosition = TargetPos;
            }
            else
            {
                Vector3 cursorPos = grid.cursor.transform.localPosition;
                Vector3 RoadPos = RoadObj.transform.localPosition;
                Vector3 distance = cursorPos - RoadPos;
                DistanceFromCenter = distance.magnitude;

                // The limit is 8 * 5 * 1.5 = 60 units: a held preview stays put with the cursor 50
                // units away, while at 61 it is unsnapped and moved to the cursor.
                if (DistanceFromCenter > 8 * 5 * 1.5f)
                {
                    UnSnapRoad();
                }
            }

            // Return ends the session and destroys the preview that was never committed.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                EndPlacingRoad();
            }
            if (Input.GetMouseButtonDown(0))
            {
                PlaceRoad();
            }

            // Q turns the preview 45 degrees counterclockwise about z and E turns it clockwise;
            // each turn also unsnaps it and moves it to the cursor.
            if (Input.GetKeyDown(KeyCode.Q))
            {
                if (RoadObj != null)
                {
                    HelpText.HighlightPrompt(HelpText.RotateKey, true);
                    RoadObj.transform.Rotate(Vector3.forward, 45);
                    UnSnapRoad();
                }
            }
            if (Input.GetKeyDown(KeyCode.E))
            {
                if (RoadObj != null)
                {
                    HelpText.HighlightPrompt(HelpText.RotateKey, true);
                    RoadObj.transform.Rotate(Vector3.forward, -45);
                    UnSnapRoad();
                }
            }
        }
    }
    /// <summary>
    /// The committed road is released from RoadObj, so it stays in the scene. An unknown or empty
    /// CurrentType creates no new preview.
    /// </summary>
    public void PlaceRoad()
    {
        // UnSnapRoad(false) clears the snap state without moving the piece, so it stays where it
        // was; SetRoadAlpha has to run before RoadObj is cleared because it works on RoadObj.
        HelpText.HighlightPrompt(HelpText.LeftMouseButton, true);
        UnSnapRoad(false);
        SetRoadAlpha(1f);
        RoadObj = null;
        if (CurrentType == "Straight")
        {
            CreateRoad(Straight_Road);
        }
        else if (CurrentType == "90-Bend")
        {
            CreateRoad(Bend_90_Road);
        }
        else if (CurrentType == "45-Bend")
        {
            CreateRoad(Bend_45_Road);
        }
        else if (CurrentType == "T-Junction")
        {
            CreateRoad(T_Junction_Road);
        }
        else if (CurrentType == "Cross-Intersection")
        {
            CreateRoad(Cross_Intersection_Road);
        }
    }

    void CreateRoad(GameObject prefab)
    {
        if (RoadObj != null)
        {
            // A preview still held here was never placed (PlaceRoad releases placed roads), so
            // it is destroyed rather than left translucent in the scene.
            Destroy(RoadObj);
        }

        // Instantiate treats TargetPos as a world position, so the following lines set
        // localPosition again in the parent's space.
        RoadObj = Instantiate(prefab, TargetPos, Quaternion.identity, RoadParent.transform);
        RoadObj.gameObject.name = prefab.name;
        RoadObj.transform.localPosition = TargetPos;
        // New previews are 30 percent opaque, and PlaceRoad restores full opacity.
        SetRoadAlpha(0.3f);

        canMove = true;
    }

    void SetRoadAlpha(float alpha)
    {
        if (RoadObj != null)
        {
            // Each graphic is tinted through its Image, or else its SpriteShapeRenderer; a graphic
            // with neither is skipped. Only the alpha changes and the colour is kept.
            foreach (GameObject RoadGraphic in RoadObj.GetComponent<RoadScript>().RoadGraphics)
            {
                var img = RoadGraphic.GetComponent<UnityEngine.UI.Image>();
                if (img != null)
                {
                    Color color = img.color;
                    color.a = alpha;
                    img.color = color;
                }
                else
                {
                    var spriteShape = RoadGraphic.GetComponent<UnityEngine.U2D.SpriteShapeRenderer>();
                    if (spriteShape != null)
                    {
                        Color color = spriteShape.color;
                        color.a = alpha;
                        spriteShape.color = color;
                    }
                }
            }
        }
    }

    void EndPlacingRoad()
    {
        // Resets all placing state, so Update stops acting and the next road button starts afresh.
        TargetPos = new Vector3(0f, 0f, 0f);
        isPlacingRoad = false;
        canMove = false;
        Destroy(RoadObj.gameObject);
        toolbar.EditFocusExit();
        CurrentType = "";
    }

    public void UnSnapRoad(bool move = true)
    {
        if (RoadObj != null)
        {
            // With move false the road stays where it is, which PlaceRoad and RoadScript.NoDrag
            // rely on; with move true it jumps to the cursor.
            if (move) RoadObj.transform.localPosition = grid.cursor.transform.localPosition;
            RoadScript roadScript = RoadObj.GetComponent<RoadScript>();

            // While placing, unsnapping frees the preview to follow the cursor again; otherwise
            // the road belongs to a RoadScript drag, so Dragging is set and RoadScript.Update
            // moves it by cursor movement.
            if (isPlacingRoad)
            {
                canMove = true;
                TargetPos = new Vector3(0, 0, 0);
                DistanceFromCenter = 0f;
            }
            else
            {
                roadScript.Dragging = true;
            }

            // Every snap point forgets its contact and starts checking for a new snap.
            foreach (SnapPointScript snapPoint in roadScript.SnapPoints)
            {
                snapPoint.ColliderOBJ = null;
                snapPoint.CheckSnap = true;
            }

            roadScript.isSnapped = false;


        }
    }
}
