/*
 * Highlights a TutorialElement for a story step and waits for a tap on it. InitWithContext stores
 * the element and step info and sets the popup text. Every Update and LateUpdate then moves an
 * input listener over the element's target, projected through the globe, battle or main camera,
 * and sets the popup beside it with one arrow. For globe elements the side is chosen again to keep
 * the popup on screen, and a side change is animated by a coroutine that pauses repositioning
 * until it ends. A tap that begins and ends inside the listener reports the click, closes the
 * screen and advances the story at once.
 */
namespace UI.Screens.Story
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Scripts.Common;
	using global::Common.Scheduler;
	using Assets.Scripts.ServerData;
	using Dialog;
	using ServerData;
	using ServerSide.Time;
	using UnityEngine;
	using UnityEngine.UI;
	using Yarx;
	using Screen = UnityEngine.Screen;
	using Time = UnityEngine.Time;
	using Utils = Assets.Scripts.Common.Utils;

	[UiScreen(Type = ScreenType.TutorialHighlightElementWrapper)]
	public class TutorialHighlightElementWrapper : MonoBehaviour, IInitWithContext
	{
		[SerializeField] private GameObject _popup;
		[SerializeField] private RectTransform _inputListener;
		[SerializeField] private GameObject _angleTop;
		[SerializeField] private GameObject _angleRight;
		[SerializeField] private GameObject _angleBottom;
		[SerializeField] private GameObject _angleLeft;
		[SerializeField] private AnimationCurve _curve;

		[SerializeField] private float _animationTime = 0.1f;

		private Storage _storage;
		private CompositeDisposable _subscriptions;
		private RectTransform _popupRect;
		private Vector2 _startPos;
		private Rect _initialRect;
		private TutorialElement _element;
		private StoryController.StoryItemHighlightElement _info;
		private string _phrase;
		private Camera _uiCamera;
		private Canvas _canvas;
		private bool _renderModeOverlay;
		private Vector2 _firstPressPos;
		private IScheduledAction _action;
		private TutorialElement.Side _prevSide;
		private bool _playingAnimation;
		private TutorialElement.Side _elementPosition;
		private GameObject _additionalObject;

		private void Awake()
		{
			_storage = Storage.GetStorage();
			_subscriptions = new CompositeDisposable();
		}

		private void Start()
		{
			_popupRect = (RectTransform) _popup.transform;
			_startPos = _popupRect.anchoredPosition;
			_initialRect = RectTransformToScreenSpace(_popupRect);
		}

		/// <summary>
		/// The rect is centred on the transform's world position with its size scaled by
		/// lossyScale. Example: a 200x100 rect at scale 0.5 positioned at (300, 400) gives
		/// Rect(250, 375, 100, 50).
		/// </summary>
		public static Rect RectTransformToScreenSpace(RectTransform transform)
		{
			var size = Vector2.Scale(transform.rect.size, transform.lossyScale);
			return new Rect((Vector2) transform.position - (size*0.5f), size);
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public void InitWithContext(object context)
		{
			var tutorialElement = context.GetFromContext<TutorialElement>();
			// The side resets to the element's default only for a new element; a second init for
			// the same element keeps the last computed side.
			if (_element == null || tutorialElement != _element)
			{
				_elementPosition = tutorialElement.DefaultPopupPosition;
			}

			_element = tutorialElement;
			_info = context.GetFromContext<StoryController.StoryItemHighlightElement>();
			_phrase = _info.PhraseCode;
			_uiCamera = UiCamera.GetUiCamera();

			_popup.GetComponentInChildren<Text>().text = GeneratorUtils.GetPhrase(Storage.GetStorage(), _phrase);

			_canvas = GetComponentInParent<Canvas>();
			_playingAnimation = false;
			if (_canvas != null && _canvas.renderMode == RenderMode.ScreenSpaceOverlay)
			{
				_renderModeOverlay = true;
			}

			// A zero element Scale is treated as 1 so the listener never collapses.
			float k = Mathf.Approximately(_element.Scale, 0)
				? 1
				: _element.Scale;
			((RectTransform) _inputListener.transform).localScale = new Vector3(k, k, k);

			// The extra prefab from the previous step is removed before the new one is created
			// under this transform.
			if (_additionalObject != null)
			{
				Destroy(_additionalObject);
			}

			if (_info.AdditionalPrefab != null)
			{
				_additionalObject = Instantiate(_info.AdditionalPrefab, transform, false);
			}
		}

		/// <summary>
		/// LateUpdate runs after every Update, so this second pass picks up cameras and targets
		/// that other scripts moved earlier in the same frame.
		/// </summary>
		private void LateUpdate()
		{
			UpdatePopupPosition();
		}

		private void Update()
		{
			if (DetectTouchInListener())
			{
				OnTouch();
			}

			UpdatePopupPosition();
		}

		private void UpdatePopupPosition()
		{
			// Parsed as (element set and globe) or a main camera exists, so the globe path does
			// not need Camera.main.
			var isCameraExist = _element != null && _element.UseGlobeCamera || Camera.main != null;
			// While a move animation runs, the coroutine alone drives the popup.
			if (_uiCamera == null || _element == null || !isCameraExist || _playingAnimation)
			{
				return;
			}

			Vector3 screenPoint = Vector3.zero;
			if (_element.UseGlobeCamera)
			{
				// The globe controller answers through the callback, and its screen point is
				// divided by the ratio. If nothing answers, screenPoint stays zero and the
				// listener moves to the screen origin.
				CommandsStreams.Main.OnNext<Action<Camera, Vector3, float>>("GlobeUIController.getCamera", delegate(Camera camera, Vector3 scale,
					float ratio)
				{
					screenPoint = camera.WorldToScreenPoint(_element.Target.position)/ratio;
				});
			}
			else if (_element.UseBattleCamera)
			{
				screenPoint = _uiCamera.WorldToScreenPoint((_element.Target ?? transform).position);
				// Forcing z to 1 stops the behind-camera check below from rejecting the battle
				// camera point.
				screenPoint = Utils.ChangeZ(screenPoint, 1f);
			}
			else
			{
				screenPoint = Camera.main.WorldToScreenPoint((_element.Target ?? transform).position);
			}

			// A negative z means the target is behind the camera, so the listener and popup keep
			// their last placement.
			if (screenPoint.z < 0)
			{
				return;
			}

			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(((RectTransform) _inputListener.parent),
				screenPoint, _renderModeOverlay ? null : _uiCamera, out localPoint);

			_inputListener.localPosition = localPoint;

			TutorialElement.Side popupSide = DetectPopupSide();
			// Non-globe elements snap every frame. A globe element also snaps unless its side just
			// changed, in which case it slides.
			if (_prevSide == popupSide || !_element.UseGlobeCamera)
			{
				((RectTransform) _popup.transform).anchoredPosition = GetNewPopupPosition(popupSide);
				UpdateAngles(popupSide);
			}
			else
			{
				Vector2 newPosition = GetNewPopupPosition(popupSide);
				StartCoroutine(MovePopupToNewPosition(popupSide, newPosition));
			}

			// Both fields are set even when an animation starts, so on the first frame after it
			// ends the side looks unchanged and the popup snaps to its exact position.
			_prevSide = popupSide;
			_elementPosition = popupSide;
		}

		private IEnumerator MovePopupToNewPosition(TutorialElement.Side side, Vector2 newPosition)
		{
			float startTime = GameTime.Time;
			var rectTransform = (RectTransform) _popup.transform;
			var startPosition = rectTransform.anchoredPosition;
			_playingAnimation = true;
			// newPosition is fixed at the start, so a target that moves during the animation is
			// caught up by the snap afterwards.
			while (GameTime.Time < startTime + _animationTime)
			{
				// Example: with _animationTime 0.1, after 0.06 s y is 0.6, so the arrows already
				// show the new side and the popup sits at curve(0.6) along the path.
				float y = Mathf.Clamp01((GameTime.Time - startTime)/_animationTime);
				if (y > 0.5)
				{
					UpdateAngles(side);
				}
				rectTransform.anchoredPosition = Vector2.Lerp(startPosition, newPosition,
					_curve.Evaluate(y));
				yield return new WaitForEndOfFrame();
			}

			// Clearing the flag lets UpdatePopupPosition take over again on the next frame.
			_playingAnimation = false;
		}

		private Vector2 GetNewPopupPosition(TutorialElement.Side side)
		{
			Vector2 cornerOffset = GetCornerOffset(side);
			return _inputListener.anchoredPosition + cornerOffset;
		}

		/// <summary>
		/// Non-globe elements always use their default side. Globe elements keep the current side
		/// while all four of its edge midpoints fit in this transform's rect with 125 taken off its
		/// height.
		/// </summary>
		private TutorialElement.Side DetectPopupSide()
		{
			if (!_element.UseGlobeCamera)
			{
				return _element.DefaultPopupPosition;
			}

			var side = _elementPosition;
			var selfRect = transform as RectTransform;
			float screenWidth = selfRect.rect.width;
			float screenHeight = selfRect.rect.height - 125f;
			var normalRect = new Rect(0, 0, screenWidth, screenHeight);
			List<Vector2> conf = GetConfiguration(side, screenWidth, screenHeight);
			if (conf.All(point => normalRect.Contains(point)))
			{
				return side;
			}

			bool allTop = GetConfiguration(TutorialElement.Side.Top, screenWidth, screenHeight).All(point => normalRect.Contains(point));
			bool allRight =
				GetConfiguration(TutorialElement.Side.Right, screenWidth, screenHeight).All(point => normalRect.Contains(point));
			bool allBottom =
				GetConfiguration(TutorialElement.Side.Bottom, screenWidth, screenHeight).All(point => normalRect.Contains(point));
			bool allLeft =
				GetConfiguration(TutorialElement.Side.Left, screenWidth, screenHeight).All(point => normalRect.Contains(point));

			// Traced case by case, the chain below yields Top whenever Top fits, else Bottom if it
			// fits, else Right if it fits, else Left even when Left does not fit.
			if (!allTop)
			{
				if (allBottom)
				{
					side = TutorialElement.Side.Bottom;
				}
				else if (allRight)
				{
					side = TutorialElement.Side.Right;
				}
				else
				{
					side = TutorialElement.Side.Left;
				}
			}
			else if (!allRight)
			{
				if (allTop)
				{
					side = TutorialElement.Side.Top;
				}
				else if (allLeft)
				{
					side = TutorialElement.Side.Left;
				}
			}
			else if (!allBottom)
			{
				if (allTop)
				{
					side = TutorialElement.Side.Top;
				}
				else if (allLeft)
				{
					side = TutorialElement.Side.Left;
				}
				else if (allRight)
				{
					side = TutorialElement.Side.Right;
				}
			}
			else if (!allLeft)
			{
				if (allTop)
				{
					side = TutorialElement.Side.Top;
				}
				else if (allRight)
				{
					side = TutorialElement.Side.Right;
				}
			}

			return side;
		}

		/// <summary>
		/// Shifts the centre-relative popup position by half the area to get coordinates from the
		/// bottom-left corner, puts the rect's y at the popup's top, and returns the top, right,
		/// bottom and left edge midpoints. Example: an 1000x800 area and a 300x100 popup at (0, 0)
		/// give (500, 450), (650, 400), (500, 350) and (350, 400).
		/// </summary>
		private List<Vector2> GetConfiguration(TutorialElement.Side side, float screenWidth, float screenHeight)
		{
			Vector2 cornerOffset = GetCornerOffset(side);
			var popupRect = (RectTransform) _popup.transform;
			float width = popupRect.sizeDelta.x;
			float height = popupRect.sizeDelta.y;
			Vector2 position = _inputListener.anchoredPosition + cornerOffset;
			var popupWorldRect = new Rect(screenWidth/2 + position.x - width/2, screenHeight/2 + position.y + height/2,
				width, height);
			return new List<Vector2>
			{
				new Vector2(popupWorldRect.x + popupWorldRect.width/2, popupWorldRect.y),
				new Vector2(popupWorldRect.x + popupWorldRect.width, popupWorldRect.y - popupWorldRect.height/2),
				new Vector2(popupWorldRect.x + popupWorldRect.width/2, popupWorldRect.y - popupWorldRect.height),
				new Vector2(popupWorldRect.x, popupWorldRect.y - popupWorldRect.height/2)
			};
		}

		/// <summary>
		/// Shows the arrow on the popup side that faces the element, so a popup above shows its
		/// bottom arrow; exactly one arrow is active.
		/// </summary>
		private void UpdateAngles(TutorialElement.Side side)
		{
			_angleTop.SetActive(side == TutorialElement.Side.Bottom);
			_angleBottom.SetActive(side == TutorialElement.Side.Top);
			_angleLeft.SetActive(side == TutorialElement.Side.Right);
			_angleRight.SetActive(side == TutorialElement.Side.Left);
		}

		/// <summary>
		/// Distance from the listener centre to the popup centre is half the popup size along the
		/// side's axis plus the element's Offset. Example: width 300 and Offset 100 give (250, 0)
		/// for Right.
		/// </summary>
		private Vector2 GetCornerOffset(TutorialElement.Side side)
		{
			var popupRect = (RectTransform) _popup.transform;
			float width = popupRect.sizeDelta.x;
			float height = popupRect.sizeDelta.y;
			float offset = _element.Offset;
			switch (side)
			{
				case TutorialElement.Side.Top:
					return new Vector2(0, height/2 + offset);
				case TutorialElement.Side.Right:
					return new Vector2(width/2 + offset, 0);
				case TutorialElement.Side.Bottom:
					return new Vector2(0, -height/2 - offset);
				case TutorialElement.Side.Left:
					return new Vector2(-width/2 + -offset, 0);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The click identifier is posted before the screen closes, and unlike the button wrapper
		/// there is no delay.
		/// </summary>
		public void OnTouch()
		{
			CommandsStreams.Main.OnNext<string>("StoryController.EventClickUnitWithId", _element.Identifier);
			ProcessStory();
		}

		private void ProcessStory()
		{
			CommandsStreams.Main.OnNext<ScreenType>("UIManager.closeScreen", ScreenType.TutorialHighlightElementWrapper);
			CommandsStreams.Main.OnNext<string>("StoryController.EventStoryProgress", String.Empty);
		}

		private bool DetectTouchInListener()
		{
			// Only the first touch is read, and mouse input is not checked.
			var button = _inputListener;
			if (Input.touches.Length > 0)
			{
				var myTouch = Input.GetTouch(0);
				var ok = RectTransformUtility.RectangleContainsScreenPoint(button, myTouch.position,
					_renderModeOverlay ? null : _uiCamera);

				// A touch outside returns without clearing _firstPressPos, so a press that began
				// inside still counts if it ends inside.
				if (!ok)
				{
					return false;
				}

				if (myTouch.phase == TouchPhase.Began)
				{
					_firstPressPos = new Vector2(myTouch.position.x, myTouch.position.y);
				}

				// Zero means no press was recorded, so a press that begins exactly at screen (0,
				// 0) never counts. A tap reports true once and clears the start point.
				if (myTouch.phase == TouchPhase.Ended && _firstPressPos != Vector2.zero)
				{
					_firstPressPos = Vector2.zero;

					return true;
				}
			}

			return false;
		}
	}
}
