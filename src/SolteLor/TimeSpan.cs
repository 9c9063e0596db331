/*
 * Lists three time spans numbered 0 to 2, with daily as the default.
 */
namespace SolteLor
{
    public enum TimeSpan
    {
        TIME_SPAN_DAILY = 0,
        TIME_SPAN_WEEKLY = 1,
        TIME_SPAN_ALL_TIME = 2
    }
}
