/*
 * Waits for its own fight and wave, then announces itself on the main command stream. While
 * enabled it listens for the game start and for wave events. A start for another fight disables
 * the component, and OnDisable drops both subscriptions, so the cut scene stays silent for that
 * game. When a wave event carries WaveIndex, it publishes EVENT_START_CUT_SCENE with itself as the
 * payload, leaving camera work and timeline play to whoever handles that event.
 */
using Network;
using UnityEngine;
using UnityEngine.Playables;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay.CutScenes
{
    /// <summary>
    /// A cut scene played by a timeline when its wave of its fight starts. Mode says how the camera
    /// takes part: it plays the timeline, flies to the cut scene camera, or the scene only marks a
    /// gameplay event.
    /// </summary>
    public class TimelineCutScene : MonoBehaviour
    {
        public const string EVENT_START_CUT_SCENE = "TimelineCutScene.eventStartCutScene";

        public enum ModeE
        {
            TimelineCutScene,
            CutSceneCamera,
            GameplayEvent
        }

        [SerializeField] private ModeE _mode;
        [SerializeField] private PlayableDirector _director;
        [SerializeField] private Transform _cutSceneCameraHolder;
        [SerializeField] private AnimationCurve _moveCameraToCutSceneCurve;
        [SerializeField] private AnimationCurve _moveCameraToGameCurve;
        [SerializeField] private AnimationCurve _forwardShadowDistance;
        [SerializeField] private float _duration;
        [SerializeField] private string _startTutorialAfter;

        /// <summary>
        /// Set from code rather than the inspector; OnStartGame and OnWaveStarted compare incoming
        /// ids against these two.
        /// </summary>
        [HideInInspector] public int FightIndex;
        [HideInInspector] public int WaveIndex;

        private CompositeDisposable _subscriptions;

        public ModeE Mode { get { return _mode; } }
        public PlayableDirector Director { get { return _director; } }
        public Transform CutSceneCameraHolder { get { return _cutSceneCameraHolder; } }
        public AnimationCurve MoveCameraToCutSceneCurve { get { return _moveCameraToCutSceneCurve; } }
        public AnimationCurve MoveCameraToGameCurve { get { return _moveCameraToGameCurve; } }
        public AnimationCurve ForwardShadowDistance { get { return _forwardShadowDistance; } }

        /// <summary>
        /// Play time; 0 or less plays the director's whole timeline.
        /// </summary>
        public float Duration { get { return _duration; } }

        public string StartTutorialAfter { get { return _startTutorialAfter; } }
        public bool IsFirstWave { get { return WaveIndex == 0; } }

        private void OnEnable()
        {
            // Without an assigned holder, the cut scene's own transform serves as camera holder,
            // so CutSceneCameraHolder is never null after the first enable.
            if (_cutSceneCameraHolder == null)
            {
                _cutSceneCameraHolder = transform;
            }

            // A fresh set is built on every enable and disposed in OnDisable, so disabling and
            // enabling again never leaves two subscriptions alive.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
                CommandsStreams.Main.Subscribe<int>("WavesManager.eventWaveFinished", OnWaveStarted)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnStartGame(StartGameData startGameData)
        {
            if (FightIndex != startGameData.FightIndex)
            {
                // Disabling runs OnDisable, which ends both subscriptions, so a cut scene of
                // another fight never reacts to later waves.
                enabled = false;
            }
        }

        private void OnWaveStarted(int waveId)
        {
            if (WaveIndex == waveId)
            {
                CommandsStreams.Main.OnNext(EVENT_START_CUT_SCENE, this);
            }
        }

        public override string ToString()
        {
            return Utils.F("TimelineCutScene FightId {0}, WaveId {1}", FightIndex, WaveIndex);
        }
    }
}
