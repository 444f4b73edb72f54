/*
 * Builds an invisible, clickable UI button over each straight segment of a LineDrawController's
 * polyline, so that segments can be hovered and clicked. Update watches the point list. When the
 * count or any point transform changes, it destroys all buttons and calls
 * CreateButtonsForLineSegments to rebuild them. Each button keeps its segment index, and
 * SetButtonColor uses that index to look up segmentButtons, so the list must stay in creation
 * order.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class LineSegmentButtons : MonoBehaviour
{
    public LineDrawController lineDrawController;
    public Color normalColor = new Color(1f, 1f, 1f, 0f);
    public Color hoverColor = new Color(0.8f, 0.8f, 0.8f, 0.5f);
    public Color clickColor = new Color(0.6f, 0.6f, 0.6f, 0.7f);

    /// <summary>
    /// Button i covers the segment from point i to point i+1, so its list index equals its segment
    /// index.
    /// </summary>
    private List<GameObject> segmentButtons = new List<GameObject>();
    private Transform buttonsParent;

    private void Start()
    {
        // All buttons live under one child container, which is parented to this object.
        GameObject buttonsParentObject = new GameObject("Buttons");
        buttonsParent = buttonsParentObject.transform;
        buttonsParent.SetParent(transform);
    }

    private void Update()
    {
        // Rebuilds when the segment count changes or a point has moved since the last build.
        if (segmentButtons.Count != lineDrawController.Points.Count - 1 || lineDrawController.Points.Exists(p => p.transform.hasChanged))
        {
            foreach (var buttonObj in segmentButtons)
            {
                // Destroy is deferred to the end of the frame, but the list is cleared at once so
                // the rebuild starts from empty.
                Destroy(buttonObj);
            }
            segmentButtons.Clear();

            CreateButtonsForLineSegments();
            // Clearing hasChanged after the rebuild stops the same movement from triggering a
            // rebuild on every frame.
            lineDrawController.Points.ForEach(p => p.transform.hasChanged = false);
        }
    }
    public void CreateButtonsForLineSegments()
    {
        for (int i = 0; i < lineDrawController.Points.Count - 1; i++)
        {
            Vector3 start = lineDrawController.Points[i].transform.position;
            Vector3 end = lineDrawController.Points[i + 1].transform.position;
            Vector3 difference = end - start;
            float length = difference.magnitude;
            Vector3 midPoint = start + difference / 2f;
            // Example: start (0,0) and end (3,4) give length 5, midpoint (1.5,2) and an angle of
            // about 53.13 degrees about Z.
            float angle = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;

            GameObject button = new GameObject("SegmentButton_" + i);
            button.transform.position = midPoint;
            button.transform.rotation = Quaternion.Euler(0, 0, angle);
            // SetParent keeps the world position by default, so the midpoint and rotation set
            // above survive the parenting.
            button.transform.SetParent(buttonsParent);

            Button buttonComponent = button.AddComponent<Button>();
            int segmentIndex = i; // Capture variable for closure

            buttonComponent.onClick.AddListener(() => ButtonClicked(segmentIndex));

            Image buttonImage = button.AddComponent<Image>();
            buttonImage.color = normalColor; // Transparent by default
            RectTransform buttonRectTransform = button.GetComponent<RectTransform>();
            // Width spans the segment and height matches the line renderer's start width; the
            // RectTransform exists because the Image added above requires one.
            buttonRectTransform.sizeDelta = new Vector2(length, lineDrawController.lr.startWidth);

            // Event triggers that change the color of the line segment button.
            EventTrigger trigger = button.AddComponent<EventTrigger>();
            AddEventTrigger(entry => entry.eventID == EventTriggerType.PointerEnter, trigger, () => SetButtonColor(segmentIndex, hoverColor));
            AddEventTrigger(entry => entry.eventID == EventTriggerType.PointerExit, trigger, () => SetButtonColor(segmentIndex, normalColor));
            // A click sets clickColor, which stays until the pointer leaves and PointerExit
            // restores normalColor.
            AddEventTrigger(entry => entry.eventID == EventTriggerType.PointerClick, trigger, () => SetButtonColor(segmentIndex, clickColor));

            segmentButtons.Add(button);
        }
    }

    private void SetButtonColor(int segmentIndex, Color color)
    {
        segmentButtons[segmentIndex].GetComponent<Image>().color = color;
    }

    private void ButtonClicked(int segmentIndex)
    {
        // Clicking only writes the segment index to the log; the line itself is not changed.
        Debug.Log("Button Clicked on Line Segment " + segmentIndex);
    }

    private void AddEventTrigger(System.Func<EventTrigger.Entry,bool> condition, EventTrigger trigger, UnityEngine.Events.UnityAction callback)
    {
        // Falls back to PointerEnter when the condition is null or matches no event type.
        EventTriggerType triggerType = EventTriggerType.PointerEnter;
        foreach (EventTriggerType type in System.Enum.GetValues(typeof(EventTriggerType)))
        {
            // Each enum value is tested through a probe Entry that carries only that eventID, and
            // the first match wins.
            if (condition != null && condition(new EventTrigger.Entry { eventID = type }))
            {
                triggerType = type;
                break;
            }
        }
        EventTrigger.Entry entry = new EventTrigger.Entry { callback = new EventTrigger.TriggerEvent(), eventID = triggerType };
        // The event data is discarded, so the callback receives no pointer information.
        entry.callback.AddListener((eventData) => { callback.Invoke(); });
        trigger.triggers.Add(entry);
    }
}
