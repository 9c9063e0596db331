// Stand-in for the engine's UnityEngine.UI.GridLayoutGroup: places the children in cells of one size, row by row from the upper left.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        [SerializeField]
        protected Vector2 m_CellSize = new Vector2(100f, 100f);

        [SerializeField]
        protected Vector2 m_Spacing = Vector2.zero;

        [SerializeField]
        protected Constraint m_Constraint = Constraint.Flexible;

        [SerializeField]
        protected int m_ConstraintCount = 2;

        protected GridLayoutGroup()
        {
        }

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { SetProperty(ref m_CellSize, value); }
        }

        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { SetProperty(ref m_Spacing, value); }
        }

        public Constraint constraint
        {
            get { return m_Constraint; }
            set { SetProperty(ref m_Constraint, value); }
        }

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); }
        }

        private int ColumnCount()
        {
            int count = rectChildren.Count;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                return m_ConstraintCount;
            }
            if (m_Constraint == Constraint.FixedRowCount)
            {
                return Mathf.Max(1, Mathf.CeilToInt(count / (float)m_ConstraintCount));
            }
            float width = rectTransform.rect.size.x;
            return Mathf.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            // A flexible grid prefers one column in this stub, while Unity prefers the square root
            // of the child count rounded up, for example 3 columns for 7 children.
            int columns = m_Constraint == Constraint.Flexible ? 1 : ColumnCount();
            float size = padding.horizontal + (cellSize.x + spacing.x) * columns - spacing.x;
            SetLayoutInputForAxis(size, size, -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int columns = ColumnCount();
            // For a fixed row count this gives ceil(n / ceil(n / k)) rows, for example 3 rows for
            // 5 children with k = 4, where Unity uses k itself.
            int rows = Mathf.CeilToInt(rectChildren.Count / (float)columns);
            float size = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            SetLayoutInputForAxis(size, size, -1, 1);
        }

        public override void SetLayoutHorizontal()
        {
            SetCellsAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            SetCellsAlongAxis(1);
        }

        private void SetCellsAlongAxis(int axis)
        {
            int columns = ColumnCount();
            int rows = Mathf.Max(1, Mathf.CeilToInt(rectChildren.Count / (float)columns));
            int usedColumns = Mathf.Min(columns, rectChildren.Count);
            Vector2 requiredSpace = new Vector2(usedColumns * cellSize.x + (usedColumns - 1) * spacing.x, rows * cellSize.y + (rows - 1) * spacing.y);
            float startX = GetStartOffset(0, requiredSpace.x);
            float startY = GetStartOffset(1, requiredSpace.y);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                int column = i % columns;
                int row = i / columns;
                if (axis == 0)
                {
                    SetChildAlongAxis(rectChildren[i], 0, startX + (cellSize.x + spacing.x) * column, cellSize.x);
                }
                else
                {
                    SetChildAlongAxis(rectChildren[i], 1, startY + (cellSize.y + spacing.y) * row, cellSize.y);
                }
            }
        }
    }
}
