/*
 * Lets a placed UI object be selected, moved, resized and deleted with the grid cursor. Select
 * takes effect only with the select tool active and AssetTool.isbush false. It records the object
 * in ObjectSelectManager and shows the ScalePoints handles, and a pen-canvas left click runs
 * Deselect to undo both. Drag/Drop and ScaleDrag/ScaleDrop only set flags and starting cursor
 * positions. Update applies the movement, resizing and Delete-key removal each frame.
 */
using UnityEngine;
using Ookii.Dialogs;

public class ObjEditScript : MonoBehaviour
{
    public GameObject ScalePoints;
    private bool isSelected;
    private bool isDragging;
    private bool isScaling;
    private GridManager grid;
    private CursorManager cursorManager;
    private PenCanvas pencanvas;
    private AssetTool assettool;
    private SelectionManager selectionManager;
    private ObjectSelectManager objectSelectManager;
    private PanScript panScript;
    private Vector3 initialCursorPos;
    private Vector2 initialSizeDelta;
    private Vector2 originalPivot;
    private Vector3 previousPosition;

    private void Start()
    {
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
        grid = FindFirstObjectByType<GridManager>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        assettool = FindFirstObjectByType<AssetTool>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        panScript = FindFirstObjectByType<PanScript>();
        pencanvas.OnPenCanvasLeftClickEvent += Deselect;
        initialSizeDelta = GetComponent<RectTransform>().sizeDelta;
        originalPivot = GetComponent<RectTransform>().pivot;
        if (ScalePoints != null)
        {
            ScalePoints.SetActive(false);
        }
        isSelected = false;
    }

    public void Select()
    {
        if (!assettool.isbush)
        {
            if (selectionManager.is_selecttool)
            {
                isSelected = true;
                objectSelectManager.Selected = gameObject;
                if (ScalePoints != null)
                {
                    ScalePoints.SetActive(true);
                }  
            }
        }
    }
    public void Deselect()
    {
        if (isSelected)
        {
            isSelected = false;
            // Clears the manager only if it still points at this object, so a newer selection
            // elsewhere is not wiped.
            if (objectSelectManager.Selected == gameObject)
            {
                objectSelectManager.Selected = null;
            }
            if (ScalePoints != null)
            {
                ScalePoints.SetActive(false);
            }  
        }
    }

    public void Drag()
    {
        if (selectionManager.is_selecttool)
        {
            // Claims the shared pan target for the length of the drag; Drop releases it only if
            // this object still holds it.
            panScript.InteractingObj = gameObject;
            isDragging = true;
            cursorManager.Move();
            initialCursorPos = grid.cursor.transform.localPosition;
            previousPosition = transform.localPosition;
        }
    }

    public void Drop()
    {
        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }
        isDragging = false;
        cursorManager.Default();
    }

    public void ScaleDrag()
    {
        isScaling = true;
        initialCursorPos = grid.cursor.transform.localPosition;//get inital cursor position when drag on scale button
    }

    public void ScaleDrop()
    {
        isScaling = false;//stop scaling
    }

    public void Hover()
    {
        panScript.InteractingObj = gameObject;
    }

    public void HoverExit()
    {
        if (panScript.InteractingObj == gameObject)
        {
            // While dragging, the claim is kept even after the cursor leaves the object.
            if (!isDragging)
            {
                panScript.InteractingObj = null;
            }
        }
    }

    public void Update()
    {
        if (isSelected)
        {
            if (Input.GetKeyDown(KeyCode.Delete)){
                // An object named "Button" is treated as a child of the real object, so its parent
                // is destroyed instead.
                if (gameObject.name=="Button"){
                Destroy(gameObject.transform.parent.gameObject); 
                }else{
                    Destroy(gameObject);
                }
                
            }
        }
        
        if (isDragging)
        {
            // Offset is measured from where the cursor was at drag start (or at the last mesh
            // rebuild, which moves the base on), so the object moves rigidly with the cursor.
            Vector3 delta = grid.cursor.transform.localPosition - initialCursorPos;//calculate delta,nd then add it to board
            // For example, with the drag starting at cursor (0,0) and the object at (50,20), a
            // cursor at (10,5) puts the object at (60,25).
            transform.localPosition = previousPosition + delta;
            if (transform.parent.gameObject.GetComponent<LineGenerator>() != null)
            {
                if (transform.localPosition!=previousPosition){
                    transform.parent.gameObject.GetComponent<LineGenerator>().GenerateMesh();
                    previousPosition = transform.localPosition;
                    initialCursorPos = grid.cursor.transform.localPosition;
                }     
            }
        }
        if (isScaling)
        {
            Vector3 currentCursorWorldPos = grid.cursor.transform.position;//get world position of cursor
            Vector3 directionToCursor = currentCursorWorldPos - transform.position;
            float distanceToCursor = directionToCursor.magnitude;//cal distance between obj and the cursor
            // Lerp clamps its fraction to 0..1, so any distance of 250 or more gives 1000. A
            // distance of 125 gives 5 + 0.5 × 995 = 502.5.
            float desiredMaxSize = Mathf.Lerp(5f, 1000f, distanceToCursor / 250f);// map current distance between 0f-250f to 5f to 1000f
            // Get the current width and height from sizeDelta.
            Vector2 currentSizeDelta = GetComponent<RectTransform>().sizeDelta;
            // The larger side ends up at half the target size. For example, 100×50 with target
            // 502.5 gives factor 502.5/200 = 2.5125 and a new size of about 251.25×125.6, keeping
            // the aspect ratio.
            float scaleFactor = desiredMaxSize / (2 * Mathf.Max(currentSizeDelta.x, currentSizeDelta.y));//calculate the current-maxSizeDelta change ratio
            // Calculate the new sizeDelta based on the scale factor.
            Vector2 newSizeDelta = currentSizeDelta * scaleFactor;
            // Clamp both width and height between 5f and 1000f.
            newSizeDelta = new Vector2(Mathf.Clamp(newSizeDelta.x, 5f, 1000f), Mathf.Clamp(newSizeDelta.y, 5f, 1000f));
            // Apply the new sizeDelta.
            GetComponent<RectTransform>().sizeDelta = newSizeDelta;
            initialCursorPos = grid.cursor.transform.position;
        }
    }

    void OnDestroy()
    {
        UnsubscribeFromPenCanvasEvent();
    }

    private void UnsubscribeFromPenCanvasEvent()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }
}
