/*
 * Keeps a fixed-column grid's cells as wide as the grid itself. At start, and in any late update
 * where the child count has changed, it takes the container width, subtracts the gaps between
 * columns and divides the rest evenly by the column count; other constraint modes are left
 * untouched.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
[ExecuteInEditMode]
public class GridCellResizer : MonoBehaviour
{
    private GridLayoutGroup _gridLayoutGroup;
    private int _cellsCount;

    private void Start()
    {
        _gridLayoutGroup = GetComponent<GridLayoutGroup>();
        SetupCellSize();
    }

    private void LateUpdate()
    {
        if (_cellsCount != transform.childCount)
        {
            SetupCellSize();
        }
    }

    private void SetupCellSize()
    {
        _cellsCount = transform.childCount;
        if (_gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
        {
            var rectTransform = GetComponent<RectTransform>();
            // Example: width 500, spacing 10 and 4 columns give (500 - 30) / 4 = 117.5 per cell.
            // Max keeps the width from going below zero.
            var width = Mathf.Max(0, rectTransform.rect.size.x - _gridLayoutGroup.spacing.x * (_gridLayoutGroup.constraintCount - 1));
            var cellSize = _gridLayoutGroup.cellSize;
            cellSize.x = width / _gridLayoutGroup.constraintCount;
            _gridLayoutGroup.cellSize = cellSize;
        }
    }
}
