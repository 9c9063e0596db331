/*
 * Letterbox overlay shown around cut scenes. On init it shows the strips at full height; when
 * there is no cut scene, it collapses them and switches the animator to a black screen. When a cut
 * scene player announces the camera move to gameplay, Update shrinks the strips to zero and blends
 * the camera field of view from the cut scene value to the fight value over the move duration plus
 * an offset, then closes the screen. Animation events and a mecanim black screen event toggle
 * _isBlackScreen, which pauses the shrinking and makes closing wait for the fade out.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.Serialization;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens
{
	[UiScreen(Type = ScreenType.CutScenePanel)]
	public class CutScenePanel : MonoBehaviour, IInitWithContext
	{
		public const string EVENT_ON_FADED_IN = "CutScenePanel.eventOnFadedIn";

		[SerializeField]
		private float _stripsHideTimeOffset;

		[SerializeField]
		private RectTransform[] _strips;

		private CompositeDisposable _subscriptions;

		private float _defaultStripHeight;

		private bool _isHiding;

		private bool _isBlackScreen;

		private float _cameraMovementDuration;

		private float _timer;

		private Animator _animator;

		private Camera _camera;

		private Storage _storage;

		private void Awake()
		{
			// The first strip's height at wake is taken as the full height for every strip, and
			// later restores use it.
			_defaultStripHeight = _strips[0].rect.height;
			_animator = GetComponent<Animator>();
			_camera = Camera.main;
			_storage = Storage.GetStorage();
		}

		public void InitWithContext(object context)
		{
			bool hasCutScene = false;
			context.GetFromContext(ref hasCutScene);
			_isHiding = false;
			if (hasCutScene)
			{
				_isBlackScreen = false;
				SetStripsHeight(_defaultStripHeight);
			}
			else
			{
				_isBlackScreen = true;
				SetStripsHeight(0f);
				_animator.SetTrigger("BlackScreen");
			}
			_animator.SetTrigger("Start");
			// These subscriptions are created on each init and released only in OnDisable.
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<float>("CutScenePlayer.eventMoveCameraToGame", OnMoveCameraToGame),
				CommandsStreams.Main.Subscribe<float>("TimelineCutScenePlayer.eventMoveCameraToGame", OnMoveCameraToGame),
				CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent)
			};
		}

		private void OnMecanimEvent(string eventName, GameObject sender)
		{
			if (eventName == "blackScreenTransition")
			{
				_isBlackScreen = true;
				_animator.SetTrigger("BlackScreen");
			}
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void Update()
		{
			// While a black screen is up, nothing advances; OnFadeOutEnd then clears the flag and
			// closes the screen directly.
			if (_isHiding && !_isBlackScreen)
			{
				_timer += GameTime.DeltaTime;
				// Lerp clamps its parameter, so the strips stay at zero once the timer passes the
				// duration. Example: a duration of 2 with the timer at 0.5 leaves the strips at
				// three quarters of full height.
				float stripHeight = Mathf.Lerp(_defaultStripHeight, 0f, _timer / _cameraMovementDuration);
				foreach (RectTransform rectTransform in _strips)
				{
					rectTransform.SetHeight(stripHeight);
				}
				float t = Mathf.Clamp01(_timer / _cameraMovementDuration);
				FightSettings fightSettings = _storage.FightSettings;
				_camera.fieldOfView = Mathf.Lerp(fightSettings.CutsceneFov, fightSettings.FieldOfView, t);
				// The screen closes on the frame the timer reaches the duration, after the final
				// height and field of view have been applied.
				if (_timer >= _cameraMovementDuration)
				{
					Hide();
				}
			}
		}

		private void OnMoveCameraToGame(float movementDuration)
		{
			_isHiding = true;
			// The total includes the serialized offset; for example, a 1.5 second move with a 0.5
			// offset runs for 2 seconds.
			_cameraMovementDuration = movementDuration + _stripsHideTimeOffset;
			// A positive duration lets Update animate the change. Otherwise the change is instant:
			// under a black screen the strips and field of view snap and closing waits for
			// OnFadeOutEnd, and without one the screen closes now.
			if (_cameraMovementDuration > 0f)
			{
				_timer = 0f;
			}
			else if (_isBlackScreen)
			{
				SetStripsHeight(0f);
				FightSettings fightSettings = _storage.FightSettings;
				_camera.fieldOfView = fightSettings.FieldOfView;
			}
			else
			{
				Hide();
			}
		}

		public void Hide()
		{
			UIManager.CloseScreen(ScreenType.CutScenePanel);
		}

		[UsedImplicitly]
		private void OnFadeOutEnd()
		{
			_isBlackScreen = false;
			if (_isHiding)
			{
				Hide();
			}
		}

		[UsedImplicitly]
		private void OnFadedIn()
		{
			SetStripsHeight(_defaultStripHeight);
			CommandsStreams.Main.OnNext("CutScenePanel.eventOnFadedIn");
		}

		private void SetStripsHeight(float height)
		{
			foreach (RectTransform rectTransform in _strips)
			{
				rectTransform.SetHeight(height);
			}
		}
	}
}
