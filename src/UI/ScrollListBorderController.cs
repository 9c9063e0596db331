/*
 * Fades the left and right border overlays of a snapping scroll list every frame, according to how
 * far the content can still scroll in each direction.
 */
using UIExtension.Controllers;
using UnityEngine;

namespace UI
{
    [RequireComponent(typeof(ScrollRectSnap))]
    public class ScrollListBorderController : MonoBehaviour
    {
        #region Unity

        [SerializeField] private CanvasGroup _leftBorder;
        [SerializeField] private CanvasGroup _rightBorder;

        private ScrollRectSnap _snap;

        #endregion

        private void Awake()
        {
            _snap = GetComponent<ScrollRectSnap>();
        }

        private void Update()
        {
            var currentOffset = _snap.content.anchoredPosition.x;
            // The fade distance is one third of a cell width, despite the variable's name.
            var halfCellSize = _snap.CellSize.x / 3f;

            var maxOffset = _snap.content.rect.width - _snap.viewport.rect.width;

            // The content's x grows more negative as it scrolls right. With a fade distance of
            // 100, an offset of -50 gives left alpha 0.5, and any offset of 0 or more hides the
            // left border.
            _leftBorder.alpha = Mathf.Abs(Mathf.Clamp(currentOffset / halfCellSize, -1f, 0f));
            // maxOffset + currentOffset is the distance still left to the right end. It reaches 0
            // at the end, which hides the right border.
            _rightBorder.alpha = Mathf.Clamp01((maxOffset + currentOffset) / halfCellSize);
        }
    }
}
