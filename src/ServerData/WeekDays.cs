/*
 * Weekdays numbered one to seven from Monday, with None set to int.MaxValue rather than zero.
 */
namespace ServerData
{
    public enum WeekDays
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Sunday = 7,
        None = int.MaxValue
    }
}
