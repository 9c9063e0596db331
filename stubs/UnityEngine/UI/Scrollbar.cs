// Stand-in for the engine's UnityEngine.UI.Scrollbar: a value and handle size between 0 and 1 that raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [Range(0f, 1f)]
        [SerializeField]
        private float m_Value;

        [Range(0f, 1f)]
        [SerializeField]
        private float m_Size = 0.2f;

        [Range(0, 11)]
        [SerializeField]
        private int m_NumberOfSteps;

        [SerializeField]
        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        protected Scrollbar()
        {
        }

        public float value
        {
            get
            {
                float val = m_Value;
                if (m_NumberOfSteps > 1)
                {
                    val = Mathf.Round(val * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                }
                return val;
            }
            set { Set(value); }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }

        public ScrollEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>
        /// Moves no handle, unlike Unity's Scrollbar, which also updates its handle rect's anchors
        /// when the value changes; size likewise only stores its clamped value.
        /// </summary>
        private void Set(float input, bool sendCallback = true)
        {
            float currentValue = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (currentValue == value)
            {
                return;
            }
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(value);
            }
        }
    }
}
