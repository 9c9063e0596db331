/*
 * Lists three timer states; Active is 0 and is the default value.
 */
namespace Common
{
    public enum TimerState
    {
        Active,
        Completed,
        Expired
    }
}
