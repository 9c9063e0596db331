/*
 * Defines a weekly window by start and end weekday, each with a time offset.
 */
using System;

namespace ServerData
{
    public interface IStorageSchedule
    {
        WeekDays GetWeekDayStart();
        TimeSpan GetStartOffset();
        WeekDays GetWeekDayEnd();
        TimeSpan GetEndOffset();
    }
}
