/*
 * Owns one instance of each cut scene state, built by Init for a single TimelineCutScene and
 * camera, and passes each frame's Update to the current state. States move the machine on by
 * calling SetState with one of the exposed instances. Dispose disposes and clears every state, but
 * only after Init, so a second Dispose does nothing.
 */
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay.CutScenes
{
public class StateController : IStateController, System.IDisposable
{
    private IState _currentState;
    public IState NotStartedState { get; private set; }
    public IState WaitingFadeState { get; private set; }
    public IState MovingCameraToCutSceneState { get; private set; }
    public IState PlayingState { get; private set; }
    public IState MovingCameraToGameState { get; private set; }

    private bool _inited;

    /// <summary>
    /// The previous state gets no exit call; only the new state's Init runs.
    /// </summary>
    public void SetState(IState state)
    {
        Debug.Log(Utils.F("State {0} -> {1}", _currentState, state));
        _currentState = state;
        _currentState.Init();
    }

    public void Init(TimelineCutScene cutScene, Camera camera)
    {
        NotStartedState = new NotStartedState(this);
        WaitingFadeState = new WaitingFadeState(this);
        MovingCameraToCutSceneState = new MovingCameraToCutSceneState(this, cutScene, camera);
        PlayingState = new PlayingState(this, cutScene, camera);
        MovingCameraToGameState = new MovingCameraToGameState(this, cutScene, camera);

        // The first state is assigned directly, so NotStartedState.Init is not called here.
        _currentState = NotStartedState;
        _inited = true;
    }

    public void Update(float deltaTime)
    {
        // Before Init, or after Dispose, Update does nothing.
        if (_currentState != null)
        {
            _currentState.Update(deltaTime);
        }
    }

    public void Dispose()
    {
        if (!_inited)
        {
            return;
        }
        NotStartedState.Dispose();
        WaitingFadeState.Dispose();
        MovingCameraToCutSceneState.Dispose();
        PlayingState.Dispose();
        MovingCameraToGameState.Dispose();
        
        NotStartedState = null;
        WaitingFadeState = null;
        MovingCameraToCutSceneState = null;
        PlayingState = null;
        MovingCameraToGameState = null;
        _currentState = null;

        _inited = false;
    }
}
}
