// Stand-in for Unity's UnityEngine.EventSystems (event data, handlers, EventTrigger, the selected object) (DrainPlan runs without Unity).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        internal BaseEventData()
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        internal enum InputButton { Left, Right, Middle }

        internal PointerEventData()
        {
        }

        public Vector2 position { get; internal set; }

        internal InputButton button = InputButton.Left;
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Drop = 6,
        Scroll = 7,
        UpdateSelected = 8,
        Select = 9,
        Deselect = 10,
        Move = 11,
        InitializePotentialDrag = 12,
        BeginDrag = 13,
        EndDrag = 14,
        Submit = 15,
        Cancel = 16
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers
        {
            get { return m_Delegates; }
        }

        /// <summary>Invokes the callback of every entry for this event type, in list order.</summary>
        internal void Dispatch(EventTriggerType type, BaseEventData data)
        {
            for (int i = 0, count = m_Delegates.Count; i < count; i++)
            {
                Entry entry = m_Delegates[i];
                if (entry.eventID == type && entry.callback != null)
                    entry.callback.Invoke(data);
            }
        }
    }

    /// <summary>
    /// Delivers a pointer event to one GameObject the way the event system does: only to an active
    /// object, only to its enabled components, in component order. Keeps the selected object as
    /// EventSystem.currentSelectedGameObject does.
    /// </summary>
    internal static class ExecuteEvents
    {
        internal static GameObject currentSelectedGameObject;

        /// <summary>
        /// A press on target, as the input module takes it before the press itself: the object selected
        /// before gets Deselect unless it is the one pressed, and a Selectable pressed with the left button
        /// is selected.
        /// </summary>
        internal static void Press(GameObject target, PointerEventData data)
        {
            if (target == currentSelectedGameObject)
                return;
            GameObject previous = currentSelectedGameObject;
            currentSelectedGameObject = null;
            Send(previous, EventTriggerType.Deselect, data);
            Selectable selectable = target.GetComponent<Selectable>();
            if (selectable != null && selectable.IsActiveAndInteractable() && data.button == PointerEventData.InputButton.Left)
                currentSelectedGameObject = target;
        }

        internal static void Send(GameObject target, EventTriggerType type, PointerEventData data)
        {
            if (target == null || !target.activeInHierarchy)
                return;
            // The receivers are collected first, as Unity does; a handler that disables another
            // component does not stop it from getting this event.
            List<Component> receivers = new List<Component>();
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component is Behaviour behaviour && !behaviour.enabled)
                    continue;
                receivers.Add(component);
            }
            foreach (Component component in receivers)
            {
                if (type == EventTriggerType.PointerClick && data.button == PointerEventData.InputButton.Left)
                {
                    if (component is Button button)
                        button.Press();
                    if (component is Toggle toggle)
                        toggle.InternalToggle();
                }
                if (component is EventTrigger trigger)
                    trigger.Dispatch(type, data);
                if (type == EventTriggerType.PointerDown && component is IPointerDownHandler down)
                    down.OnPointerDown(data);
                if (type == EventTriggerType.Drag && component is IDragHandler drag)
                    drag.OnDrag(data);
            }
        }
    }
}
