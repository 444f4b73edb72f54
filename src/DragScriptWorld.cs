using UnityEngine;

/// <summary>
/// World-space variant: the mouse is converted with Camera.main, and the bounds' corners stay in
/// world space (WorldToScreenPoint with no camera returns the point as it is), so both
/// comparisons are made in world space.
/// </summary>
public class DragScriptWorld : MonoBehaviour
{
    public GameObject Area;
    private CursorManager cursorManager;
    private Rect thisBounds;
    private Rect areaBounds;
    private RectTransform thisrect;
    private RectTransform areaRectTransform;
    private Vector3 offset;
    private Vector3 mousePos;
    private DrainageTool draintool;
    public bool isDragging = false;
    void Start()
    {

        // A label of a dimension (DimensionTool names the object "Dimension") may be dragged
        // anywhere on the drawing canvas.
        if (gameObject.transform.parent.gameObject.name == "Dimension")
        {
            Area = FindAnyObjectByType<DrainageTool>().gameObject;
        }
        cursorManager = FindFirstObjectByType<CursorManager>();

        // Without an Area, areaBounds stays at its default, a zero rect, so dragging would clamp
        // to a single point.
        if (Area != null)
        {
            areaRectTransform = Area.GetComponent<RectTransform>();
            areaRectTransform.hasChanged = true;
        }

        thisrect = GetComponent<RectTransform>();

        CalculateBounds();

        draintool = FindFirstObjectByType<DrainageTool>();
    }
    public void Drag()
    {
        cursorManager.Move();
        CalculateBounds();
       
        if (thisBounds.Contains(mousePos))
        {
            isDragging = true;
        }

        // Tells DrainageTool that an object is being handled while dragging is in progress; Drop
        // clears it.
        draintool.ChamberHovering = true;
    }

    public void Drop()
    {
        cursorManager.Default();
        isDragging = false;
        draintool.ChamberHovering = false;
    }
    void Update()
    {
        mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        if (isDragging)
        {
        
            Vector3 newPosition = mousePos + offset;
            newPosition.x = Mathf.Clamp(newPosition.x, areaBounds.xMin, areaBounds.xMax);
            newPosition.y = Mathf.Clamp(newPosition.y, areaBounds.yMin, areaBounds.yMax);
            gameObject.transform.position = newPosition;
            
        }
        if (areaRectTransform != null)
        {
            if (areaRectTransform.hasChanged || thisrect.hasChanged)
            {

                CalculateBounds();
                areaRectTransform.hasChanged = false;
                thisrect.hasChanged = false;
            }
        }
    }
    private void CalculateBounds()
    {
     
        thisBounds = GetWorldBounds(thisrect);
        if(areaRectTransform!=null)
        {
            areaBounds = GetWorldBounds(areaRectTransform);
        }

        // Calculate the offset between the mouse position and the UI element position

        offset = gameObject.transform.position - mousePos;
    }

    private Rect GetWorldBounds(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        // Convert corners to screen space
        for (int i = 0; i < corners.Length; i++) 
        {
            corners[i] = RectTransformUtility.WorldToScreenPoint(null, corners[i]);
        }

        // Find the bounding box of the corners
        Vector2 minPoint = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 maxPoint = new Vector2(float.MinValue, float.MinValue);

        foreach (Vector3 corner in corners) 
        {
            minPoint = Vector2.Min(minPoint, corner);
            maxPoint = Vector2.Max(maxPoint, corner);
        }

        return new Rect(minPoint.x, minPoint.y, maxPoint.x - minPoint.x, maxPoint.y - minPoint.y);
    }
}
