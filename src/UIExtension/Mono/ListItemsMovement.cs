/*
 * Animates a list's items into place one after another: each item starts shifted by an offset and
 * faded to an initial alpha, then follows a curve back to its place and full alpha, with starts
 * staggered by a fixed delay. A run begins on enable, when a VirtualList on the same object
 * reports it is initialized, or through PerformMovement with a completion callback. One of two
 * setup coroutines fills the shared element list, either from arbitrary transforms or from the
 * active children of a layout group placed by edge inset. ItemsMovementCore then steps every
 * element each frame until the last one finishes, keeping the ScrollRect disabled meanwhile.
 * Disabling the object or a virtual list reset puts running items at their targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common;
using ServerSide.Time;

namespace UIExtension.Mono
{
	public partial class ListItemsMovement :
		MonoBehaviour
	{
		#region config

		/// <summary>
		/// The numeric value doubles as an axis index (0 for x, 1 for y) into sizeDelta and into
		/// the offset vector.
		/// </summary>
		private enum Direction
		{
			Horizontal = 0,
			Vertical = 1,
		}

		#endregion

		#region fields
		#region description & settings

		[SerializeField] private AnimationCurve _elasticMovementCurve;
		[SerializeField] private float _movementTime;
		/// <summary>
		/// Delay between the starts of consecutive items, not a frame time.
		/// </summary>
		[SerializeField] private float _deltaTime;
		[SerializeField] private float _initialOffset;
		[SerializeField] private Direction _direction;
		[SerializeField] private float _initialAlpha;
		[SerializeField] private Transform _elementsRoot;
		[SerializeField] private bool _animateOnEnable;
		#endregion

		/// <summary>
		/// Rebuilt by each setup coroutine, then read by ItemsMovementCore and by the snap on
		/// disable or reset.
		/// </summary>
		private readonly List<Element> _elements = new List<Element>();
		private bool _isRunning;
		/// <summary>
		/// True from the start of ItemsMovementCore until disable or a virtual list reset;
		/// ItemsAlphaInitializer reads it to pick the starting alpha.
		/// </summary>
		private bool _initialized;
		private Yarx.CompositeDisposable _subscriptions;
		/// <summary>
		/// Never cleared, so any later run, including one started on enable, invokes the same
		/// callback again.
		/// </summary>
		private Action _onComplete;

		public bool Initialized { get { return _initialized; } }
		public float InitialAlpha { get { return _initialAlpha; } }
		#endregion

		#region unity methods

		private void OnEnable()
		{
			var virtual_list = GetComponent<VirtualList>();
			bool virtual_list_not_null = virtual_list != null;

			if (virtual_list_not_null)
			{
				_subscriptions = new Yarx.CompositeDisposable
				{
					virtual_list.Initialized.Subscribe(OnVirtualListInitialized),
				};
			}

			// With a virtual list, the run waits for its Initialized signal instead.
			if (_animateOnEnable && !virtual_list_not_null)
			{
				PerformMovementDefaultScrolls();
			}
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);

			// A movement cut short leaves its items at their targets, not offset, where a later
			// run takes its targets from.
			if (_isRunning)
			{
				_elements.ForEach(element => element.MoveToTarget());
			}

			_isRunning = false;
			_initialized = false;
		}

		#endregion

		#region public methods

		/// <summary>
		/// The callback is replaced even when a run is already going; that run then ends by
		/// invoking the new callback, while the new coroutine exits at once.
		/// </summary>
		public void PerformMovement(IEnumerable childTransforms, Action onComplete)
		{
			_onComplete = onComplete;
			StartCoroutine(PerformMovement(childTransforms));
		}

		#endregion

		#region private methods

		private void OnVirtualListInitialized(bool isInitialized)
		{
			// False means the list was reset: all coroutines, including ItemsMovementCore, are
			// stopped and flags cleared so a later true signal can start a fresh run.
			if (!isInitialized)
			{
				StopAllCoroutines();

				if (_isRunning)
				{
					_elements.ForEach(element => element.MoveToTarget());
				}

				_isRunning = false;
				_initialized = false;

				return;
			}

			if (_animateOnEnable)
			{
				var virtualList = GetComponent<VirtualList>();

				virtualList.JumpToItemCenter(0);

				StartCoroutine(PerformMovement(virtualList.VisibleItemsTransform));
			}
		}

		private void SetActiveScroll(bool active)
		{
			// Searches inactive children too.
			var scroll = GetComponentInChildren<ScrollRect>(true);
			if (scroll != null)
			{
				scroll.enabled = active;
			}
		}

		/// <summary>
		/// The elements root falls back to this transform; a HorizontalOrVerticalLayoutGroup on it
		/// selects placement by edge inset, anything else the general per-transform path.
		/// </summary>
		public void PerformMovementDefaultScrolls()
		{
			if (_elementsRoot == null)
			{
				_elementsRoot = transform;
			}

			var layoutGroup = _elementsRoot.GetComponent<HorizontalOrVerticalLayoutGroup>();

			if (layoutGroup == null)
			{
				StartCoroutine(PerformMovement(_elementsRoot));
				return;
			}

			StartCoroutine(PerformMovementLayout(layoutGroup));
		}

		private IEnumerator PerformMovement(IEnumerable childTransforms)
		{
			if (_isRunning)
				yield break;

			// The busy check comes before this one-frame wait, and children are only read after
			// it.
			yield return null;
			_elements.Clear();

			float startTime = 0;

			// Horizontal gives (offset, 0, 0) and Vertical gives (0, -offset, 0); for example an
			// offset of 50 vertical starts items 50 units lower.
			var initialOffset = _initialOffset * new Vector3(1 - (float)_direction, -(int)_direction);

			foreach (Transform child in childTransforms)
			{
				var element = new CommonElement(
					child,
					_elasticMovementCurve,
					startTime,
					_movementTime,
					initialOffset,
					_initialAlpha);

				_elements.Add(element);

				// With a delay of 0.1, the third item starts 0.2 seconds after the first.
				startTime += _deltaTime;
			}

			if (_elements.Count > 0)
			{
				StartCoroutine(ItemsMovementCore());
			}
		}

		private IEnumerator PerformMovementLayout(HorizontalOrVerticalLayoutGroup layoutGroup)
		{
			if (_isRunning)
				yield break;

			yield return null;
			_elements.Clear();

			float startTime = 0;

			// The running inset starts at the layout's leading padding (left or top) and grows by
			// each item's size plus spacing.
			float positionOffset = _direction == Direction.Horizontal ? 
				layoutGroup.padding.left : 
				layoutGroup.padding.top;

			foreach (Transform child in layoutGroup.transform)
			{
				// Inactive children are skipped as the layout group ignores them, so insets stay
				// aligned with the laid-out items.
				if (!child.gameObject.activeSelf)
					continue;

				var rect_transform = child.GetComponent<RectTransform>();

				var element = new LayoutGroupElement(
					rect_transform,
					_elasticMovementCurve,
					startTime,
					_movementTime,
					positionOffset,
					_initialOffset,
					_initialAlpha,
					_direction);

				_elements.Add(element);

				// Vertical example: top padding 10, items 40 high, spacing 5 give insets 10, 55
				// and 100.
				positionOffset += rect_transform.sizeDelta[(int)_direction] + layoutGroup.spacing;

				startTime += _deltaTime;
			}

			if (_elements.Count > 0)
			{
				StartCoroutine(ItemsMovementCore());
			}
		}

		private IEnumerator ItemsMovementCore()
		{
			_initialized = true;
			_isRunning = true;
			SetActiveScroll(false);

			var last_element_index = _elements.Count - 1;
			// The last element starts latest and all share one duration, so once it finishes every
			// earlier element has finished too.
			var last_element = _elements[last_element_index];

			while (!last_element.Finished)
			{
				var delta_time = GameTime.DeltaTime;

				for (var i = 0; i <= last_element_index; ++i)
				{
					_elements[i].Update(delta_time);
				}

				yield return null;
			}

			// Items become interactable only after the whole run, then the callback fires before
			// scrolling is re-enabled.
			for (var i = 0; i <= last_element_index; ++i)
			{
				_elements[i].Interactable = true;
			}

			if (_onComplete != null)
			{
				_onComplete.Invoke();
			}

			SetActiveScroll(true);
			_isRunning = false;
		}

		#endregion

		#region elements
		#region base

		/// <summary>
		/// Holds one item's timing, alpha and CanvasGroup; subclasses only supply positioning for a
		/// curve value, where 1 means fully offset and 0 means in place.
		/// </summary>
		private abstract class Element
		{
			public Element(
				AnimationCurve movementCurve,
				float startTime,
				float duration,
				float initialAlpha,
				CanvasGroup canvasGroup)
			{
				_movementCurve = movementCurve;
				_startTime = startTime;
				_duration = duration;
				_currentTime = 0;
				_initialAlpha = initialAlpha;
				_canvasGroup = canvasGroup;

				// Items are faded and made non-interactable as soon as they are set up, before
				// their delay starts.
				SetAlpha(_initialAlpha);
				Interactable = false;
			}

			/// <summary>
			/// Strictly greater, so the step that reaches the duration exactly is not yet finished.
			/// </summary>
			public bool Finished { get { return _currentTime > _duration; } }

			public bool Interactable
			{
				set
				{
					if (_canvasGroup != null)
					{
						_canvasGroup.interactable = value;
					}
				}
			}

			public void Update(float deltaTime)
			{
				// The start delay is used up first; the frame that ends it does not advance the
				// animation and any overshoot below zero is dropped.
				if (_startTime > 0)
				{
					_startTime -= deltaTime;
					return;
				}

				if (_currentTime > _duration)
					return;

				_currentTime += deltaTime;

				var value = _movementCurve.Evaluate(_currentTime / _duration);

				// Maps curve value 1 to the initial alpha and 0 to full opacity; with an initial
				// alpha of 0.2, a value of 0.5 gives 0.6.
				SetAlpha(1 + value * (_initialAlpha - 1));

				OnUpdate(value);
			}

			/// <summary>
			/// Places the item where the animation ends, as a parameter of 0 does.
			/// </summary>
			public void MoveToTarget()
			{
				// Only position changes; alpha and interactability stay as they are.
				OnUpdate(0);
			}

			private void SetAlpha(float alpha)
			{
				if (_canvasGroup != null)
				{
					_canvasGroup.alpha = alpha;
				}
			}

			protected abstract void OnUpdate(float normalizedParameter);

			private AnimationCurve _movementCurve;
			private float _startTime;
			private float _duration;
			private float _currentTime;
			private float _initialAlpha;
			private CanvasGroup _canvasGroup;
		}
		#endregion

		#region elements

		/// <summary>
		/// Places an item by inset from the parent's left or top edge, keeping its current size
		/// along the moving axis.
		/// </summary>
		private class LayoutGroupElement :
			Element
		{
			public LayoutGroupElement(
				RectTransform rectTransform,
				AnimationCurve movementCurve,
				float startTime,
				float duration,
				float positionOffset,
				float initialOffset,
				float initialAlpha,
				Direction direction)
				:
				base(
					movementCurve,
					startTime,
					duration,
					initialAlpha,
					rectTransform.GetComponent<CanvasGroup>())
			{
				_rectTransform = rectTransform;
				_initialOffset = initialOffset;
				_positionOffset = positionOffset;
				_edge = direction == Direction.Horizontal ?
					RectTransform.Edge.Left : RectTransform.Edge.Top;
				_axis = (int)direction;
			}

			protected override void OnUpdate(float normalizedParameter)
			{
				// With an initial offset of 50 and a curve value of 0.5, the inset is the layout
				// position plus 25.
				var offset = Mathf.Lerp(0, _initialOffset, normalizedParameter);

				_rectTransform.SetInsetAndSizeFromParentEdge(
					_edge,
					_positionOffset + offset,
					_rectTransform.sizeDelta[_axis]);
			}

			private RectTransform _rectTransform;
			private float _initialOffset;
			private float _positionOffset;
			private RectTransform.Edge _edge;
			private int _axis;
		}
		#endregion
		#endregion
	}
}
