using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;

namespace ServerData {
  /// <summary>
  /// Тип турнира
  /// </summary>
  public class TournamentTypes: ContentEntity {
    public Storage Storage;

    /// <summary>Id турнира</summary>
    public readonly int Id;

    /// <summary>Название турнира</summary>
    public readonly string Title;

    /// <summary>идентификаторы расписаний (например: еженедельный, месячный)</summary>
    public List<int> ScheduleList;

    /// <summary>Время до окончания регистрации</summary>
    public readonly int TimeToEndRegistration;

    /// <summary>Максимальное количество боёв</summary>
    public readonly int MaxFights;

    /// <summary>Награда за каждую победу</summary>
    public readonly int WinScore;

    /// <summary>Таблицы распределения</summary>
    public List<GroupTable> GroupTables;

    public TournamentTypes(Storage storage, Dictionary<string, object> data) {
      Storage = storage;
      var v = new JsonUtils.GetValues(null, data);
      v.Get(out Id, "id");
      Title = v.GetString("title").Replace("\\n", "\n");
      ScheduleList = InitArrayScheduleList(storage, JsonUtils.GetList<object>(data, "scheduleList"));
      v.Get(out TimeToEndRegistration, "timeToEndRegistration");
      v.Get(out MaxFights, "maxFights");
      v.Get(out WinScore, "winScore");
      GroupTables = InitArrayGroupTables(storage, JsonUtils.GetList<object>(data, "groupTables"));
    }

    /** Возвращает текущее расписание; null - если расписания нет*/
    public Schedule GetActiveSchedule() { return ScheduleList.GetActiveSchedule(); }

    /** Получить время окончания регистрации */
    public DateTime GetRegistrationFinish() {
      var schedule = GetActiveSchedule();
      // With no active schedule, MinValue is returned.
      if (schedule == null) return DateTime.MinValue;
      // Registration closes TimeToEndRegistration minutes before the current occurrence ends, e.g.
      // end at 20:00 and 30 gives 19:30.
      return schedule.GetStartTime().Add(schedule.Duration).AddMinutes(-TimeToEndRegistration);
    }

    /** Возвращает подходящую таблицу распределения для игрока */
    public GroupTable GetGroupTable(ServerSide.UserInfo userInfo) {
      // A player already in the tournament keeps the stored table index, even if the rating has
      // since moved into another group.
      return userInfo.Tournament.IsUserInvolved()
             //Если игрок уже в турнире, то он не должен получить выкуп за то, что выбрал не ту подходящую группу
             ? GroupTables[userInfo.Tournament.GroupTableIndex.CurrentValue]
             : GroupTables.Find(table => userInfo.Rating.CurrentValue.InRange(table.RatingMin, table.RatingMax));
    }

    /** Возвращает текущий тип турнира; null - если такого нет; */
    public static TournamentTypes GetCurrentTournamentType() {
      var storage = ServerData.Storage.GetStorage();
      // The first type with any active schedule is taken; Values order decides if several are
      // active.
      return storage.TournamentTypes.Values.FirstOrDefault(type => type.ScheduleList.GetActiveSchedules(storage).Count > 0);
    }

    /// <summary>Находит ближайший тип турнира по расписанию</summary>
    public static TournamentTypes GetNearestTournamentType() { return GetNearestTournamentSchedule().Key; }

    /// <summary>Находит ближайший тип турнира по расписанию</summary>
    public static KeyValuePair<TournamentTypes, Schedule> GetNearestTournamentSchedule() {
      var storage = ServerData.Storage.GetStorage();
      // All enabled schedules are sorted by their next start, not only tournament schedules;
      // schedules without a next start sort first as MinValue.
      var schedules = storage.Schedules.Values.ToList().FindAll(schedule => schedule.Disabled == false).OrderBy(Schedule.GetNextStartTime);
      var types = storage.TournamentTypes.Values.ToList();
      foreach (var schedule in schedules) {
        // The first type listing the schedule is taken; a schedule shared by several types goes to
        // the first one.
        var type = types.Find(type2 => type2.ScheduleList.Contains(schedule.Id));
        if (type != null) return new KeyValuePair<TournamentTypes, Schedule>(type, schedule);
      }
      // With no match, both key and value are null.
      return new KeyValuePair<TournamentTypes, Schedule>();
    }

    /// <summary>Инициализирует массив ScheduleList</summary>
    private List<int> InitArrayScheduleList(Storage storage, List<object> data) {
      var list = new List<int>();
      foreach (var value in data) { list.Add(JsonUtils.CastToInt(value)); }
      return list;
    }

    /// <summary>Инициализирует массив GroupTables</summary>
    private List<GroupTable> InitArrayGroupTables(Storage storage, List<object> data) {
      var list = new List<GroupTable>();
      foreach (var value in data) { list.Add(new GroupTable(storage, value as Dictionary<string, object>)); }
      return list;
    }

    /// <summary>
    /// Таблицы распределения
    /// </summary>
    public class GroupTable: ContentEntity {
      public Storage Storage;

      /// <summary>минимальный рейтинг</summary>
      public readonly int RatingMin;

      /// <summary>максимальный рейтинг</summary>
      public readonly int RatingMax;

      /// <summary>Места с призами</summary>
      public List<StructPlace> Places;

      public GroupTable(Storage storage, Dictionary<string, object> data) {
        Storage = storage;
        var v = new JsonUtils.GetValues(null, data);
        v.Get(out RatingMin, "ratingMin");
        v.Get(out RatingMax, "ratingMax");
        Places = InitArrayPlaces(storage, JsonUtils.GetList<object>(data, "places"));
      }

      /// <summary>Инициализирует массив Places</summary>
      private List<StructPlace> InitArrayPlaces(Storage storage, List<object> data) {
        var list = new List<StructPlace>();
        foreach (var value in data) { list.Add(new StructPlace(storage, value as Dictionary<string, object>)); }
        return list;
      }

      /// <summary>
      /// Структура с местами и призами для турнира
      /// </summary>
      public class StructPlace: ContentEntity {
        public Storage Storage;

        /// <summary>Значение минимального занятого места</summary>
        public readonly int PlaceMin;

        /// <summary>Значение максимального занятого места</summary>
        public readonly int PlaceMax;

        private readonly int _Bonus;

        public StructPlace(Storage storage, Dictionary<string, object> data) {
          Storage = storage;
          var v = new JsonUtils.GetValues(null, data);
          v.Get(out PlaceMin, "placeMin");
          v.Get(out PlaceMax, "placeMax");
          v.Get(out _Bonus, "bonus");
        }

        /// <summary>Bonuses - выигрыш на место</summary>
        public Bonuses Bonus => GetFrom(Storage.Bonuses, _Bonus);
      }
    }
  }
}
