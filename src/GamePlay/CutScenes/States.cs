/*
 * Provides the idle state and the playback state of the cut scene machine. PlayingState starts the
 * director on entry, keeps the camera on the holder in TimelineCutScene mode, and advances its own
 * clock up to the duration while feeding the shadow distance curve. At the end it resets the
 * shadow distance and hands over to MovingCameraToGameState.
 */
using Tools;
using UnityEngine;
using UnityEngine.Playables;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay.CutScenes
{
public class NotStartedState : AbstractState
{
    public NotStartedState(IStateController stateController) : base(stateController)
    {
    }

    public override void Init()
    {
    }

    public override void Update(float deltaTime)
    {
    }
}

public class PlayingState : AbstractState
{
    private readonly TimelineCutScene _cutScene;
    private readonly Camera _camera;
    private readonly PlayableDirector _director;
    private readonly AnimationCurve _forwardShadowDistanceCurve;
    private readonly float _duration;
    private float _time;

    public PlayingState(IStateController stateController, TimelineCutScene cutScene, Camera camera) : base(stateController)
    {
        _cutScene = cutScene;
        _camera = camera;
        _forwardShadowDistanceCurve = cutScene.ForwardShadowDistance;
        _director = cutScene.Director;
        
        // A positive Duration on the cut scene overrides the director's length; with Duration 0
        // and a 6 s director, playback lasts 6 s.
        _duration = cutScene.Duration > 0 ? cutScene.Duration : (float)_director.duration;
        // The clock starts at the director's initial time; with initialTime 1 and duration 5, the
        // state runs about 4 s of updates.
        _time = (float)_director.initialTime;
    }

    public override void Init()
    {
        CommandsStreams.Main.OnNext("FogController.SwitchFog", FogController.FogState.FirstPerson);
        _director.Play();
    }

    public override void Update(float deltaTime)
    {
        if (_cutScene.Mode == TimelineCutScene.ModeE.TimelineCutScene && _cutScene.CutSceneCameraHolder != null)
        {
            _camera.transform.position = _cutScene.CutSceneCameraHolder.position;
            _camera.transform.rotation = _cutScene.CutSceneCameraHolder.rotation;
        }

        if (_time < _duration)
        {
            // The curve is sampled before the clock advances, so the first frame uses the starting
            // time.
            UpdateInternal(_time);
            _time += deltaTime;
        }
        else
        {
            // One final sample at exactly the duration runs before the shadow distance is reset
            // and the state changes.
            UpdateInternal(_duration);
            CommandsStreams.Main.OnNext("ShadowSource.resetForwardDistance");
            StateController.SetState(StateController.MovingCameraToGameState);
        }
    }

    private void UpdateInternal(float time)
    {
        // The shadow curve is optional; a missing curve or one with no keys sends nothing.
        if (_forwardShadowDistanceCurve != null && _forwardShadowDistanceCurve.keys.Length > 0)
        {
            var distance = _forwardShadowDistanceCurve.Evaluate(time);
            CommandsStreams.Main.OnNext("ShadowSource.setForwardDistance", distance);
        }
    }
}
}
