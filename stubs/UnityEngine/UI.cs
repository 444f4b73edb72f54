// Stand-in for Unity's UnityEngine.UI components (Graphic, Image, Button, Slider...) (DrainPlan runs without Unity).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public bool raycastTarget
        {
            internal get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = string.Empty;

        internal string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
    }

    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_PressedColor;
        [SerializeField] private Color m_SelectedColor;
        [SerializeField] private Color m_DisabledColor;

        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }
        public Color pressedColor { internal get { return m_PressedColor; } set { m_PressedColor = value; } }
        public Color selectedColor { internal get { return m_SelectedColor; } set { m_SelectedColor = value; } }
        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }

        // Unity's defaults: white, 245/255 grey, 200/255 grey, 245/255 grey, 200/255 grey at 128/255 alpha.
        internal static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    m_NormalColor = new Color(1f, 1f, 1f, 1f),
                    m_HighlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
                    m_PressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
                    m_SelectedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
                    m_DisabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f)
                };
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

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

        public bool interactable
        {
            internal get { return m_Interactable; }
            set { m_Interactable = value; }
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
            return enabled && gameObject.activeInHierarchy && m_Interactable;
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

        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public Direction direction
        {
            get { return m_Direction; }
            internal set { m_Direction = value; }
        }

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
        [SerializeField] private RectTransform m_Content;

        public RectTransform content
        {
            get { return m_Content; }
            internal set { m_Content = value; }
        }
    }

    public class Shadow : MonoBehaviour
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            internal get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }
    }

    public class Outline : Shadow
    {
    }
}
