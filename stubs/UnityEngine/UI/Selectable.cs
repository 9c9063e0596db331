// Stand-in for the engine's UnityEngine.UI.Selectable: the interactable flag and selection of a control.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        [SerializeField]
        private bool m_Interactable = true;

        private readonly List<CanvasGroup> _canvasGroupCache = new List<CanvasGroup>();

        protected Selectable()
        {
        }

        public bool interactable
        {
            get { return m_Interactable; }
            // Only stores the flag, where Unity's Selectable also deselects the object when it
            // becomes non-interactable and refreshes its transition.
            set { m_Interactable = value; }
        }

        protected bool isPointerInside { get; private set; }

        protected bool isPointerDown { get; private set; }

        protected bool hasSelection { get; private set; }

        /// <summary>
        /// Ignores which button was pressed and selects nothing, where Unity's Selectable reacts
        /// only to the left button and selects an interactable control.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            isPointerDown = false;
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                t.GetComponents(_canvasGroupCache);
                for (int i = 0; i < _canvasGroupCache.Count; i++)
                {
                    if (_canvasGroupCache[i].enabled && !_canvasGroupCache[i].interactable)
                    {
                        return false;
                    }
                    if (_canvasGroupCache[i].ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
        }

        protected override void OnDisable()
        {
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            base.OnDisable();
        }
    }
}
