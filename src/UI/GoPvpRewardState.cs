/*
 * States of a PvP reward, numbered 0 to 2 in declared order.
 */
namespace UI
{
    public enum GoPvpRewardState
    {
        HasFree,
        InProgress,
        AllBonusesReceived,
    }
}
