/*
 * Plays one CutScene at a time through a four-state machine, advanced by the owner calling Update
 * every frame. A CutScene published on EVENT_START_CUT_SCENE becomes the playing scene. The camera
 * then blends onto the cut scene's holder, stays pinned there while the animators run, and blends
 * back, after which the cut scene finishes. Every transition goes through the CurrentState setter,
 * which zeroes the shared timer and performs the entry actions for the new state. Dispose
 * unsubscribes and returns to NotStarted, which freezes the scene's animators and releases it.
 */
using System;
using Common;
using Common.Scheduler;
using Network;
using Tools;
using UI;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay.CutScenes
{
public class CutScenePlayer : IDisposable
{
    public const string EVENT_CUT_SCENE_PLAY_STARTED = "CutScenePlayer.eventCutScenePlayStarted";
    public const string EVENT_CUT_SCENE_PLAY_FINISHED = "CutScenePlayer.eventCutScenePlayFinished";
    public const string EVENT_MOVE_CAMERA_TO_GAME = "CutScenePlayer.eventMoveCameraToGame";
    public const string EVENT_START_INTRO = "CutScenePlayer.eventStartIntro";

    private enum State
    {
        NotStarted,
        MovingCameraToCutScene,
        Playing,
        MovingCameraToGame
    }

    private Yarx.CompositeDisposable _subscriptions;
    private CutScene _playingCutScene;
    private readonly Camera _camera;
    /// <summary>
    /// Seconds spent in the current camera blend; each state change resets it to zero.
    /// </summary>
    private float _timer;
    private State _currentState;
    /// <summary>
    /// Captured on entering MovingCameraToGame because StartIntro runs later through the scheduler,
    /// by which time _playingCutScene may already be cleared.
    /// </summary>
    private bool _introFromFirstWave;

    public CutScenePlayer(Camera camera)
    {
        _camera = camera;
        _subscriptions = new Yarx.CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<CutScene>(CutScene.EVENT_START_CUT_SCENE, OnStartCutScene)
        };
    }

    private State CurrentState
    {
        get { return _currentState; }
        set
        {
            _timer = 0f;
            _currentState = value;

            switch (_currentState)
            {
                case State.NotStarted:
                    // The null check covers Dispose, which sets NotStarted even when nothing is
                    // playing.
                    if (_playingCutScene != null)
                    {
                        _playingCutScene.EnableAnimators(false);
                        _playingCutScene = null;
                    }
                    break;

                case State.MovingCameraToCutScene:
                    CommandsStreams.Main.OnNext("PlayerController.ZoomOut");
                    CommandsStreams.Main.OnNext("Connector.hudStateChanged", HudStateData.Create(false, HudStateData.HudState.CutScene));
                    break;

                case State.Playing:
                    _playingCutScene.EnableAnimators(true);
                    break;

                case State.MovingCameraToGame:
                    // Listeners receive the duration of the return blend in seconds.
                    CommandsStreams.Main.OnNext(EVENT_MOVE_CAMERA_TO_GAME, Utils.GetDuration(_playingCutScene.MoveCameraToGameCurve));
                    _introFromFirstWave = _playingCutScene.WaveIndex == 0;
                    // The intro is scheduled StartGameDelay seconds after this point, independent
                    // of the blend length; with a 0.3 s delay and a 2 s curve, it fires 0.3 s into
                    // the blend.
                    IScheduledAction introAction = ScheduledActionFactory.CreateDelayedAction(StartIntro, _playingCutScene.StartGameDelay);
                    CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", introAction);
                    _playingCutScene.EnableAnimators(false);
                    break;
            }
        }
    }

    private void StartIntro()
    {
        CommandsStreams.Main.OnNext(EVENT_START_INTRO);
        // Only WaveIndex 0 leads to the intro HUD, which is hidden; any later wave shows the game
        // HUD.
        HudStateData hudState = _introFromFirstWave
            ? HudStateData.Create(false, HudStateData.HudState.Intro)
            : HudStateData.Create(true, HudStateData.HudState.Game);
        CommandsStreams.Main.OnNext("Connector.hudStateChanged", hudState);
    }

    public void Dispose()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
        // Entering NotStarted here stops the animators of any scene still in progress.
        CurrentState = State.NotStarted;
    }

    public void Update()
    {
        switch (CurrentState)
        {
            case State.MovingCameraToCutScene:
                // The start argument is the camera's own pose, read fresh every frame, so each
                // frame moves the camera by the blend factor toward the holder. The state changes
                // when the timer reaches the curve's duration.
                if (LerpCamera(_camera.transform.position, _playingCutScene.CutSceneCameraHolder.position, _camera.transform.rotation, _playingCutScene.CutSceneCameraHolder.rotation, _playingCutScene.MoveCameraToCutSceneCurve))
                {
                    CurrentState = State.Playing;
                }
                break;

            case State.Playing:
                _camera.transform.position = _playingCutScene.CutSceneCameraHolder.position;
                _camera.transform.rotation = _playingCutScene.CutSceneCameraHolder.rotation;
                // Layer 0 normalized time reaches 1 once the current animator state has played
                // through once; that marks the end of the cut scene.
                var state = _playingCutScene.CameraAnimator.GetCurrentAnimatorStateInfo(0);
                if (state.normalizedTime >= 1)
                {
                    CurrentState = State.MovingCameraToGame;
                }
                break;

            case State.MovingCameraToGame:
                // The return blend mirrors the inbound one, with the holder pose as start and the
                // camera's current pose as finish. Reaching the curve duration ends the cut scene.
                bool lerpCamera = LerpCamera(_playingCutScene.CutSceneCameraHolder.position, _camera.transform.position,
                    _playingCutScene.CutSceneCameraHolder.rotation, _camera.transform.rotation, _playingCutScene.MoveCameraToGameCurve);
                if (lerpCamera)
                {
                    FinishCutScene();
                }
                break;
        }
    }

    private bool LerpCamera(Vector3 startPosition, Vector3 finishPosition, Quaternion startRotation, Quaternion finishRotation, AnimationCurve curve)
    {
        _timer += ServerSide.Time.GameTime.DeltaTime;

        // Only the curve's duration is used, and the blend is linear in time; with a 2 s curve and
        // 0.5 s elapsed, the factor is 0.25.
        float curveDuration = Utils.GetDuration(curve);
        if (curveDuration > 0)
        {
            float deltaTime = _timer / curveDuration;
            _camera.transform.position = Vector3.Lerp(startPosition, finishPosition, deltaTime);
            _camera.transform.rotation = Quaternion.Lerp(startRotation, finishRotation, deltaTime);
        }
        else
        {
            // A curve with no duration snaps the camera immediately, and the method returns true
            // on its first call because 0 >= 0.
            _camera.transform.position = finishPosition;
            _camera.transform.rotation = finishRotation;
        }

        return _timer >= curveDuration;
    }

    private void OnStartCutScene(CutScene cutScene)
    {
        // The scene is stored before the state change so that the next Update has a target to
        // blend toward.
        _playingCutScene = cutScene;
        CurrentState = State.MovingCameraToCutScene;
        CommandsStreams.Main.OnNext(EVENT_CUT_SCENE_PLAY_STARTED);
        UIManager.OpenScreen(ScreenType.CutScenePanel);
    }

    private void FinishCutScene()
    {
        // A non-empty StartTutorialAfter starts that story once the camera is back.
        if (!string.IsNullOrEmpty(_playingCutScene.StartTutorialAfter))
        {
            StoryController.Log(Utils.F("Start story {0} after cutscene {1}", _playingCutScene.StartTutorialAfter, _playingCutScene.name));
            CommandsStreams.Main.OnNext("StoryController.EventStoryStart", _playingCutScene.StartTutorialAfter);
        }
        // NotStarted stops the animators and clears the scene before the finished event goes out.
        CurrentState = State.NotStarted;
        CommandsStreams.Main.OnNext(EVENT_CUT_SCENE_PLAY_FINISHED);
    }
}
}
