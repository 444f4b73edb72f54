/*
 * Drags a UI element with the mouse in screen pixels, keeping it inside the screen rectangle of
 * Area. Drag starts a drag only when the mouse is over the element's own bounds, and
 * CalculateBounds records the offset from the mouse so the element keeps its grab point. Update
 * moves it each frame while dragging, and recomputes both rectangles whenever either RectTransform
 * reports a change, clearing those flags.
 */
using UnityEngine;

public class DragScript : MonoBehaviour
{
    public bool isDragging = false;
    public GameObject Area;
    private CursorManager cursorManager;
    private Rect thisBounds;
    private Rect areaBounds;
    private RectTransform thisrect;
    private RectTransform areaRectTransform;
    private Vector3 mousePos;
    private Vector3 offset;
    private Vector2 thisOffset;
    public void Start()
    {
        areaRectTransform = Area.GetComponent<RectTransform>();
        thisrect = GetComponent<RectTransform>();
     
        CalculateBounds();
        // Forces a recompute on the first Update.
        areaRectTransform.hasChanged = true;

    }

    public void Drag()
    {
        CalculateBounds();
   
        if (thisBounds.Contains(mousePos))
        {
            cursorManager = FindFirstObjectByType<CursorManager>();
            isDragging = true;
        }
    }

    public void Drop()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        isDragging = false;
    }
    public void Update()
    {

        mousePos = Input.mousePosition;
        if (isDragging)
        {

            Vector3 newPosition = mousePos + offset;
            newPosition.x = Mathf.Clamp(newPosition.x, areaBounds.xMin, areaBounds.xMax);
            newPosition.y = Mathf.Clamp(newPosition.y, areaBounds.yMin, areaBounds.yMax);

            gameObject.transform.position = newPosition;

        }
        // Moving the element sets its hasChanged flag, so bounds and offset are refreshed after
        // each move.
        if (areaRectTransform.hasChanged || thisrect.hasChanged)
        {
         
            CalculateBounds();
            areaRectTransform.hasChanged = false;
            thisrect.hasChanged = false;
        }
    }
    private void CalculateBounds()
    {
        thisBounds = GetWorldBounds(thisrect);
        areaBounds = GetWorldBounds(areaRectTransform);
      
        // Calculate the offset between the mouse position and the UI element position
       
        offset = gameObject.transform.position - mousePos;
    }

    /// <summary>
    /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 2 are
    /// opposite and give the rectangle's position and size.
    /// </summary>
    private Rect GetWorldBounds(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        // Convert corners to screen space
        Vector2 bottomLeft = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
        Vector2 topRight = RectTransformUtility.WorldToScreenPoint(null, corners[2]);

        return new Rect(bottomLeft.x, bottomLeft.y, topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
    }
}
