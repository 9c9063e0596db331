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
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
        }

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return _currentSelected; }
        }

        public bool alreadySelecting
        {
            get { return _selectionGuard; }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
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

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<BaseRaycaster> raycasters = new List<BaseRaycaster>(BaseRaycaster.s_Raycasters);
            for (int i = 0; i < raycasters.Count; i++)
            {
                if (raycasters[i] != null && raycasters[i].IsActive())
                {
                    raycasters[i].Raycast(eventData, raycastResults);
                }
            }
            raycastResults.Sort((a, b) =>
            {
                if (a.module != b.module && a.module != null && b.module != null)
                {
                    if (a.module.sortOrderPriority != b.module.sortOrderPriority)
                    {
                        return b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                    }
                    if (a.module.renderOrderPriority != b.module.renderOrderPriority)
                    {
                        return b.module.renderOrderPriority.CompareTo(a.module.renderOrderPriority);
                    }
                }
                if (a.sortingLayer != b.sortingLayer)
                {
                    return b.sortingLayer.CompareTo(a.sortingLayer);
                }
                if (a.sortingOrder != b.sortingOrder)
                {
                    return b.sortingOrder.CompareTo(a.sortingOrder);
                }
                if (a.depth != b.depth)
                {
                    return b.depth.CompareTo(a.depth);
                }
                if (a.distance != b.distance)
                {
                    return a.distance.CompareTo(b.distance);
                }
                return a.index.CompareTo(b.index);
            });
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
