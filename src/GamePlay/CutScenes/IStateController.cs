/*
 * Exposes five fixed cut-scene IState instances and a SetState method that takes any IState. The
 * property names list not started, waiting for fade, camera moves and playing.
 */
namespace GamePlay.CutScenes
{
    public interface IStateController
    {
        IState NotStartedState { get; }

        IState WaitingFadeState { get; }

        IState MovingCameraToCutSceneState { get; }

        IState PlayingState { get; }

        IState MovingCameraToGameState { get; }

        void SetState(IState state);
    }
}
