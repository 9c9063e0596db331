/*
 * Plays the helicopter attack cut scene on request and reports when it ends. A bool on
 * EVENT_PLAY_CUT_SCENE picks the victory or defeat director. When that director starts, the camera
 * is handed to Cinemachine and the interfaces fade. When it stops, the camera is restored and
 * EVENT_CUT_SCENE_FINISHED is published for the prepare screen.
 */
using Assets.Scripts.Common;
using UI.Screens.FightPrepare.Assault;
using UI.Screens.FightPrepare.Transition;
using UnityEngine;
using UnityEngine.Playables;

namespace UI.Screens.FightPrepare.HelicopterAttack
{
	public class HelicopterAttackController : MonoBehaviour
	{
		public const string EVENT_PLAY_CUT_SCENE = "HelicopterAttackController.PlayCutScene";
		
		public const string EVENT_CUT_SCENE_FINISHED = "HelicopterAttackController.CutSceneFinished";
		
		[SerializeField]
		private TerrorAssaultHelicopterModelLoader _helicopterLoader;

		[SerializeField]
		private Camera _camera;

		[SerializeField]
		private PlayableDirector _victorySequenceDirector;

		[SerializeField]
		private PlayableDirector _defeatSequenceDirector;

		private PlayableDirector _currentPlayableDirector;

		private TransitionView.CameraMemento _cameraMemento;
		
		private Cinemachine.CinemachineBrain _cinemachineBrain;

		private Yarx.CompositeDisposable _subscriptions;

		/// <summary>
		/// The play event is only heard while this component is enabled.
		/// </summary>
		private void OnEnable()
		{
			_subscriptions = new Yarx.CompositeDisposable
			{
				CommandsStreams.Main.Subscribe(EVENT_PLAY_CUT_SCENE, new Yarx.Subjects.Callback<bool>(PlaySequence))
			};
		}

		private void OnDisable()
		{
			// Unhooks the current director as well, in case the component is disabled
			// mid-sequence.
			ClearDirectorSubscriptions();
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void PlaySequence(bool isVictory)
		{
			_currentPlayableDirector = isVictory ? _victorySequenceDirector : _defeatSequenceDirector;
			// Handlers are hooked per play and removed in OnStopped, so repeated plays don't stack
			// them.
			AddDirectorSubscriptions();
			_currentPlayableDirector.gameObject.SetActive(true);
		}

		private void OnPlayed(PlayableDirector director)
		{
			ToggleAnimators(true);
			// The camera state is saved before the brain is enabled and the clear flags are
			// changed, so Restore in OnStopped returns to what was recorded here.
			_cameraMemento = new TransitionView.CameraMemento(_camera);
			_cinemachineBrain = _camera.GetComponent<Cinemachine.CinemachineBrain>();
			_cinemachineBrain.enabled = true;
			_camera.clearFlags = CameraClearFlags.Skybox;
			CommandsStreams.Main.OnNext("TransitionView.FadeInterfaces", true);
		}

		private void OnPaused(PlayableDirector director)
		{
		}

		/// <summary>
		/// Needs OnPlayed to have run for this play, because it uses the memento and brain set
		/// there.
		/// </summary>
		private void OnStopped(PlayableDirector director)
		{
			CommandsStreams.Main.OnNext("TransitionView.FadeInterfaces", false);
			ClearDirectorSubscriptions();
			_currentPlayableDirector.gameObject.SetActive(false);
			_cinemachineBrain.enabled = false;
			_cameraMemento.Restore(_camera);
			// Published only after the camera is restored and the director hidden.
			CommandsStreams.Main.OnNext(EVENT_CUT_SCENE_FINISHED);
			ToggleAnimators(false);
		}

		private void AddDirectorSubscriptions()
		{
			if (!(_currentPlayableDirector == null))
			{
				_currentPlayableDirector.played += OnPlayed;
				_currentPlayableDirector.paused += OnPaused;
				_currentPlayableDirector.stopped += OnStopped;
			}
		}

		private void ClearDirectorSubscriptions()
		{
			if (!(_currentPlayableDirector == null))
			{
				_currentPlayableDirector.played -= OnPlayed;
				_currentPlayableDirector.paused -= OnPaused;
				_currentPlayableDirector.stopped -= OnStopped;
			}
		}

		private void ToggleAnimators(bool enabled)
		{
			if (!(_helicopterLoader == null))
			{
				_helicopterLoader.ToggleModelAnimator(enabled);
			}
		}
	}
}
