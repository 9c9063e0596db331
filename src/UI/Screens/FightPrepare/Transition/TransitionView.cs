/*
 * Drives the 3D side of the transition through command-stream events it subscribes to while
 * enabled. The screen's initialize event loads the background for the game's fraction and
 * initializes the leader and minion bot models. The siege event stops the camera animator and sets
 * the window switcher to siege. A background fade-in snapshots the camera and plays the assault
 * camera animation, and a fade-out puts the snapshot back. The clear event re-enables the window
 * animator. Disabling disposes the subscriptions and deactivates the background loader.
 */
using System;
using Assets.Scripts.Common;
using UI.Screens.FightPrepare.Assault;
using BaseScene;
using ServerData;
using UnityEngine;
using Yarx;

namespace UI.Screens.FightPrepare.Transition
{
    public class TransitionView : MonoBehaviour
    {
        public const string EVENT_FADE_INTERFACES = "TransitionView.FadeInterfaces";
        public const string EVENT_FADE_BACKGROUND = "TransitionView.FadeBackground";
        public const string EVENT_GOTO_SIEGE = "TransitionView.GoToSiege";
        public const string EVENT_CLEAR = "TransitionView.Clear";

        [SerializeField]
        private BackgroundLoader _backgroundLoader;
        [SerializeField] protected TransitionBotModelLoader _leaderBot;
        [SerializeField] protected TransitionBotModelLoader[] _minionBots;
        [SerializeField]
        private Camera _camera;
        [SerializeField] protected Animator _cameraAnimator;
        [SerializeField] protected float _botAnimationSequenceDuration = 1;
        [SerializeField] protected float _resultWindowDuration = 1;
        [SerializeField] protected float _effectDuration = 1;

        protected CompositeDisposable _subscriptions;
        private IDisposable _rewardSubscription;
        private RenderTexture _overlapBackgroundRenderTexture;

        protected ILocalGame _game;
        protected ICutSceneStep _currentStep;

        private void OnEnable()
        {
            // The loader is activated before subscribing, so it is already active when an
            // initialize event calls Load on it.
            _backgroundLoader.gameObject.SetActive(true);
            Subscribe();
        }

        /// <summary>
        /// Subclasses may override this to subscribe to more events; Dispose releases everything
        /// held in _subscriptions as one composite.
        /// </summary>
        protected virtual void Subscribe()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ILocalGame, Units>(TransitionScreen.EVENT_INITIALIZE, OnInitialized),
                CommandsStreams.Main.Subscribe(EVENT_GOTO_SIEGE, OnGotoSiege),
                CommandsStreams.Main.Subscribe<bool>(EVENT_FADE_BACKGROUND, OnFadeBackground),
                CommandsStreams.Main.Subscribe(EVENT_CLEAR, OnClear)
            };
        }

        private void OnClear()
        {
            CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetAnimatorEnable", true);
            _cameraAnimator.enabled = false;
        }

        /// <summary>
        /// Snapshot of a camera's parent, local position, local rotation and field of view, used to
        /// undo the assault camera animation.
        /// </summary>
        public sealed class CameraMemento
        {
            private readonly Transform _parent;
            private readonly Vector3 _localPosition;
            private readonly Quaternion _localRotation;
            private readonly float _fov;

            public CameraMemento(Camera camera)
            {
                _parent = camera.transform.parent;
                _localPosition = camera.transform.localPosition;
                _localRotation = camera.transform.localRotation;
                _fov = camera.fieldOfView;
            }

            public void Restore(Camera camera)
            {
                // The parent is restored first because the saved position and rotation are local
                // to that parent.
                camera.transform.SetParent(_parent, false);
                camera.transform.localPosition = _localPosition;
                camera.transform.localRotation = _localRotation;
                camera.fieldOfView = _fov;
            }
        }
        private CameraMemento _cameraMemento;

        private void OnFadeBackground(bool fade)
        {
            if (fade)
            {
                // A new snapshot is taken on every fade-in, so two fade-ins in a row keep only the
                // later pose.
                _cameraMemento = new CameraMemento(_camera);
                _cameraAnimator.SetTrigger("Assault");
            }
            else
            {
                // A fade-out with no earlier fade-in has nothing to restore and is ignored. The
                // snapshot is not cleared after restoring, so repeated fade-outs restore the same
                // pose.
                if (_cameraMemento == null)
                    return;
                _cameraMemento.Restore(_camera);
            }
        }

        private void OnGotoSiege()
        {
            // With its animator disabled, the camera stays where the animation last put it.
            _cameraAnimator.enabled = false;

            CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetSiegeState", true);
        }

        private void OnInitialized(ILocalGame game, Units leaderUnit)
        {
            // Each initialize first takes the window animator out of siege state, so every
            // transition starts from the non-siege state.
            CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetSiegeState", false);

            _game = game;
            SetBackground(game.GetFraction());
            InitializeBotModels();
        }
        
        private void OnDisable()
        {
            Dispose();

            _backgroundLoader.gameObject.SetActive(false);
        }

        protected virtual void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        private void SetBackground(Fractions fraction)
        {
            _backgroundLoader.Load(fraction);
        }

        private void InitializeBotModels()
        {                   
            // Init receives true only for the leader; each bot in the minion array gets false.
            _leaderBot.Init(true);
            foreach (var bot in _minionBots)
                bot.Init(false);
        }
    }
}
