/*
 * Lists two move types, with FixedVelocity as 0 and the default value.
 */
namespace Network.Client.Movement
{
    public enum MoveType
    {
        FixedVelocity,
        FixedDuration
    }
}
