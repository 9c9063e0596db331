/*
 * Gives the current and next PvP size, fight and daily schedule; the schedule lookups take the
 * present time as an argument.
 */
using System;


namespace ServerData
{
    public interface IPvpSchedule
    {
        PvpSizes GetCurrentPvpSize();
        PvpSchedule.Day.FightsItem GetCurrentPvpFight();
        PvpSchedule.Day GetCurrentSchedule(DateTime now);
        PvpSizes GetNextPvpSize();
        PvpSchedule.Day.FightsItem GetNextPvpFight();
        PvpSchedule.Day GetNextSchedule(DateTime now);
    }

}//namespace ServerData
