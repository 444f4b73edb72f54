/*
 * Resizes a UI rect by dragging: each drag event adds the pointer's movement since the last event
 * to the size, with neither side below 10. Example: size (50,50) dragged by (-60,5) becomes
 * (10,55).
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShapeScaler : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    private Vector2 currentSize;
    private Vector2 dragStartPosition;
    private RectTransform rectTransform;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        currentSize = rectTransform.sizeDelta;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        dragStartPosition = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (rectTransform != null)
        {
            Vector2 dragDelta = eventData.position - dragStartPosition;
            Vector2 newSize = currentSize + dragDelta;

            newSize.x = Mathf.Max(10f, newSize.x);
            newSize.y = Mathf.Max(10f, newSize.y);

            rectTransform.sizeDelta = newSize;
            currentSize = newSize;

            // Moving the start point makes each delta incremental rather than cumulative from the
            // press.
            dragStartPosition = eventData.position;
        }
    }
}
