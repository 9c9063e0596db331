// Stand-in for the engine's UnityEngine.UI.Toggle: an on/off control that raises onValueChanged when it changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public Graphic graphic;

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private bool m_IsOn;

        protected Toggle()
        {
        }

        /// <summary>
        /// Switches the graphic on or off, where Unity's Toggle fades its alpha instead, and no
        /// ToggleGroup is consulted.
        /// </summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                if (graphic != null)
                {
                    graphic.enabled = m_IsOn;
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }
}
