/*
 * Shows an adapter's items as an endless vertical loop over a ScrollRectSnap. The content is three
 * data lengths tall, and scrolling is kept inside the middle copy: after each drag, a position
 * outside it jumps by whole data lengths back in, which looks the same because the items repeat. A
 * small pool of item objects, enough to cover the viewport plus two, is laid out each frame on the
 * rows under the current scroll position, with data indices wrapped around the item count.
 * Subclasses call Initialize with an adapter, and nothing updates until then.
 */
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIExtension.Controllers
{
    public abstract class VerticalRoundVirtualList<TItem> : MonoBehaviour, IEndDragHandler where TItem : MonoBehaviour, IInitWithContext
    {
        [SerializeField]protected ScrollRectSnap _scroll;
        [SerializeField]private TItem _item;
        [SerializeField]private float _padding;

        private Vector2 _workingArea;

        protected MonoBehaviourPool<TItem> _items;
        private IAdapter _adapter;
        private float _itemSize;
        private float _conentSize;

        protected void Initialize(IAdapter adapter)
        {
            _adapter = adapter;

            _items = new MonoBehaviourPool<TItem>(_item, _scroll.content, 4);

            // An item taken from the pool is measured first, because the cell size, pool size and
            // content size all derive from it.
            _itemSize = GetItemSize(_items.Take());
            // A zero width turns off horizontal snapping, so the scroll snaps only to whole rows.
            _scroll.CellSize = new Vector2(0f, _itemSize);
            ReserveItemsForFillViewPort();
            UpdateContentSize();
            SetStartContentPosition();
        }

        private void SetStartContentPosition()
        {
            // Starts at the top of the middle copy, one data length into the content.
            _scroll.JumpToPosition(new Vector2(0, _itemSize * _adapter.GetCount()));
        }

        protected void JumpToItem(int index)
        {
            // Index 0 is the first row of the middle copy.
            _scroll.JumpToPosition(new Vector2(0, _conentSize + _itemSize * index));
        }

        private void UpdateContentSize()
        {
            _conentSize = _adapter.GetCount() * _itemSize;
            // Three copies of the data length. For example, 10 items of 50 give 500, a content
            // height of 1500 and a working range of 500 to 1000.
            _scroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _conentSize * 3);
            _workingArea = new Vector2(_conentSize,_conentSize*2);
        }

        private void ReserveItemsForFillViewPort()
        {
            // Enough items to cover the viewport plus two. For example, a viewport of 300 and
            // items of 50 need 8, counting the one already taken for measuring.
            var minCount  = Mathf.CeilToInt(GetRectSize(_scroll.viewport) / _itemSize) + 2;
            for (int i = _items.UsedItems.Count; i < minCount; i++)
            {
                _items.Take();
            }
        }

        private float GetRectSize(RectTransform someTransform)
        {
            return someTransform.rect.size.y;
        }

        private float GetItemSize(TItem item)
        {
            var itemTransform = item.GetComponent<RectTransform>();
            var itemSize = GetRectSize(itemTransform) + _padding;
            return itemSize;
        }

        void Update()
        {
            if (_adapter == null)
            {
                return;
            }

            UpdateItemsPositions();
        }

        protected virtual void UpdateItemsPositions()
        {
            var count = _adapter.GetCount();
            if (count == 0)
            {
                return;
            }
            // Row under the top of the view, truncated toward zero; the pooled items fill that row
            // and the ones after it.
            var centerIndex = (int)(_scroll.content.anchoredPosition.y / _itemSize);
            for (var i = centerIndex; i < centerIndex + _items.UsedItems.Count; i++)
            {
                var localIndex = i - centerIndex;
                var itemPosition = -i * _itemSize;
                // Wraps any row, including negative ones, into the data range. With 5 items, row 7
                // shows item 2 and row -1 shows item 4.
                var itemIndex = (i % count + count) % count;

                var item = _items.UsedItems[localIndex];
                item.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, itemPosition);
                item.InitWithContext(_adapter.GetItem(itemIndex));
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_adapter == null)
            {
                return;
            }

            // With the numbers above, 450 jumps to 950, and 1100 jumps to 1100 % 500 + 500 = 600.
            // Each lands on the same item in the middle copy and is then snapped to the row grid.
            if (_scroll.content.anchoredPosition.y  < _workingArea.x)
            {
                _scroll.JumpToPosition(new Vector2(0, _conentSize + _scroll.content.anchoredPosition.y));
            }
            if (_scroll.content.anchoredPosition.y > _workingArea.y)
            {
                _scroll.JumpToPosition(new Vector2(0, _scroll.content.anchoredPosition.y % _conentSize + _conentSize));
            }

        }
    }
}
