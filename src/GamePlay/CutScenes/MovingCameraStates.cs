/*
 * Provides two camera-transition states for the cut scene state machine, sharing a base that
 * blends the camera pose along an animation curve. Each subclass Init works out the start and
 * finish poses, stores them through the protected Init, and publishes its entry messages. Each
 * Update adds the frame time and blends the camera. Once the curve's duration is reached, or at
 * once in GameplayEvent mode, OnFinish advances the controller. The inbound state moves on to
 * PlayingState. The return state starts the optional story, goes back to NotStartedState and
 * announces that the cut scene has finished.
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
public abstract partial class MovingCameraState : AbstractState
{
    private Vector3 _finishPosition;
    private Vector3 _startPosition;

    protected readonly TimelineCutScene _cutScene;
    protected readonly Camera _camera;
    private readonly AnimationCurve _curve;
    private Quaternion _startRotation;
    private Quaternion _finishRotation;
    /// <summary>
    /// The curve's duration, computed once in the constructor, decides when the blend is complete.
    /// </summary>
    private readonly float _duration;
    /// <summary>
    /// Elapsed seconds accumulated across Update calls.
    /// </summary>
    private float _time;

    protected MovingCameraState(IStateController stateController, TimelineCutScene cutScene, Camera camera, AnimationCurve curve) : base(stateController)
    {
        _startPosition = Vector3.zero;
        _finishPosition = Vector3.zero;
        _startRotation = Quaternion.identity;
        _finishRotation = Quaternion.identity;
        _cutScene = cutScene;
        _camera = camera;
        _curve = curve;
        _duration = Utils.GetDuration(curve);
        _time = 0;
    }

    protected void Init(Vector3 startPosition, Vector3 finishPosition, Quaternion startRotation, Quaternion finishRotation)
    {
        _startPosition = startPosition;
        _finishPosition = finishPosition;
        _startRotation = startRotation;
        _finishRotation = finishRotation;
    }

    public override void Update(float deltaTime)
    {
        // In GameplayEvent mode the state finishes on its first Update without moving the camera.
        bool forceFinish = _cutScene.Mode == TimelineCutScene.ModeE.GameplayEvent;
        bool finish = forceFinish || LerpCamera(deltaTime);
        if (finish)
        {
            OnFinish();
        }
    }

    private bool LerpCamera(float deltaTime)
    {
        _time += deltaTime;

        if (_duration > 0)
        {
            // The curve's value at the elapsed time is the blend factor, clamped to 0..1. If the
            // curve reads 0.4 at 0.5 s, the camera sits 40% of the way from start to finish.
            float lerp = Mathf.Clamp01(_curve.Evaluate(_time));
            
            _camera.transform.position = Vector3.Lerp(_startPosition, _finishPosition, lerp);
            _camera.transform.rotation = Quaternion.Lerp(_startRotation, _finishRotation, lerp);
        }
        else
        {
            _camera.transform.position = _finishPosition;
            _camera.transform.rotation = _finishRotation;
        }

        // A curve with no duration snaps to the finish pose and reports completion on the first
        // Update.
        return _time >= _duration;
    }

    protected abstract void OnFinish();
}

public class MovingCameraToCutSceneState : MovingCameraState
{
    public MovingCameraToCutSceneState(IStateController stateController, TimelineCutScene cutScene, Camera camera) : base(stateController, cutScene, camera, cutScene.MoveCameraToCutSceneCurve)
    {
    }

    public override void Init()
    {
        // Without a holder, the finish pose is the camera's own pose, so the blend leaves the
        // camera where it is.
        Vector3 finishPosition = _cutScene.CutSceneCameraHolder != null
            ? _cutScene.CutSceneCameraHolder.position
            : _camera.transform.position;
        Quaternion finishRotation = _cutScene.CutSceneCameraHolder != null
            ? _cutScene.CutSceneCameraHolder.rotation
            : _camera.transform.rotation;
        Init(_camera.transform.position, finishPosition, _camera.transform.rotation, finishRotation);

        // These messages announce the start, zoom the player controller out, hide the HUD in cut
        // scene mode and blend the fog toward first person.
        CommandsStreams.Main.OnNext("TimelineCutScenePlayer.eventCutScenePlayStarted");
        CommandsStreams.Main.OnNext("PlayerController.ZoomOut");
        CommandsStreams.Main.OnNext("Connector.hudStateChanged", HudStateData.Create(false, HudStateData.HudState.CutScene));
        CommandsStreams.Main.OnNext("FogController.StartLerpFog", FogController.FogState.FirstPerson);
    }

    protected override void OnFinish()
    {
        StateController.SetState(StateController.PlayingState);
    }
}

public partial class MovingCameraToGameState : MovingCameraState
{
    private Vector3 _startCameraPosition;

    private readonly bool _isFirstWave;
    private readonly string _startTutorialAfter;
    /// <summary>
    /// Holds the duration of the return curve in seconds, not the curve itself.
    /// </summary>
    private readonly float _moveCameraToGameCurve;
    private Quaternion _startCameraRotation;
    
    public MovingCameraToGameState(IStateController stateController, TimelineCutScene cutScene, Camera camera) : base(stateController, cutScene, camera, cutScene.MoveCameraToGameCurve)
    {
        _isFirstWave = cutScene.IsFirstWave;
        _startTutorialAfter = cutScene.StartTutorialAfter;
        _moveCameraToGameCurve = Utils.GetDuration(cutScene.MoveCameraToGameCurve);
        // The camera pose at construction time becomes the return target, unless Init replaces it
        // for the first wave.
        _startCameraPosition = _camera.transform.position;
        _startCameraRotation = _camera.transform.rotation;
    }

    public override void Init()
    {
        // For the first wave, the camera returns to the position supplied by the intro camera
        // stream and takes the player unit's rotation.
        if (_isFirstWave)
        {
            _startCameraPosition = Utils.GetFromStream<Vector3>("IntroCameraController.updateCameraPosition", null);
            _startCameraRotation = Unit.GetPlayerUnit().transform.rotation;
        }

        Vector3 finishPosition = _cutScene.CutSceneCameraHolder != null
            ? _cutScene.CutSceneCameraHolder.position
            : _camera.transform.position;
        Quaternion finishRotation = _cutScene.CutSceneCameraHolder != null
            ? _cutScene.CutSceneCameraHolder.rotation
            : _camera.transform.rotation;
        // Start and finish are reversed compared with the inbound state, so the camera moves from
        // the holder back to the saved game pose.
        Init(finishPosition, _startCameraPosition, finishRotation, _startCameraRotation);

        CommandsStreams.Main.OnNext("TimelineCutScenePlayer.eventMoveCameraToGame", _moveCameraToGameCurve);
        if (!_isFirstWave)
        {
            // A zero-length return switches the fog to top-down at once; any other length blends
            // it.
            bool needFog = !Mathf.Approximately(_moveCameraToGameCurve, 0);
            CommandsStreams.Main.OnNext(needFog ? "FogController.StartLerpFog" : "FogController.SwitchFog", FogController.FogState.TopDown);
        }

        Action introAction = () => StartIntro(_isFirstWave);
        // The intro runs after the same number of seconds that the camera move takes.
        IScheduledAction scheduledAction = ScheduledActionFactory.CreateDelayedAction(introAction, _moveCameraToGameCurve);
        CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", scheduledAction);
    }

    protected override void OnFinish()
    {
        FinishCutScene();
    }

    private void StartIntro(bool isFirstWave)
    {
        CommandsStreams.Main.OnNext("TimelineCutScenePlayer.eventStartIntro");
        HudStateData hudState = isFirstWave
            ? HudStateData.Create(false, HudStateData.HudState.Intro)
            : HudStateData.Create(true, HudStateData.HudState.Game);
        CommandsStreams.Main.OnNext("Connector.hudStateChanged", hudState);
    }

    private void FinishCutScene()
    {
        if (!string.IsNullOrEmpty(_startTutorialAfter))
        {
            StoryController.Log(Utils.F("Start story {0} after finish cutscene", _startTutorialAfter));
            CommandsStreams.Main.OnNext("StoryController.EventStoryStart", _startTutorialAfter);
        }
        // The state returns to NotStarted before the finished event goes out.
        StateController.SetState(StateController.NotStartedState);
        CommandsStreams.Main.OnNext("TimelineCutScenePlayer.eventCutScenePlayFinished");
    }
}
}
