/*
 * Drives selection, hover and deletion for one segment image of a drawn line. The segment's parent
 * holds all sibling segments, and the grandparent carries the line's LineDrawController. Selecting
 * or hovering any segment repaints every sibling, and ToggleClicked marks them all selected, so
 * the whole line acts as one selectable shape. Scene singletons are looked up in Start, so the
 * public methods must not be called before it runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineSegmentScript : MonoBehaviour
{
    public Image Image;
    public Color highlightCol;
    ShapeEditorScript shapeEditor;
    ShapeTool shapetool;
    LineDrawController lineDrawController;
    PanScript panScript;
    ObjectSelectManager objectSelectionManager;
    bool isSelected;

    // Start is called before the first frame update
    public void Start()
    {
        shapetool = FindFirstObjectByType<ShapeTool>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        panScript = FindFirstObjectByType<PanScript>();
        objectSelectionManager = FindFirstObjectByType<ObjectSelectManager>();
        lineDrawController = transform.parent.transform.parent.GetComponent<LineDrawController>();
    }

    public void SelectLine()
    {
        panScript.InteractingObj = gameObject;
        objectSelectionManager.SetTarget(gameObject);
        shapeEditor.SendShape(transform.parent.transform.parent.gameObject);
        ToggleClicked(true);
        isSelected = true;
        lineDrawController.SetAllPoints(true);
    }

    public void DeselectLine()
    {
        ToggleClicked(false);
        isSelected = false;
        // The pan target is cleared only if this segment still owns it, so another object's claim
        // is left alone.
        if (panScript.InteractingObj == this.gameObject) panScript.InteractingObj = null;
        lineDrawController.SetAllPoints(false);
    }

    public void Hover()
    {
        panScript.InteractingObj = gameObject;
        SetAllButtons(true);
    }

    public void HoverExit()
    {
        if (panScript.InteractingObj == this.gameObject) panScript.InteractingObj = null;
        // A selected line keeps its clicked colour when the pointer leaves.
        if(!isSelected) SetAllButtons(false);
    }

    public void SetClicked()
    {
        Color col = highlightCol;
        // The clicked colour is the highlight colour at full opacity; SetHighlight keeps
        // highlightCol's own alpha.
        col.a = 1;
        Image.color = col;
    }

    public void SetHighlight()
    {
        Image.color = highlightCol;
    }

    public void SetDefault()
    {
        Color col = Color.white;
        col.a = 0;
        Image.color = col;
    }

    void SetAllButtons(bool ishightlight)
    {
        // Every child of the parent must have a LineSegmentScript, or this loop throws on the null
        // result.
        foreach (Transform child in transform.parent.transform)
        {
            LineSegmentScript ls = child.gameObject.GetComponent<LineSegmentScript>();
            if (ishightlight)
            {
                ls.SetHighlight();
            }
            else ls.SetDefault();
        }
    }

    void ToggleClicked(bool ishightlight)
    {
        foreach (Transform child in transform.parent.transform)
        {
            LineSegmentScript ls = child.gameObject.GetComponent<LineSegmentScript>();
            // Every segment of the line shares the selection, so leaving any of them keeps it lit.
            ls.isSelected = ishightlight;
            if (ishightlight)
            {
                ls.SetClicked();
            }
            else ls.SetDefault();
        }
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            if (isSelected)
            {
                // The pan target is released before the whole shape, the grandparent, is
                // destroyed, so it keeps no reference to the removed segment.
                if (panScript.InteractingObj == this.gameObject) panScript.InteractingObj = null;
                Destroy(transform.parent.transform.parent.gameObject);
            }
        }
    }
}
