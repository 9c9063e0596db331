/*
 * Base for a recycling list that lays items along one axis of a ScrollRect: horizontal if that
 * ScrollRect scrolls horizontally, vertical otherwise. Only about a viewport's worth of item
 * objects plus two exist. As the content scrolls, LateUpdate moves objects from one end of
 * _visibleItems to the other and rebinds them to neighbouring data indices through the abstract
 * UpdateItem. SetAdapter only flags a rebuild, which LateUpdate performs before anything else and
 * then reports through Initialized. Along the list axis an item's position is its index times
 * GetSize, which is negative for vertical lists, so items run downward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UIExtension.Mono;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Subjects;
using Component = UnityEngine.Component;
using Object = UnityEngine.Object;
using Rect = UnityEngine.Rect;
using Transform = UnityEngine.Transform;

namespace UIExtension.Controllers
{
    public abstract class VirtualList : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Prefab instantiated for each visible item, and once more for measuring.
        /// </summary>
        public GameObject Item;
        /// <summary>
        /// Its ScrollRect component supplies the content and the axis flags, and its rect's width
        /// or height is the viewport size.
        /// </summary>
        public RectTransform ScrollRect;

        [SerializeField]
        private float _padding;
        /// <summary>
        /// Distance from the content origin to the first item along the list axis.
        /// </summary>
        [SerializeField]
        private float _contentOffset;

        private bool _horizontal;
        private bool _vertical;

        private RectTransform _content;

        /// <summary>
        /// Set by SetAdapter and consumed by the next LateUpdate, which rebuilds the list.
        /// </summary>
        private bool _shouldInit;

        #endregion Fields

        #region Abstract methods

        protected abstract void UpdateItem(GameObject go, object data);

        #endregion Abstract methods

        #region Private fields

        /// <summary>
        /// Number of item objects kept alive; InitList sets it.
        /// </summary>
        private int _countOfVisibleItems = 1;

        /// <summary>
        /// Starts as an empty stub so LateUpdate can read a count before any adapter is set.
        /// </summary>
        protected IAdapter _adapter = new StubAdapter();

        /// <summary>
        /// Item objects in list order; the first one holds the lowest data index shown.
        /// </summary>
        private readonly LinkedList<GameObject> _visibleItems = new LinkedList<GameObject>();
        private Vector2 _itemSize = Vector2.zero;
        /// <summary>
        /// Data last bound to each item object; GetItemIndex turns it back into an index through
        /// the adapter.
        /// </summary>
        private Dictionary<GameObject, object> _map = new Dictionary<GameObject, object>();
        private UnityBehavior<bool> _isInitialzed = new UnityBehavior<bool>(false);

        #endregion Private fields

        #region Public properties

        public UnityBehavior<bool> Initialized
        {
            get { return _isInitialzed; }
        }

        /// <summary>
        /// Deferred LINQ projection, so each enumeration reflects the list at that moment.
        /// </summary>
        public IEnumerable<Transform> VisibleItemsTransform
        {
            get { return _visibleItems.Select(item => item.transform); }
        }

        #endregion Public properties

        #region MonoBehaviour Events

        protected virtual void Awake()
        {
            Initialize();
        }

        protected virtual void OnDisable()
        {
            // Disabling publishes false, and nothing publishes true again until another rebuild.
            Initialized.OnNext(false);
        }

        #endregion MonoBehaviour Events

        #region List Construction

        /// <summary>
        /// Must run before any rebuild, because InitList and the position helpers use the cached
        /// content and axis flags.
        /// </summary>
        protected void Initialize()
        {
            var rect = ScrollRect.GetComponent<ScrollRect>();
            _content = rect.content;

            _horizontal = rect.horizontal;
            _vertical = rect.vertical;
        }


        protected virtual void SetAdapter(IAdapter adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException("adapter");
            }

            // Subscribers see false until the deferred rebuild finishes and publishes true.
            Initialized.OnNext(false);
            _shouldInit = true;

            _adapter = adapter;
        }

        /// <summary>
        /// Destroys every child of the content and rebuilds the items from scratch around the
        /// current scroll position.
        /// </summary>
        private void InitList()
        {
            _map.Clear();
            _visibleItems.Clear();
            Assets.Scripts.Common.Utils.DestroyAllChilds(_content.transform, _ => true);

            // find out item size, kind of hacky solution, but I still could not get sizeDelta from RectTransform and there is a
            // bag on Unity's forum when RectTransform.sizeDelta being set all the LayoutGroups are inconsistent with each other.
            var fake = Instantiate(Item);
            fake.transform.SetParent(_content.transform, false);

            var rect = fake.GetComponent<RectTransform>().rect;
            // Padding is added once per item, so it acts as the gap between neighbours.
            _itemSize = new Vector2(rect.width + _padding, rect.height + _padding);

            Destroy(fake);

            var scrollRect = ScrollRect.GetComponent<ScrollRectSnap>();
            if (scrollRect != null)
            {
                // Snapping then lands on whole items.
                scrollRect.CellSize = _itemSize;
            }

            var contentSizeDelta = _content.sizeDelta;
            var contentSize = GetContentSize();
            var sctollRectSize = GetScrollRectSize();
            var itemSize = GetSize();
            // Viewport length over item length, rounded to nearest, plus two spare items. For
            // example, 400 over 90 gives 4 + 2 = 6.
            _countOfVisibleItems = (int) (Mathf.Abs(sctollRectSize/itemSize) + 0.5f) + 2;

            // Only the list axis is resized. For vertical lists GetContentSize is negative, so it
            // is negated here.
            _content.sizeDelta = new Vector2(_horizontal ? contentSize : contentSizeDelta.x,
                _vertical ? -contentSize : contentSizeDelta.y);

            var position = Mathf.Abs(GetPosition());

            // Finds the first index under the current scroll and caps the last at the item count.
            // The first is then pulled back so a full set is still built near the end. For
            // example, 20 items, position 1500, size 90 and 6 visible give first 16 and last 20,
            // for a final range of 14 to 19.
            var firstToRender = (int) (position/Mathf.Abs(itemSize));
            var lastToRender = Mathf.Min(_adapter.GetCount(), firstToRender + _countOfVisibleItems);
            var firstToRenderClamped = Mathf.Max(0, lastToRender - _countOfVisibleItems);

            var movement = GetComponent<ListItemsMovement>();
            // New items start at the ListItemsMovement InitialAlpha only while that component is
            // present and not yet initialized.
            var isAlpha = movement != null && !movement.Initialized;

            for (var i = firstToRenderClamped; i < lastToRender; i++)
            {
                var go = Instantiate(Item);
                go.transform.SetParent(_content, false);

                go.GetComponent<RectTransform>().localPosition = new Vector2(
                    _horizontal ? _contentOffset + _itemSize.x*i : 0,
                    _vertical ? _contentOffset - _itemSize.y*i : 0);

                SetItem(go, _adapter.GetItem(i));

                _visibleItems.AddLast(go);

                if (isAlpha)
                {
                    SetInitialAlpha(go, movement.InitialAlpha);
                }
            }

            if (_visibleItems.Count == 0)
            {
                Debug.LogWarning("VirtualList is empty!");
            }
        }

        public void JumpToItemCenter(int itemNumber)
        {
            if (_adapter == null || _adapter.GetCount() == 0)
            {
                return;
            }

            var contentSize = Mathf.Abs(GetContentSize());

            // Content shorter than the viewport is shown from the start.
            if (contentSize < GetScrollRectSize())
            {
                SetPosition(0);
                return;
            }

            var itemSize = Mathf.Abs(GetSize());
            itemNumber = Mathf.Clamp(itemNumber, 0, _adapter.GetCount() - 1);

            // Aligns the item's start with the viewport start, then moves back by half the space
            // left around it, then keeps the result within the content. For example, item 100,
            // viewport 400 and item number 5 give -500 + 150 = -350.
            var position = -itemSize*itemNumber - (itemSize - GetScrollRectSize())/2;

            position = Mathf.Clamp(position, GetScrollRectSize() - contentSize, 0);

            // Vertical content scrolls with positive y, so the sign flips.
            if (_vertical)
            {
                position = -position;
            }

            SetPosition(position);
        }

        private void SetInitialAlpha(GameObject item, float alpha)
        {
            var group = item.GetComponent<CanvasGroup>();
            if (group != null)
            {
                item.GetComponent<CanvasGroup>().alpha = alpha;
            }
        }

        #endregion List Construction

        #region List Animation

        private void LateUpdate()
        {
            if (_shouldInit)
            {
                // The rebuild, the animator refresh and the true notification happen in that
                // order, before recycling, so the recyclers below work on the new item objects.
                InitList();
                ForceUpdateAnimators();
                Initialized.OnNext(true);
                _shouldInit = false;
            }

            // Stops here for an empty list, which also keeps the recyclers from reading an empty
            // _visibleItems.
            if (_adapter.GetCount() == 0)
            {
                return;
            }

            UpdateFirstItem();
            UpdateLastItem();

            // Window of item starts that are fully visible, in content coordinates along the list
            // axis. For example, a vertical list with position 300, size -90, viewport 400 and
            // padding 10 gives a max of -300 and a min of -300 + 90 - 400 + 10 = -600.
            var itemSize = GetSize();
            var minItemViewportPosition = 0f;
            var maxItemViewportPosition = 0f;
            if (_horizontal)
            {
                minItemViewportPosition = -GetPosition();
                maxItemViewportPosition = minItemViewportPosition - itemSize + GetScrollRectSize() + _padding;
            }
            if (_vertical)
            {
                maxItemViewportPosition = -GetPosition();
                minItemViewportPosition = maxItemViewportPosition - itemSize - GetScrollRectSize() + _padding;
            }

            foreach (var item in _visibleItems)
            {
                var itemIndex = GetItemIndex(item);
                var alpha = 1f;
                // Items outside the window fade linearly over one item length. In the example, an
                // item at -270 is 30 past the max and gets 1 - 30/90 ≈ 0.67.
                var itemPosition = itemIndex*itemSize;

                if (itemPosition < minItemViewportPosition)
                {
                    alpha = 1f - Mathf.Clamp01(Mathf.Abs((itemPosition - minItemViewportPosition)/itemSize));
                }
                else if (itemPosition > maxItemViewportPosition)
                {
                    alpha = 1f - Mathf.Clamp01(Mathf.Abs((itemPosition - maxItemViewportPosition)/itemSize));
                }

                RepaintItem(item, alpha);

                // The centered value is 0 at either window edge, rises to 1 at the middle and is
                // -1 for items outside the window. In the example, an item at -450 gets 150/150 =
                // 1.
                var centerPosition = maxItemViewportPosition - minItemViewportPosition;
                var halfCenter = centerPosition/2;
                var centerDistance = itemPosition - minItemViewportPosition;
                if (centerDistance > halfCenter)
                {
                    centerDistance = centerPosition - centerDistance;
                }

                var centeredAlpha = (itemPosition < minItemViewportPosition || itemPosition > maxItemViewportPosition)
                    ? -1f
                    : Mathf.Clamp01(Mathf.Abs(centerDistance/halfCenter));
                CenteredRepaintItem(item, centeredAlpha);
            }
        }

        /// <summary>
        /// Advances every child Animator of each visible item by zero time, so newly created items
        /// show their evaluated state at once.
        /// </summary>
        private void ForceUpdateAnimators()
        {
            foreach (var visibleItem in _visibleItems)
            {
                var animators = visibleItem.GetComponentsInChildren<Animator>();

                if (animators == null)
                {
                    continue;
                }

                foreach (var animator in animators)
                {
                    animator.Update(0);
                }
            }
        }

        /// <summary>
        /// Works only for items bound through SetItem, because the lookup goes through _map.
        /// </summary>
        protected int GetItemIndex(GameObject item)
        {
            return _adapter.GetIndex(_map[item]);
        }

        protected float GetPosition()
        {
            return _horizontal ? _content.anchoredPosition.x : _content.anchoredPosition.y;
        }

        protected void SetPosition(float position)
        {
            var anchored = _content.anchoredPosition;
            // Writes only the list axis: x for horizontal lists, y otherwise.
            anchored[_horizontal ? 0 : 1] = position;
            _content.anchoredPosition = anchored;

            var scroll = ScrollRect.GetComponent<ScrollRectSnap>();
            if (scroll != null)
            {
                // When a ScrollRectSnap is present, the position also passes through its
                // JumpToPosition, which rounds it to the cell grid.
                scroll.JumpToPosition(anchored);
            }
        }

        protected float GetSize()
        {
            // Negative for vertical lists, matching items placed downward from the content origin.
            return _horizontal ? _itemSize.x : -_itemSize.y;
        }

        private float GetContentSize()
        {
            // Drops the last item's trailing padding. For example, a horizontal list of 10 items
            // of 100 with offset 20 and padding 10 gives 1010.
            return GetSize()*_adapter.GetCount() + _contentOffset - _padding;
        }

        private float GetScrollRectSize()
        {
            var rect = ScrollRect.rect;
            return _horizontal ? rect.width : rect.height;
        }

        /// <summary>
        /// Handles scrolling forward: while the index after the last visible item starts before the
        /// threshold, the first object moves to the end and is rebound to that index. For example,
        /// horizontal size 100, 6 visible and position -1000 give a threshold of 1500. With items 0
        /// to 5 shown, objects cycle until items 9 to 14 are bound and index 15 at 1500 stops the
        /// loop. It never goes past the last data index.
        /// </summary>
        private void UpdateFirstItem()
        {
            var firstItem = _visibleItems.First.Value;
            var lastItem = _visibleItems.Last.Value;

            var lastIndex = _adapter.GetIndex(_map[lastItem]);
            var firstIndex = lastIndex + 1;
            var countOfVisible = _countOfVisibleItems;

            var minContentPosition = GetSize()*(countOfVisible - 1) - GetPosition();
            for (; lastIndex < _adapter.GetCount() - 1; lastIndex = firstIndex, firstIndex++)
            {
                var contentPosition = _contentOffset + GetSize()*firstIndex;
                if (_horizontal && contentPosition >= minContentPosition) break;
                if (_vertical && contentPosition <= minContentPosition) break;

                _visibleItems.RemoveFirst();
                _visibleItems.AddLast(firstItem);
                SetItem(firstItem, _adapter.GetItem(firstIndex));
                firstItem.GetComponent<RectTransform>().localPosition = new Vector2(_horizontal ? contentPosition : 0,
                    _vertical ? contentPosition : 0);

                firstItem = _visibleItems.First.Value;
            }
        }

        /// <summary>
        /// Mirrors the forward case for scrolling back: while the index before the first visible
        /// item lies past the threshold -(size + position), the last object moves to the front with
        /// that index. Continuing the example, scrolling back to -500 gives a threshold of 400, so
        /// items 8 down to 5 are brought in and index 4 at 400 stops the loop. It never goes below
        /// index 0.
        /// </summary>
        private void UpdateLastItem()
        {
            var firstItem = _visibleItems.First.Value;
            var lastItem = _visibleItems.Last.Value;

            var firstIndex = _adapter.GetIndex(_map[firstItem]);
            var lastIndex = firstIndex - 1;

            var maxContentPosition = -(GetSize() + GetPosition());

            for (; firstIndex > 0; firstIndex = lastIndex, lastIndex--)
            {
                var contentPosition = _contentOffset + GetSize()*lastIndex;
                if (_horizontal && contentPosition <= maxContentPosition) break;
                if (_vertical && contentPosition >= maxContentPosition) break;

                _visibleItems.RemoveLast();
                _visibleItems.AddFirst(lastItem);
                SetItem(lastItem, _adapter.GetItem(lastIndex));
                lastItem.GetComponent<RectTransform>().localPosition = new Vector2(_horizontal ? contentPosition : 0,
                    _vertical ? contentPosition : 0);

                lastItem = _visibleItems.Last.Value;
            }
        }

        private void SetItem(GameObject item, object data)
        {
            // The data is recorded before UpdateItem runs, so a subclass can already resolve the
            // item's index inside it.
            _map[item] = data;
            UpdateItem(item, data);
        }

        /// <summary>
        /// Hook that receives an edge-fade value from 0 to 1 each frame; empty by default.
        /// </summary>
        protected virtual void RepaintItem(GameObject item, float value)
        {
        }

        /// <summary>
        /// Hook that receives the centered value, or -1 when the item is outside the
        /// full-visibility window; empty by default.
        /// </summary>
        protected virtual void CenteredRepaintItem(GameObject item, float value)
        {
        }

        #endregion List Animation
    }
}
