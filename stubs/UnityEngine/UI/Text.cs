// Stand-in for the engine's UnityEngine.UI.Text: holds its string and settings; the mesh is one plain quad per character.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutElement
    {
        [TextArea(3, 10)]
        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private int m_FontSize = 14;

        [SerializeField]
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        [SerializeField]
        private bool m_BestFit;

        [SerializeField]
        private float m_LineSpacing = 1f;

        protected Text()
        {
        }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text))
                    {
                        return;
                    }
                    m_Text = string.Empty;
                    SetVerticesDirty();
                }
                else if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set
            {
                if (m_FontSize == value)
                {
                    return;
                }
                m_FontSize = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set
            {
                if (m_Alignment == value)
                {
                    return;
                }
                m_Alignment = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set
            {
                m_BestFit = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        private float CharWidth
        {
            get { return m_FontSize * 0.5f; }
        }

        private float LineHeight
        {
            get { return m_FontSize * m_LineSpacing; }
        }

        /// <summary>
        /// Uses no alignment, best fit or wrapping: every character, spaces too, gets a quad
        /// fontSize tall and half as wide, laid left to right from the rect's top-left corner,
        /// where Unity's Text places font glyphs by their metrics, the alignment and wrapping.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
            if (string.IsNullOrEmpty(m_Text))
            {
                return;
            }
            Rect rect = rectTransform == null ? new Rect() : rectTransform.rect;
            Color32 color32 = color;
            float x = rect.xMin;
            float y = rect.yMax;
            for (int i = 0; i < m_Text.Length; i++)
            {
                if (m_Text[i] == '\n')
                {
                    x = rect.xMin;
                    y -= LineHeight;
                    continue;
                }
                int start = toFill.currentVertCount;
                toFill.AddVert(new Vector3(x, y - m_FontSize), color32, new Vector2(0f, 0f));
                toFill.AddVert(new Vector3(x, y), color32, new Vector2(0f, 1f));
                toFill.AddVert(new Vector3(x + CharWidth, y), color32, new Vector2(1f, 1f));
                toFill.AddVert(new Vector3(x + CharWidth, y - m_FontSize), color32, new Vector2(1f, 0f));
                toFill.AddTriangle(start, start + 1, start + 2);
                toFill.AddTriangle(start + 2, start + 3, start);
                x += CharWidth;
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

        /// <summary>
        /// Counts characters instead of measuring glyphs as Unity does: with fontSize 14 each
        /// character is 7 wide, so "ab", a line break, then "cde" is 3 × 7 = 21 wide and, below, 2
        /// lines × 14 × lineSpacing 1 = 28 high.
        /// </summary>
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in (m_Text ?? string.Empty).Split('\n'))
                {
                    longest = Mathf.Max(longest, line.Length);
                }
                return longest * CharWidth;
            }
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
            get { return string.IsNullOrEmpty(m_Text) ? 0f : m_Text.Split('\n').Length * LineHeight; }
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
