// Stand-in for Unity's UnityEngine.UI components (Graphic, Image, Button, Slider...) (DrainPlan runs without Unity).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        /// <summary>
        /// This is a plain field here, while Unity's Graphic.color is a property whose setter marks
        /// the graphic for redraw; nothing is redrawn in this stub.
        /// </summary>
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = string.Empty;

        internal string text
        {
            get { return m_Text; }
            // Unity's Text setter turns null into an empty string, but this one stores null as
            // given.
            set { m_Text = value; }
        }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;

        // Unity's defaults: white, 245/255 grey, 200/255 grey, 245/255 grey, 200/255 grey at 128/255 alpha.
        internal static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color(1f, 1f, 1f, 1f),
                    highlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
                    pressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
                    selectedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
                    disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f)
                };
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;
        public bool interactable = true;

        // Unset, it is the Graphic on the same object, as the Editor fills it in when the component is added.
        public Graphic targetGraphic
        {
            get
            {
                if (m_TargetGraphic == null)
                    m_TargetGraphic = GetComponent<Graphic>();
                return m_TargetGraphic;
            }
            internal set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
        }

        protected virtual void Awake()
        {
            if (m_TargetGraphic == null)
                m_TargetGraphic = GetComponent<Graphic>();
        }

        // Unity's IsActive() && IsInteractable(): what a pointer event needs to act on this control.
        internal bool IsActiveAndInteractable()
        {
            // Unlike Unity, no CanvasGroup on a parent can turn interaction off here; only
            // enabled, activeInHierarchy and the interactable flag count.
            return enabled && gameObject.activeInHierarchy && interactable;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
        }

        /// <summary>A left click: fires onClick when the button is active, enabled and interactable.</summary>
        internal void Press()
        {
            if (!IsActiveAndInteractable())
                return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        internal class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;
        [SerializeField] internal ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
                return;
            // At this point Unity's Toggle also notifies its ToggleGroup and fades its graphic,
            // but this stub keeps only the flag and the callback.
            m_IsOn = value;
            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>A left click: flips isOn when the toggle is active, enabled and interactable.</summary>
        internal void InternalToggle()
        {
            if (!IsActiveAndInteractable())
                return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        public Direction direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        // Changing a bound clamps the value again (and reports a change), as Unity does.
        internal float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            internal set { m_MaxValue = value; Set(m_Value); }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        /// <summary>Clamps input to [minValue, maxValue]; when that changes the value, stores it and fires onValueChanged if asked.</summary>
        protected virtual void Set(float input, bool sendCallback = true)
        {
            // Unity's Slider also rounds to a whole number here when wholeNumbers is set, then
            // moves its fill and handle; this stub does neither.
            float newValue = input;
            if (newValue < m_MinValue)
                newValue = m_MinValue;
            else if (newValue > m_MaxValue)
                newValue = m_MaxValue;
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            if (sendCallback)
                m_OnValueChanged.Invoke(newValue);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow
    {
    }
}
