/*
 * Models a repeating time window: a first start, a Period in days between starts, a Duration for
 * each occurrence and an EndTime after which no start is allowed. GetStartTime maps the current
 * time to the running or next occurrence, and IsActive and GetFinishTime build on it, with
 * DateTime.MinValue standing for no start. SchedulesExt turns lists of schedule ids into enabled,
 * active or earliest-starting schedules from Storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace ServerData {
  public class Schedule: ContentEntity {
    public Storage Storage;

    public readonly int Id;

    public readonly DateTime StartTime;

    public readonly TimeSpan Duration;

    public readonly int Period;

    public readonly DateTime EndTime;

    public readonly bool Disabled;

    public Schedule(Storage storage, Dictionary<string, object> data) {
      Storage = storage;
      var v = new JsonUtils.GetValues(null, data);
      v.Get(out Id, "id");
      StartTime = Utils.CreateFromUnixTime(JsonUtils.JsonGetDouble("startTime", data, 0d));
      Duration = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("duration", data, 0));
      // Period is counted in days when the repeat interval is built below.
      v.Get(out Period, "period");
      EndTime = Utils.CreateFromUnixTime(JsonUtils.JsonGetDouble("endTime", data, 0d));
      v.Get(out Disabled, "disabled");
    }

    /// <summary>Можно ли сейчас поиграть по этому расписанию</summary>
    public bool IsActive() {
      var now = TimeManager.Get().Now;
      var startTime = GetStartTime(false);
      var finishTime = startTime + Duration;
      // Both bounds are inclusive. A MinValue start gives a window that has already passed.
      return startTime <= now && now <= finishTime;
    }

    /// <summary>Возвращает время старта после текущего и MinValue, если такого не существует</summary>
    public DateTime GetNextStartTime() { return GetStartTime(true); }

    /// <summary>
    /// Static form usable as a method group, for example as an ordering key.
    /// </summary>
    public static DateTime GetNextStartTime(Schedule schedule) { return schedule.GetStartTime(true); }

    /// <summary>Возвращает время старта, которое следует после текущего или равно ему и MinValue, если такого не существует</summary>
    public DateTime GetStartTime(bool skipCurrent = false) {
      var now = TimeManager.Get().Now;
      if (now < StartTime) return StartTime;
      if (EndTime < now) return DateTime.MinValue;
      if (Period <= 0) return StartTime;
      var durationByPeriod = new TimeSpan(Period, 0, 0, 0);
      var timeFromStart = now - StartTime;
      var fractionOfPeriod = 0f; //Количество периодов завершенных
      if (Period > 0)
        fractionOfPeriod = (float)timeFromStart.TotalSeconds / (float)durationByPeriod.TotalSeconds;
      int index;
      if (skipCurrent) {
        index = Mathf.CeilToInt(fractionOfPeriod);
      } else {
        index = (timeFromStart.TotalSeconds % durationByPeriod.TotalSeconds) < Duration.TotalSeconds
                ? Mathf.FloorToInt(fractionOfPeriod)
                : Mathf.CeilToInt(fractionOfPeriod);
      }
      var result = StartTime.AddSeconds(durationByPeriod.TotalSeconds * index);
      // A computed start at or after EndTime is reported as MinValue.
      return result < EndTime ? result : DateTime.MinValue;
    }

    public DateTime GetFinishTime(bool findNext = false) { return GetStartTime(findNext) + Duration; }
  }

  public static class SchedulesExt {
    public static List<Schedule> GetActiveSchedules(this List<int> ids, Storage storage = null) {
      return ids.GetEnabledSchedules(storage).FindAll(schedule => schedule.IsActive());
    }

    /// <summary>
    /// Ids missing from storage are logged and dropped, as are disabled schedules; the rest keep
    /// the order of the id list.
    /// </summary>
    public static List<Schedule> GetEnabledSchedules(this List<int> ids, Storage storage = null) {
      storage = storage ?? Storage.GetStorage();
      var schedules = ids.ConvertAll(id => {
        if (!storage.Schedules.ContainsKey(id)) {
          Utils.CLogYel("Warning! Schedules does not contain id", id);
          return null;
        }
        return storage.Schedules[id];
      });
      return schedules.FindAll(schedule => schedule != null && schedule.Disabled == false);
    }

    public static Schedule GetActiveSchedule(this List<int> ids, Storage storage = null) { return ids.GetActiveSchedules(storage).FirstOrDefault(); }

    public static DateTime GetNearestNextStartTime(this List<int> ids, Storage storage = null) { return ids.GetStartPair(true, storage).Value; }

    public static KeyValuePair<Schedule, DateTime> GetStartPair(this List<int> ids, bool skipCurrent, Storage storage = null) {
      if (ids == null || ids.Count == 0) return new KeyValuePair<Schedule, DateTime>(null, DateTime.MinValue);
      storage = storage ?? Storage.GetStorage();
      var schedules = ids.GetEnabledSchedules(storage);
      // The earliest start wins; a schedule with no start gives MinValue and ranks after any
      // real start.
      var pair = schedules.FindMinPair(schedule => {
        var start = schedule.GetStartTime(skipCurrent);
        return start == DateTime.MinValue ? DateTime.MaxValue : start;
      });
      // Turns the MaxValue marker back into MinValue so callers see the same no-start value that
      // GetStartTime returns.
      return pair.Value == DateTime.MaxValue ? new KeyValuePair<Schedule, DateTime>(pair.Key, DateTime.MinValue) : pair;
    }
  }
}
