// Stand-in for the engine's UnityEngine.UI.InputField: holds its text, limit and focus; a new text raises onValueChanged;
// the host types into it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected Text m_TextComponent;

        [SerializeField]
        protected Graphic m_Placeholder;

        [SerializeField]
        private int m_CharacterLimit;

        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [SerializeField]
        private OnValidateInput m_OnValidateInput;

        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private bool m_HideMobileInput;

        private bool _hasFocus;

        protected InputField()
        {
        }

        public bool shouldHideMobileInput
        {
            get { return m_HideMobileInput; }
            set { m_HideMobileInput = value; }
        }

        public string text
        {
            get { return m_Text; }
            // Setting text in this stub skips onValidateInput, unlike Unity, which passes each
            // character of a new text through the validator and drops the ones it turns into '\0'.
            set { SetText(value, true); }
        }

        public bool isFocused
        {
            get { return _hasFocus; }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public OnValidateInput onValidateInput
        {
            get { return m_OnValidateInput; }
            set { m_OnValidateInput = value; }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit)
                {
                    SetText(m_Text.Substring(0, m_CharacterLimit), true);
                }
            }
        }

        private void SetText(string value, bool sendCallback)
        {
            if (m_Text == value)
            {
                return;
            }
            if (value == null)
            {
                value = string.Empty;
            }
            m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            // Focus is taken at once and without a text component in this stub, unlike Unity,
            // which needs a text component with a font and only schedules activation for its next
            // update, so isFocused turns true a frame later there.
            _hasFocus = true;
        }

        public void DeactivateInputField()
        {
            if (!_hasFocus)
            {
                return;
            }
            _hasFocus = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        // The host's typing: the field takes the focus with its text selected; each character (through onValidateInput,
        // within the limit) replaces the selection or follows the last and raises onValueChanged; done ends the edit.
        internal void Type(string value)
        {
            ActivateInputField();
            if (!_hasFocus)
            {
                return;
            }
            string typed = string.Empty;
            foreach (char added in value)
            {
                char c = m_OnValidateInput != null ? m_OnValidateInput(typed, typed.Length, added) : added;
                if (c == '\0' || (m_CharacterLimit > 0 && typed.Length >= m_CharacterLimit))
                {
                    continue;
                }
                typed += c;
                SetText(typed, true);
            }
            DeactivateInputField();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
