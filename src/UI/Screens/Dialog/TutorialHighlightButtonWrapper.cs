/*
 * Highlights a TutorialButton for a story step. InitWithContext looks up the enabled button by
 * identifier, points its Listener at OnTouch and records the time from which touches count. Update
 * then places the circle and popup again every frame. The popup side comes from where the target
 * sits on screen unless the button forces a side. A matching touch schedules, once, a delayed
 * action that closes this screen and advances the story, and while enabled the wrapper shows only
 * in the Game HUD state.
 */
namespace UI.Screens.Dialog
{
	using System;
	using Assets.Scripts.Common;
	using global::Common.Scheduler;
	using Common;
	using Network;
	using static Network.HudStateData;
	using ServerSide.Time;
	using UI.Screens.Story;
	using UnityEngine;
	using Yarx.Subjects;

	[UiScreen(Type = ScreenType.TutorialHighlightButtonWrapper)]
	public class TutorialHighlightButtonWrapper : MonoBehaviour, IInitWithContext
	{
		public enum PositionE
		{
			Left,
			Right
		}

		public enum SideE
		{
			None,
			Top,
			Right,
			Bottom,
			Left
		}

		[SerializeField] private GameObject _circle;
		[SerializeField] private GameObject _innerCircle;
		[SerializeField] private GameObject _popup;

		private Vector2 _firstPressPos;
		private Camera _uiCamera;
		private bool _renderModeOverlay;
		private float _reactionStartTime;
		private StoryController.StoryItemHighlightButton _info;
		private GameObject _additionalObject;

		private TutorialButton _tutorialButton;
		private IScheduledAction _action;
		private string _phrase;
		private IDisposable _subscription;

		private void OnEnable()
		{
			// The subscription lasts from OnEnable to OnDisable, so HUD changes while disabled are
			// missed unless a later InitWithContext context carries a HUD state.
			_subscription = CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged",
				OnHudStateChnge);
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscription);
		}

		/// <summary>
		/// Hides by alpha only: a non-Game state sets alpha 0 and leaves the CanvasGroup's other
		/// flags as they are. Without a CanvasGroup nothing happens.
		/// </summary>
		private void OnHudStateChnge(HudStateData hudStateData)
		{
			var canvasGroup = GetComponent<CanvasGroup>();
			if (canvasGroup)
			{
				canvasGroup.alpha = hudStateData.State == HudState.Game
					? 1
					: 0;
			}
		}

		public void InitWithContext(object context)
		{
			// Clearing the action lets a touch on the new step schedule again, since OnTouch
			// ignores touches while it is set.
			_action = null;
			_uiCamera = UiCamera.GetUiCamera();
			var canvas = GetComponentInParent<Canvas>();
			if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay)
			{
				_renderModeOverlay = true;
			}

			_info = context.GetFromContext<StoryController.StoryItemHighlightButton>();

			_tutorialButton = TutorialButton.GetAllTutorialButtons().Find(item => item.Identifier == _info.ButtonIdentifier && item.enabled);
			// On a miss _tutorialButton is null, so Update stops positioning and the rest of the
			// setup is skipped.
			if (_tutorialButton == null)
			{
				Debug.LogWarning(Utils.F("TutorialButton with identifier {0} not found!", _info.ButtonIdentifier));
				return;
			}

			_tutorialButton.Listener = OnTouch;

			_phrase = context.GetFromContext<string>();
			if (_additionalObject != null)
			{
				Destroy(_additionalObject);
			}

			if (_info.AdditionalPrefab != null)
			{
				_additionalObject = Instantiate(_info.AdditionalPrefab, transform, false);
			}

			// OnTouch ignores touches until Delay seconds of game time have passed.
			_reactionStartTime = _info.Delay + GameTime.Time;

			var hudStateData = context.GetFromContext<HudStateData>();
			if (hudStateData != null)
			{
				OnHudStateChnge(hudStateData);
			}

			UpdatePosition();
		}

		private void Update()
		{
			if (_tutorialButton != null)
			{
				UpdatePosition();
			}
		}

		private void UpdatePosition()
		{
			// A zero button Scale is treated as 1 so the circle never collapses.
			var k = Mathf.Approximately(_tutorialButton.Scale, 0)
				? 1
				: _tutorialButton.Scale;
			((RectTransform) _circle.transform).localScale = new Vector3(k, k, k);

			var myRect = (RectTransform) _circle.transform;
			myRect.position = _tutorialButton.Target.position;

			SideE side = DetectTargetSide(_tutorialButton.Target);
			var position = DetectTargetPosition(_tutorialButton.Target);

			if (_tutorialButton.ForceArrowSide != SideE.None)
			{
				side = _tutorialButton.ForceArrowSide;
			}

			// InitWithSide returns an offset that is subtracted from the circle position, and then
			// the side gap is added.
			var delta = _popup.GetComponent<TutorialPopupView>().InitWithSide(side, position, _phrase);

			var popupRect = (RectTransform) _popup.transform;

			popupRect.anchoredPosition = myRect.anchoredPosition - delta + GetSideOffset(side);
		}

		/// <summary>
		/// Gap between the circle and the popup: half the inner circle's width plus 20. Example:
		/// inner width 100 and popup height 80 give (-70, 40) for Right and (0, 60) for Bottom,
		/// while Top and None give zero.
		/// </summary>
		private Vector2 GetSideOffset(SideE side)
		{
			var popupRect = (RectTransform) _popup.transform;
			var innerCircle = (RectTransform) _innerCircle.transform;

			float length = innerCircle.sizeDelta.x / 2;
			const float delta = 20;

			switch (side)
			{
				case SideE.Top:
					return new Vector2(0, 0);
				case SideE.Bottom:
					return new Vector2(0, popupRect.sizeDelta.y / 2 + delta);
				case SideE.Right:
					return new Vector2(-delta - length, popupRect.sizeDelta.y / 2);
				case SideE.Left:
					return new Vector2(delta + length, popupRect.sizeDelta.y / 2);
				default:
					return new Vector2(0, 0);
			}
		}

		private PositionE DetectTargetPosition(Transform targetRect)
		{
			var screenPoint = RectTransformUtility.WorldToScreenPoint(_renderModeOverlay ? null : _uiCamera,
				targetRect.position);

			// Integer division. With width 1080 the middle is 540, so a target at x 800 gives 0.48
			// and is Right, and x exactly 540 also counts as Right.
			var middleScreen = Screen.width / 2;

			var thisOneIsOnTheRight = ((screenPoint.x - middleScreen) / middleScreen);
			var position = thisOneIsOnTheRight >= 0 ? PositionE.Right : PositionE.Left;

			return position;
		}

		private SideE DetectTargetSide(Transform targetRect)
		{
			var screenPoint = RectTransformUtility.WorldToScreenPoint(_renderModeOverlay ? null : _uiCamera,
				targetRect.position);

			var middleScreen = Screen.width / 2;
			var middleScreenY = Screen.height / 2;

			float x = ((screenPoint.x - middleScreen) / middleScreen);
			float y = ((screenPoint.y - middleScreenY) / middleScreenY);
			// x and y are offsets from the screen centre, scaled to about -1..1, and the larger
			// one picks the axis. A dominant negative x still falls through to Top or Bottom, so
			// Left comes only from ForceArrowSide. Example: on a 1080x1920 screen, point (100,
			// 1000) gives x -0.81 and y 0.04, which yields Top.
			return Mathf.Abs(x) >= Mathf.Abs(y)
				? x >= 0
					? SideE.Right
					: y >= 0
						? SideE.Top
						: SideE.Bottom
				: y >= 0
					? SideE.Top
					: SideE.Bottom;
		}

		public void OnTouch(string identifier)
		{
			// Only the first matching touch after the delay counts; later touches are dropped
			// while the action exists.
			if (_action != null || GameTime.Time < _reactionStartTime || identifier != _info.ButtonIdentifier)
			{
				return;
			}

			// Duration seconds after the touch, the scheduled action closes this screen and posts
			// story progress; it is handed to the scheduler through the command stream.
			_action = ScheduledActionFactory.CreateActionAtTime(
				delegate
				{
					CommandsStreams.Main.OnNext<ScreenType>("UIManager.closeScreen", ScreenType.TutorialHighlightButtonWrapper);
					CommandsStreams.Main.OnNext<string>("StoryController.EventStoryProgress", String.Empty);
				}, GameTime.Time + _info.Duration);
			CommandsStreams.Main.OnNext<IScheduledAction>("SchedulerBehaviour.ScheduleAction",
				_action);
		}
	}
}
