/*
 * Lists five movement states, with Idle as 0 and the default value.
 */
namespace Network.Client.Movement
{
    public enum MovementStates
    {
        Idle,
        RunIn,
        Run,
        RunOut,
        Waiting
    }
}
