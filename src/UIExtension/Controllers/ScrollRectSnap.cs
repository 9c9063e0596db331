/*
 * Extends Unity's ScrollRect so that when a drag ends, the content glides to a whole multiple of
 * CellSize on each axis that has a positive cell size, while edge correction still pulls it back
 * inside the viewport. OnEndDrag predicts where inertia would leave the content and stores the
 * rounded target in _snapPosition. LateUpdate replaces the base movement step and eases the
 * content toward that target with SmoothDamp, using the distance that CalculateOffset reports.
 * JumpToPosition and JumpToEnd move the content at once along the same snapping path. With
 * OneDirection set, each drag is locked to the axis that led its first pointer delta, and content
 * that fits the viewport is pinned at zero unless CanDragSmallContent is set.
 */
using System;
using System.Collections;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UIExtension.Controllers
{
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    [SelectionBase]
    [AddComponentMenu("UI/Scroll Rect Snap", 53)]
    public class ScrollRectSnap : ScrollRect
    {
        /// <summary>
        /// A cell size of zero or less on an axis turns snapping off for that axis, because
        /// CalculateSnapPosition and CalculateOffset both require a positive size.
        /// </summary>
        [SerializeField] private Vector2 _cellSize = new Vector2(1f, 1f);
        [SerializeField] private bool _snapHorizontal = true;
        [SerializeField] private bool _snapVertical = true;
        /// <summary>
        /// When true, each drag moves along one axis only; the axis is picked in OnBeginDrag and
        /// applied in SetContentAnchoredPosition and JumpToEnd.
        /// </summary>
        [SerializeField] private bool _oneDirection = true;
        /// <summary>
        /// Read by the end-of-frame coroutine that OnEnable starts, and decides whether the content
        /// jumps back to zero; ResetOnEnable decides whether that coroutine runs at all.
        /// </summary>
        [SerializeField] private bool _resetScrollOnEnable = true;
        [SerializeField] private bool _canDragSmallContent;

        /// <summary>
        /// True between OnBeginDrag and OnEndDrag. While it is set, LateUpdate skips its own
        /// movement and CalculateOffset skips cell snapping, so the pointer alone drives the
        /// content.
        /// </summary>
        private bool _dragging;

        /// <summary>
        /// View and content rectangles in viewRect local space, refreshed by UpdateContentBounds.
        /// The _prev fields hold the values recorded by the last UpdatePrevData, so LateUpdate can
        /// tell whether anything changed.
        /// </summary>
        protected Bounds _viewBounds;
        protected Bounds _contentBounds;
        private Vector2 _prevPosition = Vector2.zero;
        private Bounds _prevContentBounds;
        private Bounds _prevViewBounds;

        /// <summary>
        /// Anchored position the content should settle on. CalculateSnapPosition writes it, and so
        /// does CalculateOffset when the content overshoots an edge.
        /// </summary>
        protected Vector2 _snapPosition = Vector2.zero;

        /// <summary>
        /// Scratch buffer that GetBounds reuses for the four world corners of the content.
        /// </summary>
        private readonly Vector3[] _corners = new Vector3[4];

        private enum Direction
        {
            Horizontal = 0,
            Vertical = 1,
        }

        /// <summary>
        /// Axis chosen at the start of the last drag. Before any drag it holds the enum default,
        /// Horizontal.
        /// </summary>
        private Direction _direction;

        public Vector2 CellSize { get { return _cellSize; } set { _cellSize = value; } }
        public bool SnapHorizontal { get { return _snapHorizontal; } set { _snapHorizontal = value; } }
        public bool SnapVertical { get { return _snapVertical; } set { _snapVertical = value; } }
        public bool OneDirection { get { return _oneDirection; } set { _oneDirection = value; } }
        public bool ResetScrollOnEnable { get { return _resetScrollOnEnable; } set { _resetScrollOnEnable = value; } }

        /// <summary>
        /// Reads the base class's m_ContentBounds, not _contentBounds, and CanDrag checks it
        /// together with VerticalScrollingNeeded.
        /// </summary>
        public bool HorizontalScrollingNeeded
        {
            get
            {
                return m_ContentBounds.size.x > viewRect.rect.width + Mathf.Epsilon;
            }
        }

        private bool VerticalScrollingNeeded
        {
            get
            {
                return m_ContentBounds.size.y > viewRect.rect.height + Mathf.Epsilon;
            }
        }


        public bool CanDragSmallContent
        {
            get { return _canDragSmallContent; }
            set { _canDragSmallContent = value; }
        }

        /// <summary>
        /// Set to true in Awake and again in OnDisable. Setting it to false from outside stops the
        /// next OnEnable from starting the resize coroutine.
        /// </summary>
        public bool ResetOnEnable { private get; set; }

        protected override void Awake()
        {
            base.Awake();

            ResetOnEnable = true;
        }

        private void OnEnable()
        {
            base.OnEnable();

            if (ResetOnEnable)
            {
                // The work waits until the end of the frame, so the content is resized, and
                // optionally reset, only after the frame in which it was enabled has rendered.
                StartCoroutine(UpdateContentSizeAtEndOfFrame(ResetScrollOnEnable));
            }
        }
        
        private IEnumerator UpdateContentSizeAtEndOfFrame(bool resetPosition)
        {
            yield return new WaitForEndOfFrame();

            // Growing sizeDelta by one unit and then shrinking it again leaves the size unchanged,
            // but the content RectTransform receives two real size assignments.
            var delta = Vector2.one;
            content.sizeDelta += delta;
            content.sizeDelta -= delta;
            
            if (resetPosition)
            {
                // This goes through JumpToPosition, so zero is still rounded to the cell grid and
                // still subject to the one-direction and small-content rules.
                JumpToPosition(Vector2.zero);
            }
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // The axis comes from the first pointer delta of the drag; a tie such as (3, -3) goes
            // to Vertical.
            if (_oneDirection)
            {
                var delta = eventData.delta;
                _direction = Math.Abs(delta.x) > Math.Abs(delta.y) ? Direction.Horizontal : Direction.Vertical;
            }

            base.OnBeginDrag(eventData);
            _dragging = true;
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            _dragging = false;

            _snapPosition = content.anchoredPosition;

            // Replays inertia in fixed 1/60 s steps, multiplying the velocity by
            // decelerationRate^(1/60) each step until the axis speed is 1 or less, and adds each
            // step's travel to the release position. For example, a velocity of 600 with
            // decelerationRate 0.5 gives a step factor of about 0.9885, which puts the predicted
            // stop roughly 860 units past the release point.
            var velocity = base.velocity;
            var time = 1.0f / 60.0f;
            while (Mathf.Abs(velocity.x) > 1f)
            {
                velocity.x *= Mathf.Pow(decelerationRate, time);
                _snapPosition.x += velocity.x * time;
            }
            while (Mathf.Abs(velocity.y) > 1f)
            {
                velocity.y *= Mathf.Pow(decelerationRate, time);
                _snapPosition.y += velocity.y * time;
            }

            // The predicted resting point is rounded to the cell grid, and LateUpdate then moves
            // the content toward it.
            CalculateSnapPosition(_snapPosition);
        }

        public override void Rebuild(CanvasUpdate executing)
        {
            // Only the Prelayout pass is handled; for every other pass the base Rebuild is skipped
            // entirely.
            if (executing != CanvasUpdate.Prelayout)
                return;

            base.Rebuild(executing);

            // Records the current position and the last computed bounds as the baseline for
            // LateUpdate's change check.
            UpdatePrevData();

            // Recomputes the snap target from where the content sits now, so a layout change does
            // not leave an old target behind.
            CalculateSnapPosition(content.anchoredPosition);

            // Marks the layout as rebuilt, so EnsureLayoutHasRebuilt stops forcing canvas updates
            // until OnDisable clears the flag.
            _hasRebuiltLayout = true;
        }

        public void JumpToEnd()
        {
            // Viewport size minus content size is the anchored position that lines up the far
            // edges. For example, a 400x600 viewport with 1000x600 content gives (-600, 0).
            var position = viewport.rect.size - content.rect.size;

            // In one-direction mode only the axis of the last drag moves to its end, and the other
            // axis is set to zero.
            if (OneDirection)
            {
                if (_direction == Direction.Horizontal)
                {
                    position.y = 0f;
                }
                else
                {
                    position.x = 0f;
                }
            }

            JumpToPosition(position);
        }

        public void JumpToPosition(Vector2 position)
        {
            // Velocity is cleared first so LateUpdate does not carry leftover motion past the
            // jump.
            velocity = Vector2.zero;
            // Layout and bounds must be current before the position is set, because CanDrag,
            // reached through SetContentAnchoredPosition, reads the base content bounds that
            // UpdateBounds refreshes.
            EnsureLayoutHasRebuilt();
            UpdateBounds();
            CalculateSnapPosition(position);
            // The override below still applies here, so content that fits the view ends at zero
            // and a one-direction list keeps its other axis.
            SetContentAnchoredPosition(_snapPosition);
            // The jump becomes the new baseline for LateUpdate's change check.
            UpdatePrevData();
            UpdateContentBounds();
        }

        /// <summary>
        /// Rounds each axis that has a positive cell size to a cell multiple and leaves the other
        /// axis of _snapPosition as it was. The x formula subtracts 0.5 before truncating toward
        /// zero and the y formula adds 0.5, so x rounds to the nearest cell for negative positions
        /// and y for positive ones. With a cell of 100: x -220 gives -200, x -250 gives -300, y 220
        /// gives 200 and y 250 gives 300.
        /// </summary>
        protected void CalculateSnapPosition(Vector2 position)
        {
            if (_cellSize.x > 0)
            {
                //snapping
                _snapPosition.x = (int)(position.x / _cellSize.x - .5f) * _cellSize.x;
            }

            if (_cellSize.y > 0)
            {
                _snapPosition.y = (int)(position.y / _cellSize.y + .5f) * _cellSize.y;
            }
        }
        protected override void OnDisable()
        {
            // Clearing the flag makes the next EnsureLayoutHasRebuilt force a canvas update, and
            // setting ResetOnEnable again makes the next OnEnable resize the content and
            // optionally reset it.
            _hasRebuiltLayout = false;
            ResetOnEnable = true;
            base.OnDisable();
        }

        [NonSerialized]
        bool _hasRebuiltLayout;

        /// <summary>
        /// Forces all canvases to update only when no Prelayout rebuild has run since the component
        /// was enabled and no layout rebuild is already in progress.
        /// </summary>
        private void EnsureLayoutHasRebuilt()
        {
            if (!_hasRebuiltLayout && !CanvasUpdateRegistry.IsRebuildingLayout())
                Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// Replaces the base per-frame step without calling it. It refreshes the bounds, moves the
        /// content when no drag is active, tracks drag velocity and publishes changes.
        /// </summary>
        protected override void LateUpdate()
        {
            if (!content)
                return;

            Invoke("UpdateScrollbarVisibility", 0f);

            EnsureLayoutHasRebuilt();
            UpdateContentBounds();

            var deltaTime = Time.unscaledDeltaTime;
            // Offset with no trial delta: how far the content must move to sit inside the view or
            // on its snap target.
            var offset = CalculateOffset(Vector2.zero);
            if (!_dragging && (offset != Vector2.zero || velocity != Vector2.zero))
            {
                var position = content.anchoredPosition;
                for (var axis = 0; axis < 2; axis++)
                {
                    // Copy of the current velocity, written back after each axis so the second
                    // axis sees the first axis's result.
                    var velocity = this.velocity;

                    // When snapping applies, SmoothDamp eases this axis toward the target, uses
                    // elasticity as the smoothing time and updates the axis speed by reference.
                    if (IsSnapEnabled() && offset[axis] != 0)
                    {
                        var speed = velocity[axis];

                        position[axis] = UnityEngine.Mathf.SmoothDamp(content.anchoredPosition[axis], content.anchoredPosition[axis] + offset[axis], ref speed, elasticity, float.PositiveInfinity, deltaTime);

                        velocity[axis] = speed;
                    }
                    else if (inertia)
                    {
                        // Decays by decelerationRate per second, scaled by frame time. For
                        // example, a rate of 0.5 at 60 fps multiplies by about 0.9885 each frame,
                        // and speeds under 1 are cut to zero so the motion ends.
                        velocity[axis] *= Mathf.Pow(decelerationRate, deltaTime);
                        if (Mathf.Abs(velocity[axis]) < 1)
                            velocity[axis] = 0;
                        position[axis] += velocity[axis] * deltaTime;
                    }
                    else
                    {
                        velocity[axis] = 0;
                    }

                    this.velocity = velocity;
                }

                // The content moves only while some velocity remains. In Clamped mode, a second
                // offset check against the new position pulls it back inside the view.
                if (velocity != Vector2.zero)
                {
                    if (movementType == MovementType.Clamped)
                    {
                        offset = CalculateOffset(position - content.anchoredPosition);
                        position += offset;
                    }

                    SetContentAnchoredPosition(position);
                }
            }

            // While dragging, velocity follows the displacement measured this frame, blended by
            // deltaTime*10 (about 0.17 at 60 fps) to smooth it.
            if (_dragging && inertia)
            {
                var newVelocity = (content.anchoredPosition - _prevPosition) / deltaTime;
                velocity = Vector3.Lerp(velocity, newVelocity, deltaTime * 10);
            }

            // The scrollbars, onValueChanged and the stored baseline update only when the bounds
            // or the position differ from the last baseline.
            if (_viewBounds != _prevViewBounds || _contentBounds != _prevContentBounds || content.anchoredPosition != _prevPosition)
            {
                UpdateScrollbars(offset);
                onValueChanged.Invoke(normalizedPosition);
                UpdatePrevData();
            }
        }

        /// <summary>
        /// Content can be dragged when it is larger than the viewport on either axis, or at any
        /// size when CanDragSmallContent is set.
        /// </summary>
        bool CanDrag()
        {
            return CanDragSmallContent || VerticalScrollingNeeded || HorizontalScrollingNeeded;
        }

        private void UpdateScrollbars(Vector2 offset)
        {
            if (horizontalScrollbar)
            {
                // Bar size is the visible share of the content, reduced by any overshoot. For
                // example, view 400, content 1000 and offset 0 give 0.4; empty content gives a
                // full bar.
                if (_contentBounds.size.x > 0)
                    horizontalScrollbar.size = Mathf.Clamp01((_viewBounds.size.x - Mathf.Abs(offset.x)) / _contentBounds.size.x);
                else
                    horizontalScrollbar.size = 1;

                horizontalScrollbar.value = horizontalNormalizedPosition;
            }

            if (verticalScrollbar)
            {
                if (_contentBounds.size.y > 0)
                    verticalScrollbar.size = Mathf.Clamp01((_viewBounds.size.y - Mathf.Abs(offset.y)) / _contentBounds.size.y);
                else
                    verticalScrollbar.size = 1;

                verticalScrollbar.value = verticalNormalizedPosition;
            }
        }

        private void UpdatePrevData()
        {
            if (content == null)
                _prevPosition = Vector2.zero;
            else
                _prevPosition = content.anchoredPosition;

            _prevViewBounds = _viewBounds;
            _prevContentBounds = _contentBounds;
        }

        protected override void SetContentAnchoredPosition(Vector2 position)
        {
            // Content that fits the viewport is forced back to zero instead of moving.
            if (!CanDrag())
            {
                ResetPositionIfNeed(position);
                return;
            }

            // In one-direction mode, the axis not chosen at drag start keeps its current value.
            if (_oneDirection)
            {
                if (_direction == Direction.Horizontal)
                {
                    position.y = content.anchoredPosition.y;
                }
                else
                {
                    position.x = content.anchoredPosition.x;
                }
            }

            base.SetContentAnchoredPosition(position);
        }

        private void ResetPositionIfNeed(Vector2 position)
        {
            // A write happens only for a nonzero requested position; a request of zero is dropped
            // and the content stays where it is.
            var positionIsNotZero = Mathf.Abs(position.x) > 0f || Mathf.Abs(position.y) > 0f;
            if (positionIsNotZero)
            {
                position = Vector2.zero;
                base.SetContentAnchoredPosition(position);
            }
        }

        /// <summary>
        /// Snapping and edge correction are on for every movement type except Unrestricted, and
        /// subclasses can override this.
        /// </summary>
        protected virtual bool IsSnapEnabled()
        {
            return movementType != MovementType.Unrestricted;
        }

        /// <summary>
        /// Returns how far the content must move on each enabled axis to get back inside the view,
        /// or otherwise to reach _snapPosition when no drag is active. The delta shifts the content
        /// bounds first, so a proposed position can be tested. An edge overshoot also rewrites that
        /// axis of _snapPosition: 0 when the content starts past the near edge, and the current
        /// position when it falls short of the far edge.
        /// </summary>
        protected virtual Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (!IsSnapEnabled())
                return offset;

            Vector2 min = _contentBounds.min;
            Vector2 max = _contentBounds.max;
            var position = content.anchoredPosition;

            if (horizontal)
            {
                min.x += delta.x;
                max.x += delta.x;
                if (min.x > _viewBounds.min.x)
                {
                    offset.x = _viewBounds.min.x - min.x;
                    _snapPosition.x = 0;
                }
                else if (max.x < _viewBounds.max.x)
                {
                    offset.x = _viewBounds.max.x - max.x;
                    _snapPosition.x = position.x;
                }
                else if (_snapHorizontal && !_dragging && _cellSize.x > 0)
                {
                    offset.x = _snapPosition.x - position.x;
                }
            }

            if (vertical)
            {
                // The vertical checks look at the top edge first. A content bottom within 0.01 of
                // the view bottom, compared by magnitude, yields no offset before cell snapping is
                // considered.
                var epsilon = 0.01f;

                min.y += delta.y;
                max.y += delta.y;
                if (max.y < _viewBounds.max.y)
                {
                    offset.y = _viewBounds.max.y - max.y;
                    _snapPosition.y = position.y;
                }
                else if (min.y > _viewBounds.min.y)
                {
                    offset.y = _viewBounds.min.y - min.y;
                    _snapPosition.y = 0;
                }
                else if (Mathf.Abs(Mathf.Abs(_viewBounds.min.y) - Mathf.Abs(min.y)) < epsilon)
                {
                    offset.y = 0;
                }
                else if (_snapVertical && !_dragging && _cellSize.y > 0)
                {
                    offset.y = _snapPosition.y - position.y;
                }
            }

            return offset;
        }

        protected virtual void UpdateContentBounds()
        {
            _viewBounds = new Bounds(viewRect.rect.center, viewRect.rect.size);
            _contentBounds = GetBounds();

            // The view bounds are refreshed even when there is no content; in that case the
            // content bounds stay empty.
            if (content == null)
                return;

            // Make sure content bounds are at least as large as view by adding padding if not
            // One might think at first that if the content is smaller than the view, scrolling should be allowed.
            // However, that's not how scroll views normally work.
            // Scrolling is *only* possible when content is *larger* than view.
            // We use the pivot of the content rect to decide in which directions the content bounds should be expanded.
            // E.g. if pivot is at top, bounds are expanded downwards.
            // This also works nicely when ContentSizeFitter is used on the content.
            var contentSize = _contentBounds.size;
            var contentPos = _contentBounds.center;
            // Content smaller than the view is padded up to the view's size. For example, view
            // height 500, content 300 and pivot y 1 give an excess of 200, which moves the center
            // down by 100 so the bounds stay anchored at the top.
            var excess = _viewBounds.size - contentSize;
            if (excess.x > 0)
            {
                contentPos.x -= excess.x * (content.pivot.x - 0.5f);
                contentSize.x = _viewBounds.size.x;
            }

            if (excess.y > 0)
            {
                contentPos.y -= excess.y * (content.pivot.y - 0.5f);
                contentSize.y = _viewBounds.size.y;
            }

            _contentBounds.size = contentSize;
            _contentBounds.center = contentPos;
        }

        /// <summary>
        /// Maps the content's four world corners into viewRect local space and returns the
        /// axis-aligned box around them, or an empty Bounds when there is no content.
        /// </summary>
        protected Bounds GetBounds()
        {
            if (content == null)
                return new Bounds();

            var vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            var matrix = viewRect.worldToLocalMatrix;
            content.GetWorldCorners(_corners);

            for (var j = 0; j < 4; j++)
            {
                var v = matrix.MultiplyPoint3x4(_corners[j]);
                vMin = Vector3.Min(v, vMin);
                vMax = Vector3.Max(v, vMax);
            }

            var bounds = new Bounds(vMin, Vector3.zero);
            bounds.Encapsulate(vMax);
            return bounds;
        }
    }
}
