// Stand-in for the engine's UnityEngine.UI.Image: holds its sprite and fill settings and builds a plain quad.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type
        {
            /// <summary>
            /// Only Simple exists in this stub, unlike Unity, which also has Sliced, Tiled and
            /// Filled, so the Filled modes that fillAmount drives in Unity have no counterpart
            /// here.
            /// </summary>
            Simple = 0
        }

        [SerializeField]
        private Sprite m_Sprite;

        [SerializeField]
        private Type m_Type = Type.Simple;

        [SerializeField]
        private bool m_PreserveAspect;

        [Range(0f, 1f)]
        [SerializeField]
        private float m_FillAmount = 1f;

        private Sprite _overrideSprite;

        protected Image()
        {
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                {
                    return;
                }
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get { return _overrideSprite == null ? sprite : _overrideSprite; }
            set
            {
                if (_overrideSprite == value)
                {
                    return;
                }
                _overrideSprite = value;
                SetAllDirty();
            }
        }

        public Type type
        {
            get { return m_Type; }
            set
            {
                if (m_Type == value)
                {
                    return;
                }
                m_Type = value;
                SetVerticesDirty();
            }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set
            {
                if (m_PreserveAspect == value)
                {
                    return;
                }
                m_PreserveAspect = value;
                SetVerticesDirty();
            }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (m_FillAmount == clamped)
                {
                    return;
                }
                m_FillAmount = clamped;
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture
        {
            get
            {
                Sprite active = overrideSprite;
                if (active == null)
                {
                    return material != null && material.mainTexture != null ? material.mainTexture : s_WhiteTexture;
                }
                return active.texture;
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
            get { return 0f; }
        }

        public virtual float preferredWidth
        {
            // This uses the sprite's rect in pixels, while Unity divides it by the sprite's pixels
            // per unit over the canvas reference pixels per unit, so the two agree only when that
            // ratio is 1.
            get { return overrideSprite == null ? 0f : overrideSprite.rect.size.x; }
        }

        public virtual float flexibleWidth
        {
            get { return -1f; }
        }

        public virtual float minHeight
        {
            get { return 0f; }
        }

        public virtual float preferredHeight
        {
            get { return overrideSprite == null ? 0f : overrideSprite.rect.size.y; }
        }

        public virtual float flexibleHeight
        {
            get { return -1f; }
        }

        public virtual int layoutPriority
        {
            get { return 0; }
        }
    }
}
