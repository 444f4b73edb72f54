/*
 * Drags a UI element with the mouse in world space, clamped to Area when one is set. Drag records
 * the object as PanScript.InteractingObj, optionally shows the move cursor and stores the offset
 * between the object and the mouse. Update then places the object at mouse plus offset until Drop
 * restores the default cursor. Bounds are recomputed only when either RectTransform reports a
 * change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class MoveObject : MonoBehaviour
{
    private CursorManager cursorManager;

    [Header("")]
    public GameObject Area;
    private Rect thisBounds;
    private Rect areaBounds;
    private Vector3 offset;
    private Vector3 mousePos;
    private RectTransform thisRect;
    private RectTransform areaRectTransform;
    private PanScript panscript;
    private DrainageTool draintool;

    public bool isDragging = false;
    void Start()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        panscript = FindFirstObjectByType<PanScript>();
        if (Area != null)
        {
            areaRectTransform = Area.GetComponent<RectTransform>();
        }
        thisRect = GetComponent<RectTransform>();

        CalculateBounds();
        if (areaRectTransform != null)
        {
            areaRectTransform.hasChanged = true;
        }

        draintool = FindFirstObjectByType<DrainageTool>();
    }
    public void Drag(bool dragcursor)
    {
        // Drop clears this again only while it still names this object.
        panscript.InteractingObj = gameObject;
        if(dragcursor)
        {
            cursorManager.Move();
        }
      
        CalculateBounds();

        isDragging = true;
       

        // mousePos is the world mouse position from the last Update, and the offset keeps the
        // object from jumping to the cursor.
        offset = transform.position - mousePos;
    }
    public void Drop()
    {
        if (panscript.InteractingObj == gameObject)
        {
            panscript.InteractingObj = null;
        }

        cursorManager.Default();
        isDragging = false;
    }
    void Update()
    {
        // Camera.main puts the mouse in world units, matching transform.position.
        mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        if (isDragging)
        {
            Vector3 newPosition = mousePos + offset;
            newPosition.x = Mathf.Clamp(newPosition.x, areaBounds.xMin, areaBounds.xMax);
            newPosition.y = Mathf.Clamp(newPosition.y, areaBounds.yMin, areaBounds.yMax);
            transform.position = newPosition;

        }
        if (areaRectTransform != null)
        {
            if (areaRectTransform.hasChanged || thisRect.hasChanged)
            {

                CalculateBounds();
                areaRectTransform.hasChanged = false;
                thisRect.hasChanged = false;
            }
        }

        // When the mouse has left the object's own bounds, for example after the object stopped at
        // Area's edge, the position is clamped to Area again.
        if (isDragging && !thisBounds.Contains(mousePos))
        {
            Vector3 correctedPosition = transform.position;
            correctedPosition.x = Mathf.Clamp(correctedPosition.x, areaBounds.xMin, areaBounds.xMax);
            correctedPosition.y = Mathf.Clamp(correctedPosition.y, areaBounds.yMin, areaBounds.yMax);
            transform.position = correctedPosition;
        }
    }
    private void CalculateBounds()
    {
        thisBounds = GetWorldBounds(thisRect);
        if (areaRectTransform != null)
        {
            areaBounds = GetWorldBounds(areaRectTransform);
        }
    }

    /// <summary>
    /// With no camera, WorldToScreenPoint keeps each corner's x and y, so the box stays in world
    /// units like mousePos. The min and max of all four corners give an axis-aligned box even when
    /// the element is rotated.
    /// </summary>
    private Rect GetWorldBounds(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        // Convert corners to screen space
        Vector2[] screenCorners = new Vector2[4];
        for (int i = 0; i < 4; i++)
        {
            screenCorners[i] = RectTransformUtility.WorldToScreenPoint(null, corners[i]);
        }

        // Find the bounding box of the corners
        float minX = Mathf.Min(screenCorners[0].x, screenCorners[1].x, screenCorners[2].x, screenCorners[3].x);
        float minY = Mathf.Min(screenCorners[0].y, screenCorners[1].y, screenCorners[2].y, screenCorners[3].y);
        float maxX = Mathf.Max(screenCorners[0].x, screenCorners[1].x, screenCorners[2].x, screenCorners[3].x);
        float maxY = Mathf.Max(screenCorners[0].y, screenCorners[1].y, screenCorners[2].y, screenCorners[3].y);

        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }
}
