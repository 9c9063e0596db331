// Stand-in for the engine's UnityEngine.EventSystems.EventSystem: the current selection and the raycast over all raycasters.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [SerializeField]
        private int m_DragThreshold = 10;

        private GameObject _currentSelected;
        private bool _selectionGuard;

        protected EventSystem()
        {
        }

        public static EventSystem current
        {
            // Read-only here, while Unity's setter moves the given system to the front of the
            // list.
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
        }

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public bool alreadySelecting
        {
            get { return _selectionGuard; }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A call made while a selection is under way returns silently, where Unity logs an
            // error first.
            if (_selectionGuard || selected == _currentSelected)
            {
                return;
            }
            _selectionGuard = true;
            ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.deselectHandler);
            _currentSelected = selected;
            ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.selectHandler);
            _selectionGuard = false;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}
