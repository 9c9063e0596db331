/*
 * Keeps a mine's MinedCount current by recomputing it from the collection baseline, mining speed
 * and capacities. It recomputes on each mines-updated event, on each Reserved change and on a
 * scheduled interval equal to one resource's mining time. That interval is retuned when depth
 * skills change and rebuilt after the base loads. Dispose drops the subscriptions and the
 * scheduled action.
 */
using Assets.Scripts.Common;
using Common.Scheduler;
using Network;
using System;
using UnityEngine;
using Yarx;

namespace ServerSide.UserInfoComponents
{
    public class MinedCountUpdater : IDisposable
    {
        private readonly MineInfo _mineInfo;
        private readonly UserInfo _userInfo;
        private CompositeDisposable _subscriptions = new CompositeDisposable();
        private IntervalAction _updateMinedCount;

        public MinedCountUpdater(MineInfo mineInfo)
        {
            _mineInfo = mineInfo;
            _userInfo = UserInfo.GetUserInfo();

            // Recomputes on every mines-updated event, on depth-skill changes (interval only), on
            // every Reserved push and when the base loads.
            _subscriptions.Add(CommandsStreams.Main.Subscribe(MinesServerInformations.EVENT_MINES_UPDATED, UpdateMinedCount));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("UserDepthSkills.DepthSkillsUpdated", UpdateActionInterval));
            _subscriptions.Add(mineInfo.Reserved.Subscribe(reserved => { UpdateMinedCount(); }));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>("ConnectionScreensController.BaseLoaded", OnBaseLoaded));

            _updateMinedCount = new IntervalAction(UpdateMinedCount, GetOneResourceMiningTime());
            // The interval action runs only after it is handed to the scheduler through this
            // command stream.
            CommandsStreams.Main.OnNext<IScheduledAction>("SchedulerBehaviour.ScheduleAction", _updateMinedCount);
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _updateMinedCount);
        }

        private void UpdateActionInterval()
        {
            _updateMinedCount.MinimalInterval = GetOneResourceMiningTime();
        }

        /// <summary>
        /// Returns 0 until the mine is built. Otherwise it computes baseline + speed × hours, caps
        /// that by the user's capacity and the mine's Capacity, floors it, subtracts Reserved and
        /// clamps at 0. For example, baseline 10, speed 4 and 2.5 hours give 20; capacities 50 and
        /// 18 cap it to 18; reserved 5 leaves 13.
        /// </summary>
        private int GetMinedCount(UserInfo userInfo)
        {
            if (_mineInfo.IsMineBuilded.CurrentValue)
            {
                UserDepthSkills userSkills = userInfo.UserDepthSkills;

                float minerSpeed = userSkills.GetMineSpeed(_mineInfo.MoneyCode);
                int userCapacity = userSkills.GetMineCapacity(_mineInfo.MoneyCode);

                double hoursMining = (TimeManager.Get().Now - _mineInfo.StartCollectTime).TotalHours;
                double minedValue = _mineInfo.LastCollectedCountFromServer + minerSpeed * hoursMining;

                // Добытое количество ресурсов
                int minedCount = Mathf.FloorToInt(Mathf.Min(Mathf.Min((float)minedValue, userCapacity), _mineInfo.Capacity));
                // Вычитаем из добытого количество попыток взлома, ухода от взлома и уже захваченых дронами
                int gotMinedCount = minedCount - _mineInfo.Reserved.CurrentValue;
                return Mathf.Max(0, gotMinedCount);
            }

            return 0;
        }

        /// <summary>
        /// Seconds needed to mine one unit, for example 3600 / 12 per hour = 300 seconds.
        /// </summary>
        private float GetOneResourceMiningTime()
        {
            UserDepthSkills userSkills = _userInfo.UserDepthSkills;

            float minerSpeed = userSkills.GetMineSpeed(_mineInfo.MoneyCode);

            return 3600f / minerSpeed;
        }
        
        public void UpdateMinedCount()
        {
            _mineInfo.MinedCount.OnNext(GetMinedCount(_userInfo));
        }

        /// <summary>
        /// Disposes the old scheduled action and schedules a new one, so each base load restarts
        /// the periodic recompute with the current speed.
        /// </summary>
        private void OnBaseLoaded(bool isFirstTime)
        {
            Utils.Dispose(_updateMinedCount);
            _updateMinedCount = new IntervalAction(UpdateMinedCount, GetOneResourceMiningTime());
            CommandsStreams.Main.OnNext<IScheduledAction>("SchedulerBehaviour.ScheduleAction", _updateMinedCount);
        }
    }
}
