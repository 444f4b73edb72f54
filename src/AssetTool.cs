/*
 * Places bushes on the grid. AddBush arms placement. From then on, each frame Update keeps one
 * translucent ghost, built by SpawnShadowObject from AssetPrefab under BushParent, following the
 * grid cursor. A left click turns the ghost opaque and clickable, records it with the action
 * manager and clears _object, so the next frame spawns a fresh ghost. Return ends placement,
 * leaves toolbar edit focus and destroys any ghost not yet placed. Start must have run first,
 * since these paths use the grid cursor and the toolbar it finds.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssetTool : MonoBehaviour
{
    private GridManager grid;
    private Toolbar toolbar;
    private ActionManager actionManager;
    private HelperTextScript helperScript;

    [Header("")]
    public GameObject AssetPrefab;

    public Sprite Bush;

    [Header("Groups")]
    public Transform BushParent;

    [Header("")]
    public Color shadowcol;

    public bool isbush;

    [Header("Current")]
    public GameObject _object;

    private bool isPlacingObject;

    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        actionManager = FindFirstObjectByType<ActionManager>();
        helperScript = FindFirstObjectByType<HelperTextScript>();
    }

    public void AddBush() {
        isbush = true;
    }

    private void Update()
    {
        // Nothing happens until AddBush sets this flag; Return clears it again.
        if (isbush)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                isbush = false;
                toolbar.EditFocusExit();
                if (_object != null)
                {
                    Destroy(_object);
                }

            }
            if (_object == null)
            {
                // isPlacingObject is cleared at the end of SpawnShadowObject, so this check
                // does not hold across frames.
                if (!isPlacingObject) { 
                    SpawnShadowObject("Bush", Bush, BushParent); 
                }
                }
            else
            {
                // The ghost follows the cursor every frame, so it sits where a click will drop it.
                _object.transform.localPosition = grid.cursor.transform.localPosition;
                if (Input.GetMouseButtonDown(0))
                {
                    // Placing keeps the object: white removes the shadow tint, raycastTarget lets
                    // it take clicks, and dropping the reference makes the next frame spawn a new
                    // ghost.
                    helperScript.HighlightPrompt(helperScript.LeftMouseButton, true);
                    Image image = _object.GetComponent<Image>();
                    image.color = Color.white;
                    image.raycastTarget = true;
                    actionManager.AddAction(_object, null);
                    _object = null;
                    isPlacingObject = false;
                }
            }
        }
    }

    public void SpawnShadowObject(string objectname, Sprite sprite, Transform group)
    {
        isPlacingObject = true;
        _object = Instantiate(AssetPrefab, grid.cursor.transform.localPosition, Quaternion.identity, group.transform);
        _object.gameObject.name = objectname;
        // A sprite already on the prefab wins; the passed sprite fills in only when the prefab has
        // none.
        if(_object.GetComponent<Image>().sprite == null) { 
        _object.GetComponent<Image>().sprite = sprite;
        }
        _object.SetActive(true);
        _object.GetComponent<Image>().color = shadowcol;
        isPlacingObject = false;
        
        // Size is chosen by name, so only an object named "Bush" gets 50 by 50; any other name
        // keeps the prefab's size.
        if(objectname == "Bush"){ SetAssetSize(50, 50); }
    }

    private void SetAssetSize(float Width, float Height)
    {
        if(_object != null)
        {
            _object.gameObject.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(Width, Height);
        }
    }


}
