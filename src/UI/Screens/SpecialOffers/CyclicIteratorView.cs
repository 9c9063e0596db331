/*
 * Runs an endless three-cell carousel that recycles its cells as they are dragged. Initialize
 * fills the cells with the iterator's previous, current and next items and stores callbacks that
 * step the iterator when a cell is reused. Dragging moves all cells. Each LateUpdate fades the
 * cells by their distance from the viewport centre, and when an end cell becomes the closest one
 * it moves the opposite end cell across and refills it. OnEndDrag and the swipe methods start a
 * SmoothDamp coroutine that slides every cell until the target is centred. Initialize must run
 * before the first LateUpdate or drag, since both read _visibleCells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static ServerSide.UserInfoComponents.MultiOffers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Screens.SpecialOffers
{
    public class CyclicIteratorView : MonoBehaviour, IEndDragHandler, IBeginDragHandler, IDragHandler, IDisposable
    {
        private enum Direction
        { 
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Pairs a cell's RectTransform with the CanvasGroup used to fade it.
        /// </summary>
        private sealed class Cell
        {
            public RectTransform Transform;
            public CanvasGroup  CanvasGroup;
        }
        
        [SerializeField] private RectTransform _viewport;
        [SerializeField] private GameObject _cellTemplate;
        /// <summary>
        /// Horizontal is 0 and Vertical is 1, and GetDirections depends on these values.
        /// </summary>
        [SerializeField] private Direction _direction;
        [SerializeField] private float _spacing;
        [SerializeField] private float _padding;
        [SerializeField] private float _smoothDampDuration = 0.1f;
        /// <summary>
        /// Sampled at the distance from the centre divided by the cell width, clamped to 0..1.
        /// </summary>
        [SerializeField] private AnimationCurve _alphaAnimation;
        /// <summary>
        /// While the snap target is farther than this, _snapping stays true and SwipeLeft and
        /// SwipeRight are ignored.
        /// </summary>
        [SerializeField] private float _snapLockTolerance = 0.1f;
        [SerializeField] private float _dragSpeed = 1.5f;
        /// <summary>
        /// The snap area is the viewport scaled by 1 + factor. With 0.6, a viewport 1000 wide gives
        /// an area 1600 wide, so a neighbour whose centre lies within 800 of the viewport centre is
        /// snapped to.
        /// </summary>
        [SerializeField] private float _snapAreaExpansionFactor = 0.6f;

        /// <summary>
        /// Ordered along the axis, with the cell before the centre first and the one after it last.
        /// Recycling only moves cells between the ends, so the count stays at three.
        /// </summary>
        private LinkedList<Cell> _visibleCells;
        /// <summary>
        /// One cell spans the whole viewport along the scroll axis.
        /// </summary>
        private float _cellSize;
        
        private bool _snapping;
        /// <summary>
        /// Shared by every snap and passed by ref to SmoothDamp across frames.
        /// </summary>
        private float _velocity;
        
        private Cell _central;
        private Coroutine _snapCoroutine;

        /// <summary>
        /// Reused buffers for GetWorldCorners. Corner 0 is bottom-left and corner 2 is top-right,
        /// so their midpoint is the centre.
        /// </summary>
        private Vector3[] _cellWorldCorners = new Vector3[4];
        private Vector3[] _viewportWorldCorners = new Vector3[4];
        
        private Action<GameObject> _onUpdateFirst;
        private Action<GameObject> _onUpdateLast;

        public void Initialize<T>(CyclicIterator<T> iterator, Action<GameObject, T> onInitialize) where T: class
        {
            _snapping = false;
            // Each callback moves the iterator one step before filling the recycled cell, so the
            // iterator follows the cell that has moved to the centre.
            _onUpdateFirst = cellGO =>
                                {
                                    iterator.MovePrevious();
                                    onInitialize(cellGO, iterator.Previous);
                                };
            _onUpdateLast = cellGO =>
                            {
                                iterator.MoveNext();
                                onInitialize(cellGO, iterator.Next);
                            };
            
            _visibleCells = new LinkedList<Cell>();
            var viewportRectSize = _viewport.rect.size;
            _cellSize = _direction == Direction.Horizontal ? viewportRectSize.x : viewportRectSize.y;

            // Index 1 holds the current item, so the middle cell becomes _central.
            var currentViewItems = new[] {iterator.Previous, iterator.Current, iterator.Next};
            for (var i = 0; i < 3; i++)
            {
                var cell = CreateCell(_viewport.rect.size);
                _visibleCells.AddLast(cell);
                if (onInitialize != null)
                {
                    onInitialize(cell.Transform.gameObject, currentViewItems[i]);
                }

                if (i == 1)
                {
                    _central = cell;
                }
            }
        }

        public void Dispose()
        {
            // Returns early when Initialize never ran. After one call the list is empty, so a
            // second call does nothing.
            if(_visibleCells == null)
                return;

            foreach (var cell in _visibleCells)
            {
                // The root of each cell template must have a component that implements
                // IDisposable; otherwise GetComponent returns null and this line throws.
                cell.Transform.GetComponent<IDisposable>().Dispose();
                Destroy(cell.Transform.gameObject);
            }
            _visibleCells.Clear();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // A new drag makes both neighbours snappable again and stops any running snap, so the
            // drag and a snap never move the cells at once.
            _canSnapFirst = true;
            _canSnapLast = true;
            StopSnapping();
        }

        public void OnDrag(PointerEventData eventData)
        {
            var delta = _direction == Direction.Horizontal ? eventData.delta.x : eventData.delta.y;
            var directions = GetDirections();
            foreach (var visibleCell in _visibleCells)
            {
                var cellTransform = visibleCell.Transform;
                // The delta from the pointer along the axis, scaled by _dragSpeed, is added to
                // localPosition; directions zeroes the other axis.
                cellTransform.localPosition += _dragSpeed * delta * directions;
            }
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            _viewport.GetWorldCorners(_viewportWorldCorners);
            var viewportCenter = (_viewportWorldCorners[0] + _viewportWorldCorners[2]) / 2;

            var viewportSize = _viewportWorldCorners[2] - _viewportWorldCorners[0];
            var snapAreaSize = (1 + _snapAreaExpansionFactor) * viewportSize;
            var snapArea = new Rect {size = snapAreaSize, center = viewportCenter};

            // Last is tested first, so when both neighbour centres lie in the snap area the next
            // cell wins. Ends that recycling has marked unsnappable are skipped, and if neither
            // neighbour qualifies the carousel returns to the centre cell.
            if(_canSnapLast && snapArea.Contains(GetCellCenter(_visibleCells.Last.Value)))
                Snap(_visibleCells.Last.Value);
            else if (_canSnapFirst && snapArea.Contains(GetCellCenter(_visibleCells.First.Value)))
                Snap(_visibleCells.First.Value);
            else
                Snap(_central);
        }

        [ContextMenu(nameof(SwipeLeft))]
        public void SwipeLeft()
        {
            // Swiping left brings the last cell to the centre, but only once no snap is still far
            // from its target.
            if(_snapping == false)
                Snap(_visibleCells.Last.Value);
        }
        
        [ContextMenu(nameof(SwipeRight))]
        public void SwipeRight()
        {
            if(_snapping == false)
                Snap(_visibleCells.First.Value);
        }

        private void UpdateLast()
        {
            // Now that the centre has moved forward, snapping back to the first end stays off
            // until the next drag begins.
            _canSnapFirst = false;
            _canSnapLast = true;
            var directions = GetDirections();
            _central = _visibleCells.Last.Value;
            
            var newLast = _visibleCells.First.Value;
            _visibleCells.RemoveFirst();
            _visibleCells.AddLast(newLast);
            newLast.Transform.SetAsLastSibling();
            // The old first cell jumps past the others. With 3 cells it moves 3 × (size + spacing);
            // the 3 is the count in the list, which still holds the cell being moved.
            newLast.Transform.transform.localPosition += directions * ((_cellSize + _spacing) * _visibleCells.Count);
            _onUpdateLast?.Invoke(newLast.Transform.gameObject);
        }

        private void UpdateFirst()
        {
            _canSnapFirst = true;
            _canSnapLast = false;
            
            var directions = GetDirections();
            _central = _visibleCells.First.Value;
            
            var newFirst = _visibleCells.Last.Value;
            _visibleCells.RemoveLast();
            _visibleCells.AddFirst(newFirst);
            newFirst.Transform.SetAsFirstSibling();
            // The mirror image of UpdateLast: the last cell jumps three cell-plus-spacing steps
            // back to become the new first.
            newFirst.Transform.transform.localPosition -= directions * ((_cellSize + _spacing) * _visibleCells.Count);
            _onUpdateFirst?.Invoke(newFirst.Transform.gameObject);
        }

        private Vector3 GetDirections()
        {
            var index = (int) _direction;
            // Horizontal (0) gives (1, 0) and Vertical (1) gives (0, 1).
            return new Vector3(1 - index, index);
        }

        private void LateUpdate()
        {
            _viewport.GetWorldCorners(_viewportWorldCorners);
            
            var viewportCenter = (_viewportWorldCorners[0] + _viewportWorldCorners[2]) / 2;

            var closest = _visibleCells.First.Value;
            var minDistance = float.MaxValue;
            foreach (var visibleCell in _visibleCells)
            {
                visibleCell.Transform.GetWorldCorners(_cellWorldCorners);
                var cellCenter = (_cellWorldCorners[0] + _cellWorldCorners[2]) / 2;
                var cellSize = _cellWorldCorners[2] - _cellWorldCorners[0];

                var distance = Vector3.Distance(cellCenter, viewportCenter);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closest = visibleCell;
                }

                // The divisor is the cell's world width on both axes. For a width of 500 and a
                // distance of 250, the curve is sampled at 0.5.
                var clampedDistance = Mathf.Clamp01(distance / cellSize.x);
                var alpha = _alphaAnimation.Evaluate(clampedDistance);
                visibleCell.CanvasGroup.alpha = alpha;
            }

            // Once an end cell is the closest, the list rotates so that cell sits in the middle,
            // and the second test then fails for that frame.
            if(closest == _visibleCells.Last.Value)
                UpdateLast();
            
            if(closest == _visibleCells.First.Value)
                UpdateFirst();
        }

        private void Snap(Cell target)
        {
            StopSnapping();
            // Only one snap coroutine runs at a time, because the previous one is stopped first.
            _snapCoroutine = StartCoroutine(SnapRoutine(target));
        }

        private void StopSnapping()
        {
            if(_snapCoroutine != null)
                StopCoroutine(_snapCoroutine);
            
            _snapping = false;
        }

        private bool _canSnapFirst;
        private bool _canSnapLast;
        
        private IEnumerator SnapRoutine(Cell target)
        {
            _viewport.GetWorldCorners(_viewportWorldCorners);
            var viewportCenter = (_viewportWorldCorners[0] + _viewportWorldCorners[2]) / 2;

            var targetCenter = GetCellCenter(target);
            var distance = Vector3.Distance(targetCenter, viewportCenter);
            while (distance > 0.01f)
            {
                _snapping = distance > _snapLockTolerance;

                var delta = Vector3.zero;
                if (_direction == Direction.Horizontal)
                {
                    // Each frame SmoothDamp moves the target centre toward the viewport centre,
                    // and the step is subtracted from every cell so that they move together in
                    // world space.
                    var newValue = Mathf.SmoothDamp(targetCenter.x, viewportCenter.x, ref _velocity, _smoothDampDuration);
                    delta.x = targetCenter.x - newValue;
                }
                else
                {
                    var newValue = Mathf.SmoothDamp(targetCenter.y, viewportCenter.y, ref _velocity, _smoothDampDuration);
                    delta.y = targetCenter.y - newValue;
                }

                foreach (var cell in _visibleCells)
                {
                    cell.Transform.transform.position -= delta;
                }

                // Waits one frame. The target cell stays the same object even if LateUpdate
                // recycles the list order meanwhile.
                yield return null;

                targetCenter = GetCellCenter(target);
                distance = Vector3.Distance(targetCenter, viewportCenter);
            }
        }

        private Vector3 GetCellCenter(Cell cell)
        {
            cell.Transform.GetWorldCorners(_cellWorldCorners);
            return (_cellWorldCorners[0] + _cellWorldCorners[2]) / 2;
        }

        private Cell CreateCell(Vector2 cellSize)
        {
            var newCell = Instantiate(_cellTemplate);
            var newCellRectTransform = newCell.GetComponent<RectTransform>();
            newCellRectTransform.SetParent(_viewport, false);
            newCellRectTransform.SetAsLastSibling();
            newCellRectTransform.sizeDelta = cellSize;
            var edge = _direction == Direction.Horizontal ? RectTransform.Edge.Left : RectTransform.Edge.Bottom;
            // Offsets assume the viewport holds only these cells. Children 0, 1 and 2 get offsets
            // of -(size + spacing), 0 and size + spacing, each plus padding; with size 400,
            // spacing 20 and padding 0 that is -420, 0 and 420.
            var index = _viewport.childCount - 1;
            var offset = (_cellSize + _spacing) * (index - 1) + _padding;
            newCellRectTransform.SetInsetAndSizeFromParentEdge(edge, offset, _cellSize);
            return new Cell {Transform = newCellRectTransform, CanvasGroup = newCell.GetComponentInChildren<CanvasGroup>()};
        }
    }
}
