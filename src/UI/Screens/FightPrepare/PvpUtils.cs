/*
 * Reads the current PvP map size from the schedule and computes the time until the next PvP fight,
 * using now shifted by the server timezone.
 */
using System;
using ServerData;
using ServerSide.UserInfoComponents;

namespace UI.Screens.FightPrepare
{
    public static class PvpUtils
    {
        public static TimeSpan GetRemainTime()
        {
            var storage = Storage.GetStorage();
            // ServerTimezone is added as seconds, so now is on the same clock as the schedule
            // dates.
            var now = TimeManager.Get().Now.AddSeconds(storage.Settings.ServerTimezone);

            var schedule = storage.PvpSchedule.GetNextSchedule(now);
            if (schedule == null)
            {
                // With no upcoming schedule, one day is returned.
                return TimeSpan.FromDays(1);
            }

            var nextPvp = storage.PvpSchedule.GetNextPvpFight();
            var remainTime = schedule.Date - now + nextPvp.Time;
            // A non-positive result is replaced by one day, so callers always get a positive span.
            return remainTime > TimeSpan.Zero ? remainTime : TimeSpan.FromDays(1);
        }

        public static PvpSizes GetPvpMap()
        {
            var storage = Storage.GetStorage();
            return storage.PvpSchedule.GetCurrentPvpSize();
        }
    }
}
