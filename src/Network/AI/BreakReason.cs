/*
 * Lists three reasons for a break: death, stasis and ability invoke.
 */
namespace Network.AI
{
    public enum BreakReason
    {
        Death,
        Stasis,
        AbilityInvoke
    }
}
