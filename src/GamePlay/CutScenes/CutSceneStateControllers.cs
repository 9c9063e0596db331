/*
 * TimelineCutScenePlayer listens on the main command stream for a cut scene to start, gives that
 * cut scene and the main camera to a shared StateController, and picks a first state by mode.
 * Update must be called each frame to advance the controller by game delta time. WaitingFadeState
 * is one of those states: it waits for the cut scene panel to report its fade-in and then hands
 * over to the camera-move state. Disposing the player drops its subscription first and then
 * disposes the controller.
 */
using System;
using Assets.Scripts.Common;
using GamePlay.CutScenes;
using JetBrains.Annotations;
using UnityEngine;

namespace GamePlay.CutScenes
{
    public class TimelineCutScenePlayer : IDisposable
    {
        public const string EVENT_CUT_SCENE_PLAY_STARTED = "TimelineCutScenePlayer.eventCutScenePlayStarted";
        public const string EVENT_CUT_SCENE_PLAY_FINISHED = "TimelineCutScenePlayer.eventCutScenePlayFinished";
        public const string EVENT_MOVE_CAMERA_TO_GAME = "TimelineCutScenePlayer.eventMoveCameraToGame";
        public const string EVENT_START_INTRO = "TimelineCutScenePlayer.eventStartIntro";

        private readonly StateController _stateController = new StateController();
        private readonly Camera _camera;

        private Yarx.CompositeDisposable _subscriptions;

        public TimelineCutScenePlayer()
        {
            // The main camera is read once, at construction, and that one instance is passed to
            // the controller for every cut scene.
            _camera = Camera.main;
            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<TimelineCutScene>("TimelineCutScene.eventStartCutScene", OnStartCutScene)
            };
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            _stateController.Dispose();
        }

        public void Update()
        {
            _stateController.Update(ServerSide.Time.GameTime.DeltaTime);
        }
        
        private void OnStartCutScene(TimelineCutScene cutScene)
        {
            _stateController.Init(cutScene, _camera);

            // Wave index 0 counts as the first wave; the panel gets this flag too.
            bool isFirstWave = cutScene.WaveIndex == 0;

            switch (cutScene.Mode)
            {
                case TimelineCutScene.ModeE.CutSceneCamera:
                    UIManager.OpenScreen(ScreenType.CutScenePanel, Utils.WrapToContext(isFirstWave), false);
                    // On the first wave the camera moves at once; later waves wait for the panel's
                    // fade-in, which WaitingFadeState turns into the same camera move.
                    _stateController.SetState(isFirstWave
                        ? _stateController.MovingCameraToCutSceneState
                        : _stateController.WaitingFadeState);
                    break;
                // Gameplay events open no panel and go straight to playing; any other mode leaves
                // the controller initialised but sets no state.
                case TimelineCutScene.ModeE.GameplayEvent:
                    _stateController.SetState(_stateController.PlayingState);
                    break;
            }
        }
    }
}

namespace GamePlay.CutScenes
{
    public class WaitingFadeState : AbstractState
    {
        private IDisposable _disposable;

        public WaitingFadeState(IStateController stateController) : base(stateController)
        {
        }

        public override void Init()
        {
            // The subscription is made in Init rather than in the constructor, so the fade event
            // is handled only once this state has been initialised.
            _disposable = CommandsStreams.Main.Subscribe("CutScenePanel.eventOnFadedIn", OnFadedIn);
        }

        public override void Update(float deltaTime)
        {
        }

        private void OnFadedIn()
        {
            // The subscription is dropped before the state change, so a second fade-in event
            // cannot trigger the camera move again.
            Utils.DisposeAndSetNull(ref _disposable);
            StateController.SetState(StateController.MovingCameraToCutSceneState);
        }

        /// <summary>
        /// The guard covers a state disposed before any fade-in arrived, while the subscription is
        /// still open.
        /// </summary>
        public override void Dispose()
        {
            if (_disposable != null)
            {
                Utils.DisposeAndSetNull(ref _disposable);
            }
        }
    }
}
