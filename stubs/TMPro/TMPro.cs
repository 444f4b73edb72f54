// Stand-in for TextMesh Pro's TMPro text, dropdown and input field components (DrainPlan runs without Unity).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    public abstract class TMP_Text : Graphic
    {
        public string text = string.Empty;
        public float fontSize = 36f;
        public FontStyles fontStyle = FontStyles.Normal;
        public Vector4 margin;   // left, top, right, bottom

        /// <summary>
        /// Size the text needs, from a fixed glyph box: each character is half the font size wide and
        /// each line 1.2 font sizes high; the margins are added on each side.
        /// </summary>
        public Vector2 GetPreferredValues()
        {
            string[] lines = (text ?? string.Empty).Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            float width = longest * fontSize * 0.5f + margin.x + margin.z;
            float height = lines.Length * fontSize * 1.2f + margin.y + margin.w;
            return new Vector2(width, height);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        public int value;
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public TMP_Text textComponent;
        public Graphic placeholder;
        public RectTransform textViewport;
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private bool m_IsFocused;

        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        public bool isFocused
        {
            get { return m_IsFocused; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
        }

        // A changed text goes to the text component, then onValueChanged reports it.
        private void SetText(string value)
        {
            if (value == null)
                value = string.Empty;
            if (m_Text == value)
                return;
            m_Text = value;
            if (textComponent != null)
                textComponent.text = m_Text;
            m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>Gives the field the focus, when it is active, enabled and interactable.</summary>
        public void ActivateInputField()
        {
            if (!IsActiveAndInteractable())
                return;
            m_IsFocused = true;
        }

        /// <summary>Takes the focus away; ending the edit of a focused field fires onEndEdit with its text.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_IsFocused)
                return;
            m_IsFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        /// <summary>
        /// The host's `type`: focus the field, set the text (onValueChanged), end the edit
        /// (onEndEdit, focus lost). False, and nothing done, when the field cannot take the focus.
        /// </summary>
        internal bool Type(string value)
        {
            ActivateInputField();
            if (!m_IsFocused)
                return false;
            text = value;
            DeactivateInputField();
            return true;
        }
    }
}
