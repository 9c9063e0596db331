/*
 * Publishes three flags for the citadel attack. IsAvailable follows whether the citadel mission is
 * passed, IsActive whether a citadel attack or duel schedule is running, and IsUnviewed whether
 * the finish time saved in PlayerPrefs has passed. The constructor subscribes to mission updates
 * and a refresh command and computes the last two at once; after that, UpdateTimers keeps
 * rescheduling itself at each schedule boundary. The static Save stores the active finish time and
 * sends the refresh command to live instances, and ScheduleScreensClose closes given screens now
 * or when the active schedule ends.
 */
using System;

using Assets.Scripts.Common;

using Common.Scheduler;

using ServerData;

using ServerSide.UserInfoComponents;

using UI.Screens.Common;

using UnityEngine;

using Yarx;
using Yarx.Subjects;

namespace ServerSide
{
    /// <summary>
    /// As a struct it compares by its two field values under the default value-type equality.
    /// </summary>
    public struct SquadKey
    {
        public int UnitId;
        public int SquadId;

        public SquadKey(int unitId, int squadId)
        {
            UnitId = unitId;
            SquadId = squadId;
        }
    }

    /// <summary> Фасад для обращения к компонентам отвечающим за состояние атаки </summary>
    public class CitadelAttack : IDisposable
    {
        #region Public properties
        /// <summary>
        /// All three start false and receive new values each time the state is recomputed.
        /// </summary>
        public readonly UnityBehavior<bool> IsAvailable = new UnityBehavior<bool>(false);
        public readonly UnityBehavior<bool> IsUnviewed = new UnityBehavior<bool>(false);
        public readonly UnityBehavior<bool> IsActive = new UnityBehavior<bool>(false);
        #endregion

        #region Commands
        /// <summary>
        /// Command name that connects the static Save to every live instance's UpdateUnviewedState.
        /// </summary>
        const string UPDATE_UNVIEWED_STATE = "CitadelAttack.UpdateUnviewedState";
        #endregion

        #region PlayerPrefs keys
        /// <summary>
        /// PlayerPrefs key holding the finish time of the schedule that was active when Save last
        /// ran.
        /// </summary>
        const string CURRENT_CITADEL_SCHEDULE_ITEM_KEY = "CitadelAttack.CurrentScheduleItem";
        #endregion

        readonly UserInfo _userInfo;
        readonly ServerData.Storage _storage;

        CompositeDisposable _subscriptions;
        IScheduledAction _action;

        /// <summary> Конструктор </summary>
        public CitadelAttack()
        {
            _storage = ServerData.Storage.GetStorage();
            _userInfo = UserInfo.GetUserInfo();
            // Without either singleton the instance returns early with no subscriptions or timers,
            // so its flags stay false.
            if (null == _userInfo || null == _storage)
            {
                return;
            }

            Utils.DisposeAndSetNull(ref _subscriptions);

            _subscriptions = new CompositeDisposable
            {
                _userInfo.Missions.Subscribe(OnMissionsUpdated),
                CommandsStreams.Main.Subscribe(UPDATE_UNVIEWED_STATE, UpdateUnviewedState)
            };

            // Computed now, so the flags hold current values before any command or timer fires.
            UpdateUnviewedState();
            UpdateTimers();
        }

        /// <summary>
        /// Unviewed when no finish time was ever saved or the saved one has passed, that is, when
        /// the attack current at the last Save has ended.
        /// </summary>
        void UpdateUnviewedState()
        {
            if (PlayerPrefs.HasKey(CURRENT_CITADEL_SCHEDULE_ITEM_KEY))
            {
                var dt = PlayerPrefsUtility.GetDateTime(CURRENT_CITADEL_SCHEDULE_ITEM_KEY);

                IsUnviewed.OnNext(TimeManager.Get().Now > dt.ToUniversalTime());
            }
            else
            {
                IsUnviewed.OnNext(true);
            }
        }

        /// <summary>
        /// Publishes IsActive, then schedules this method again at the active schedule's finish
        /// time, or at the nearest next start when none is active, so the flag is refreshed at each
        /// boundary. When that time is not in the future, no new timer is set and the chain stops.
        /// </summary>
        void UpdateTimers()
        {
            var schedules = GetAllSchedules();
            var active = schedules.GetActiveSchedule(_storage);

            IsActive.OnNext(active != null);

            var when = active != null ? active.GetFinishTime() :
                schedules.GetNearestNextStartTime(_storage);

            if (when > TimeManager.Get().Now)
            {
                // Only the newest action is kept, for Dispose to release.
                _action = ScheduledActionFactory.CreateActionAtTime(UpdateTimers, when);
                CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", _action);                
            }
        }

        /// <summary>
        /// Gathers the schedules of the citadel attack event and the duel event into one list,
        /// citadel entries first. It reads the storage itself, so the static members can use it
        /// too.
        /// </summary>
        static System.Collections.Generic.List<int> GetAllSchedules()
        {
            var storage = ServerData.Storage.GetStorage();
            var events = new[]
            {
                storage.CitadelAttacksSettings.EventId,
                storage.DuelSchedule.EventId
            };
            var resultSchedules = new System.Collections.Generic.List<Int32>();
            foreach (var eventInfo in events)
            {
                resultSchedules.AddRange(eventInfo.Schedules);
            }

            return resultSchedules;
        }

        /// <summary>
        /// Both arguments are ignored; availability is recomputed from the mission state each time.
        /// </summary>
        void OnMissionsUpdated(ReactiveListCommand command, UserInfo.MissionProgress[] missionProgresses)
        {
            IsAvailable.OnNext(_storage.CitadelSettings.Mission.IsPassed(_userInfo));
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _action);
        }

        #region Static members
        /// <summary> Сохраняет время окончания текущей атаки </summary>
        public static void Save()
        {
            // Does nothing until the citadel mission is passed. The refresh command is sent even
            // when no schedule is active, so instances re-evaluate against the finish time already
            // saved.
            var storage = ServerData.Storage.GetStorage();
            if (null == storage ||
                !storage.CitadelSettings.Mission.IsPassed(UserInfo.GetUserInfo()))
            {
                return;
            }

            var schedules = GetAllSchedules();
            var active = schedules.GetActiveSchedule(storage);

            if (active != null)
            {
                PlayerPrefsUtility.SetDateTime(CURRENT_CITADEL_SCHEDULE_ITEM_KEY, active.GetFinishTime());
            }

            CommandsStreams.Main.OnNext(UPDATE_UNVIEWED_STATE);
        }

        /// <summary> Закрытие цитадели </summary>
        public static IDisposable ScheduleScreensClose(Action callback, bool isConsoleFight = false, params ScreenType[] screensToClose)
        {
            // When storage is missing or the mission is not passed, the callback never runs and
            // null is returned.
            var storage = ServerData.Storage.GetStorage();
            if (null == storage ||
                !storage.CitadelSettings.Mission.IsPassed(UserInfo.GetUserInfo()))
            {
                return null;
            }

            // Runs the callback, then for each listed screen type sends back commands until no
            // screen of that type is open.
            void CloseScreens()
            {
                callback.SafeInvoke();
                foreach (var screen in screensToClose)
                {
                    while (UIManager.GetOpenedScreens().Contains(screen))
                    {
                        CommandsStreams.Main.OnNext("UIManager.back");
                    }
                }
            }

            // There are three outcomes. With no active schedule outside a console fight, the
            // screens close at once and null is returned. With an active schedule, the close is
            // scheduled at its finish time and that action is returned. With no active schedule in
            // a console fight, nothing happens and null is returned.
            var activeSchedule = GetAllSchedules().GetActiveSchedule(null);
            if (null == activeSchedule && !isConsoleFight)
            {
                CloseScreens();
                return null;
            }

            if (null != activeSchedule)
            {
                var action = ScheduledActionFactory.CreateActionAtTime(CloseScreens, activeSchedule.GetFinishTime());
                CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", action);

                return action;
            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// Mission progress whose id and fight index are both 0 when it is built without arguments.
    /// </summary>
    public class CitadelAttackProgress : UserInfo.MissionProgress
    {
        public CitadelAttackProgress() : base(0, 0) { }

        public CitadelAttackProgress(int id, int fightIndex) : base(id, fightIndex) { }
    }
}
