// Stand-in for the engine's UnityEngine.UI.LayoutElement: sizes that override the ones of the other layout elements.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [ExecuteAlways]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField]
        private bool m_IgnoreLayout;

        [SerializeField]
        private float m_MinWidth = -1f;

        [SerializeField]
        private float m_MinHeight = -1f;

        [SerializeField]
        private float m_PreferredWidth = -1f;

        [SerializeField]
        private float m_PreferredHeight = -1f;

        [SerializeField]
        private float m_FlexibleWidth = -1f;

        [SerializeField]
        private float m_FlexibleHeight = -1f;

        [SerializeField]
        private int m_LayoutPriority = 1;

        protected LayoutElement()
        {
        }

        public virtual bool ignoreLayout
        {
            get { return m_IgnoreLayout; }
            set
            {
                // Every setter in this stub marks the layout dirty even when the value is
                // unchanged, unlike Unity, whose setters do so only on a change.
                m_IgnoreLayout = value;
                SetDirty();
            }
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth
        {
            get { return m_MinWidth; }
            set
            {
                m_MinWidth = value;
                SetDirty();
            }
        }

        public virtual float minHeight
        {
            get { return m_MinHeight; }
            set
            {
                m_MinHeight = value;
                SetDirty();
            }
        }

        public virtual float preferredWidth
        {
            get { return m_PreferredWidth; }
            set
            {
                m_PreferredWidth = value;
                SetDirty();
            }
        }

        public virtual float preferredHeight
        {
            get { return m_PreferredHeight; }
            set
            {
                m_PreferredHeight = value;
                SetDirty();
            }
        }

        public virtual float flexibleWidth
        {
            get { return m_FlexibleWidth; }
            set
            {
                m_FlexibleWidth = value;
                SetDirty();
            }
        }

        public virtual float flexibleHeight
        {
            get { return m_FlexibleHeight; }
            set
            {
                m_FlexibleHeight = value;
                SetDirty();
            }
        }

        public virtual int layoutPriority
        {
            get { return m_LayoutPriority; }
            set
            {
                m_LayoutPriority = value;
                SetDirty();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            SetDirty();
            base.OnDisable();
        }

        /// <summary>
        /// Unity's LayoutElement also marks itself dirty when its parent changes or when animation
        /// properties are applied, and this stub has no such handlers.
        /// </summary>
        protected void SetDirty()
        {
            if (!IsActive())
            {
                return;
            }
            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }
    }
}
