/*
 * Shows a hint widget through an integer Animator parameter and minimizes it when the user taps
 * outside every hint. The SlotState setter forces Hidden unless Init has run, every opened screen
 * is in _showOnScreens and CanBeDisplayed holds. It also turns a first Shown into ShowAnimation
 * and keeps the value for OnEnable while the object is inactive. Subclasses supply RelatedScreens,
 * CanBeDisplayed and Minimize, and route screen open and close events here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using UnityEngine;
using Yarx.Extentions;
using Random = System.Random;

namespace UI.Futuris
{
	public class BaseHintView : MonoBehaviour
	{
		/// <summary>
		/// Stream event that each initialized view answers by passing its RectTransform to the
		/// supplied callback; IsAnyHintTouched collects these answers.
		/// </summary>
		public const string EVENT_GET_RECT = "BaseHintView.EventGetRect";

		public const string ANIM_INT_SLOT_STATE = "SlotState";

		[SerializeField]
		protected float _delayBeforeFirstShowing = 1f;

		[SerializeField]
		protected List<ScreenType> _showOnScreens;

		private Animator _animator;

		private bool _initialized;

		private bool _wasShown;

		private bool _wasMinimized;

		private Camera _uiCamera;

		private bool _renderModeOverlay;

		/// <summary>
		/// Shared by all hint views: each Init adds that view's RelatedScreens, and closing any
		/// listed screen can reshow a view that was never minimized.
		/// </summary>
		private static readonly List<ScreenType> _excludedTouchScreens = new List<ScreenType>();

		private List<RectTransform> _rects;

		private SlotStateE _prevState;

		private SlotStateE? _setStateOnEnable;

		protected Animator Animator
		{
			get
			{
				return _animator = _animator != null ? (_animator) : (_animator = GetComponent<Animator>());
			}
		}

		/// <summary>
		/// These numbers are written straight into the Animator parameter and read back by
		/// SlotState's getter, so changing them changes what the animator receives.
		/// </summary>
		public enum SlotStateE
		{
			Hidden = 0,
			Shown = 1,
			Compact = 4,
			ShowAnimation = 2,
			CompactAnimation = 3
		}

		/// <summary>
		/// The Animator parameter is the stored state. Example: after Init, with all opened screens
		/// in _showOnScreens and nothing shown yet, setting Shown writes ShowAnimation (2) and sets
		/// _wasShown; setting Shown again while _prevState is ShowAnimation still writes 2.
		/// </summary>
		public SlotStateE SlotState
		{
			get
			{
				return (SlotStateE)Animator.GetInteger(ANIM_INT_SLOT_STATE);
			}
			set
			{
				var screens = UIManager.GetOpenedScreens();
				var showable = screens.All(type => _showOnScreens.Contains(type));
				if (!showable || !_initialized || !CanBeDisplayed)
				{
					value = SlotStateE.Hidden;
				}

				if (_initialized && !_wasShown && value == SlotStateE.Shown)
				{
					value = SlotStateE.ShowAnimation;
				}

				if (value == SlotStateE.Shown && _prevState == SlotStateE.ShowAnimation)
				{
					value = SlotStateE.ShowAnimation;
				}

				if (value == SlotStateE.Compact && _prevState == SlotStateE.CompactAnimation)
				{
					value = SlotStateE.CompactAnimation;
				}

				Animator.SetInteger(ANIM_INT_SLOT_STATE, (int)value);

				_prevState = value;

				if (_initialized)
				{
					_wasShown |= value.IsOneOf(SlotStateE.Shown, SlotStateE.ShowAnimation);
				}

				if (!gameObject.activeInHierarchy)
				{
					_setStateOnEnable = value;
				}
			}
		}

		protected virtual void OnEnable()
		{
			if (_setStateOnEnable != null)
			{
				Animator.SetInteger(ANIM_INT_SLOT_STATE, (int)_setStateOnEnable);
				_setStateOnEnable = null;
			}
		}

		public bool IsMinimized
		{
			get
			{
				return SlotState.IsOneOf(SlotStateE.Compact, SlotStateE.CompactAnimation, SlotStateE.Hidden);
			}
		}

		protected virtual bool CanBeDisplayed
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Runs once; until it does, SlotState forces Hidden and Update does nothing.
		/// </summary>
		protected void Init()
		{
			if (_initialized)
			{
				return;
			}

			_initialized = true;

			_excludedTouchScreens.AddRange(RelatedScreens);

			CommandsStreams.Main.Subscribe<Action<RectTransform>>(EVENT_GET_RECT,
				callback => callback(GetComponent<RectTransform>())).
				WhileAlive(this);

			var canvas = GetComponentInParent<Canvas>();

			// With an overlay canvas, IsAnyHintTouched passes a null camera to
			// RectangleContainsScreenPoint.
			if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay)
			{
				_renderModeOverlay = true;
			}
		}

		/// <summary>
		/// Checks only a press of the first mouse button in editor or standalone builds, or the
		/// first touch's Began phase on devices; a press outside all hint rects minimizes this
		/// view.
		/// </summary>
		private void Update()
		{
			var topScreenType = UIManager.GetTopScreen();
			if (!_initialized
				|| IsMinimized
				|| !_showOnScreens.Contains(topScreenType))
			{
				return;
			}

			var isPressed = false;
			var mousePos = Vector2.zero;
			if (Tools.Device.IsEditorOrStandalone())
			{
				if (Input.GetMouseButtonDown(0))
				{
					isPressed = true;
					mousePos = Input.mousePosition;
				}
			}
			else
			{
				if (Input.touchCount > 0)
				{
					if (Input.GetTouch(0).phase == TouchPhase.Began)
					{
						isPressed = true;
						mousePos = Input.GetTouch(0).position;
					}
				}
			}

			if (isPressed)
			{
				if (!IsAnyHintTouched(mousePos))
				{
					Minimize();
				}
			}
		}

		private bool IsAnyHintTouched(Vector2 pos)
		{
			_uiCamera = _uiCamera ? _uiCamera : _uiCamera = UiCamera.GetUiCamera();

			_rects = _rects ?? (_rects = Utils.GetListFromStream<RectTransform>(EVENT_GET_RECT, null));

			return _rects.Any(rectTransform => RectTransformUtility.RectangleContainsScreenPoint(rectTransform, pos, _renderModeOverlay ? null : _uiCamera));
		}

		protected void OnActiveScreenClosed(ScreenType screenType)
		{
			OnActiveScreenChanged(screenType);

			if (!CanBeDisplayed)
			{
				return;
			}

			// Closing one of this view's own screens compacts it and marks it minimized, which
			// stops later reshowing when other screens close.
			if (RelatedScreens.Contains(screenType))
			{
				Compact();
				_wasMinimized = true;
			}
			else
			if (_excludedTouchScreens.Contains(screenType) && !_wasMinimized && CanBeDisplayed)
			{
				SlotState = SlotStateE.Shown;
			}
		}

		protected virtual void Compact()
		{
			SlotState = SlotStateE.CompactAnimation;
		}

		protected virtual List<ScreenType> RelatedScreens
		{
			get;
			set;
		}

		protected virtual void OnActiveScreenChanged(ScreenType screenType)
		{
			Singleton<DoOnMainThread>.Instance.StartCoroutine(Utils.CreateEnumerator(() =>
			{
				var topScreenType = UIManager.GetTopScreen();
				if (!_wasShown
				    && _showOnScreens.Contains(topScreenType))
				{
					SlotState = SlotStateE.ShowAnimation;
				}
			}, 1));
		}

		protected virtual void Minimize()
		{
			_wasMinimized = true;
		}
	}
}
