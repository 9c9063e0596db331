/*
 * Holds a list of dated days, each with fights at time offsets from that day, and answers which
 * PvP fight and size are current or next. All lookups compare against TimeNow, which is the
 * TimeManager clock shifted by the server timezone setting in seconds. A fight starts at Day.Date
 * plus FightsItem.Time. Days and fights are sorted on the fly, so stored order matters only for
 * the fallback in GetNextPvpFight. GetCurrentPvpFight defers to GetNextPvpFight when nothing has
 * started yet.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using ServerSide;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;

namespace ServerData
{
    public class PvpSchedule : ContentEntity, IPvpSchedule
    {
        public Storage Storage;

        public readonly int Id;
        public List<Day> Schedule;

        public PvpSchedule(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var v = new JsonUtils.GetValues(null, data);
            v.Get(out Id, "id");
            Schedule = InitArraySchedule(storage, JsonUtils.GetList<object>(data, "schedule"));
        }

        private List<Day> InitArraySchedule(Storage storage, List<object> data)
        {
            var res = new List<Day>();
            foreach (var entry in data)
            {
                res.Add(new Day(storage, entry as Dictionary<string, object>));
            }
            return res;
        }

        /// <summary>
        /// Computed on each access. ServerTimezone is added as seconds, so a value of 3600 moves
        /// the clock one hour ahead.
        /// </summary>
        private DateTime TimeNow => TimeManager.Get().Now.AddSeconds(ServerData.Storage.GetStorage().Settings.ServerTimezone);

        public PvpSizes GetCurrentPvpSize()
        {
            return GetCurrentPvpFight().SizeId;
        }

        /// <summary>
        /// Last fight of the current day that has already started. If that day is null, meaning no
        /// fight has begun yet, the next fight to start stands for it.
        /// </summary>
        public Day.FightsItem GetCurrentPvpFight()
        {
            var now = TimeNow;
            var todaySchedule = GetCurrentSchedule(now);
            if (todaySchedule == null)
            {
                return GetNextPvpFight();
            }
            // The day was picked because at least one of its fights has started by this same now,
            // so Last finds a match. Example: with fights at 10:00 and 18:00 and now at 12:00,
            // this returns the 10:00 fight.
            var pvpFight = todaySchedule.Fights.OrderBy(f => f.Time).Last(f => todaySchedule.Date + f.Time <= now);
            return pvpFight;
        }

        public Day GetCurrentSchedule(DateTime now)
        {
            // Returns the latest-dated day with any fight started at or before now, or null if
            // every fight is still in the future.
            var todaySchedule = Schedule.OrderBy(s => s.Date).LastOrDefault(s => s.Fights.Any(f => s.Date + f.Time <= now));
            return todaySchedule;
        }

        public PvpSizes GetNextPvpSize()
        {
            return GetNextPvpFight().SizeId;
        }

        public Day.FightsItem GetNextPvpFight()
        {
            var now = TimeNow;
            var nextSchedule = GetNextSchedule(now);
            if (nextSchedule == null)
            {
                // When no fight lies ahead, falls back to the last fight of the last day in stored
                // list order, not sorted by date or time.
                return Schedule.Last().Fights.Last();
            }
            // Returns the first fight by time that starts strictly after now; the chosen day
            // guarantees one exists.
            var pvpFight = nextSchedule.Fights.OrderBy(f => f.Time).First(f => nextSchedule.Date + f.Time > now);
            return pvpFight;
        }

        public Day GetNextSchedule(DateTime now)
        {
            // Returns the earliest-dated day that still has a fight starting after now, or null
            // when every fight is in the past.
            var todaySchedule = Schedule.OrderBy(s => s.Date).FirstOrDefault(s => s.Fights.Any(f => s.Date + f.Time > now));
            return todaySchedule;
        }

        public class Day : ContentEntity
        {
            public Storage Storage;

            public readonly DateTime Date;
            public List<FightsItem> Fights;

            public Day(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var v = new JsonUtils.GetValues(null, data);
                // The date is read as a Unix timestamp. Any lookup or conversion failure,
                // including a missing "date" key, is logged and sets the date to
                // DateTime.MinValue, which sorts such a day first.
                try
                {
                    var dataUInt64 = Convert.ToDouble(data["date"]);
                    Date = Utils.CreateFromUnixTime(dataUInt64);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Date = DateTime.MinValue;
                }
                Fights = InitArrayFights(storage, JsonUtils.GetList<object>(data, "fights"));
            }

            private List<FightsItem> InitArrayFights(Storage storage, List<object> data)
            {
                var res = new List<FightsItem>();
                foreach (var entry in data)
                {
                    res.Add(new FightsItem(storage, entry as Dictionary<string, object>));
                }
                return res;
            }

            public class FightsItem : ContentEntity
            {
                public Storage Storage;

                public readonly TimeSpan Time;
                private readonly int _SizeId;

                public FightsItem(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var v = new JsonUtils.GetValues(null, data);
                    // Seconds counted from Date, 0 when absent; a value of 3600 places the fight
                    // one hour after the day's Date.
                    Time = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("time", data, 0));
                    v.Get(out _SizeId, "sizeId");
                }

                /// <summary>
                /// Resolved through Storage.PvpSizes on each read; GetCurrentPvpSize and
                /// GetNextPvpSize return this.
                /// </summary>
                public PvpSizes SizeId { get => GetFrom(Storage.PvpSizes, _SizeId, nameof(SizeId)); }
            }
        }
    }
}
