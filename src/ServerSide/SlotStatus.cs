/*
 * Slot states numbered one to four, so the default value zero matches no member.
 */
namespace ServerSide
{
    public enum SlotStatus
    {
        None = 1,
        LockedBySL = 2,
        Unlocked = 3,
        Bought = 4
    }
}
