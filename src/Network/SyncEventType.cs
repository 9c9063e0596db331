/*
 * Kinds of synchronized unit event: animator, movement, rotation, aiming and dashes.
 */
namespace Network
{
    public enum SyncEventType
    {
        Animator,
        Move,
        ChangeSlot,
        SetTarget,
        StopMove,
        Rotate,
        AimAtPoint,
        Dash,
        DashMelee
    }
}
