/*
 * Works out one drone slot's display state and publishes it through State, re-checking whenever
 * the selected drone changes or the mine's mined count crosses zero. GetDroneState derives the
 * state from the slot's DroneInfo, the mine's stock and distance, and the reward point's status.
 * CheckUpdateState publishes that state. While the drone is in flight, it also schedules a call to
 * itself just after the arrival time, so the state moves on without outside input. Dispose ends
 * the event subscriptions and the pending scheduled check.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Common.Scheduler;
using Yarx;
using Yarx.Subjects;
using Object = UnityEngine.Object;

namespace UI.Screens.Mine.Drones
{
    public class DroneStateController : IDisposable
    {
        /// <summary>
        /// Starts as Unknown and gets the real state in the constructor, so subscribers never wait
        /// for the first event.
        /// </summary>
        public UnityBehavior<DroneState> State = new UnityBehavior<DroneState>(DroneState.Unknown);
        private readonly int _droneId;

        /// <summary>
        /// Returns null for a slot with no drone, which GetDroneState treats as a slot to buy.
        /// </summary>
        private Func<int, DroneInfo> _getDroneInfo;
        private Func<int, bool> _canBuy;
        /// <summary>
        /// False until a SelectedDrone event names this slot, so neither AvailableToSend branch can
        /// apply before then.
        /// </summary>
        private bool _isSelected;
        private readonly bool _isUpgradeMode;
        private MineInfo _mineInfo;
        private IRewardDronePoint _rewardPoint;
        private CompositeDisposable _subscriptions;
        private IScheduledAction _scheduledUpdate;

        public DroneStateController(Func<int, DroneInfo> getDroneInfo, Func<int, bool> canBuy,
            MineInfo mineInfo, IRewardDronePoint rewardPoint, bool isUpgradeMode, int droneId)
        {
            _rewardPoint = rewardPoint;
            _mineInfo = mineInfo;
            _canBuy = canBuy;
            _getDroneInfo = getDroneInfo;
            _isUpgradeMode = isUpgradeMode;
            _droneId = droneId;
            // _isSelected is still false here, so the first state can be at most Default for an
            // owned drone.
            State.OnNext(GetDroneState(droneId));
            // Each SelectedDrone event reaches every controller, so each one updates its own
            // _isSelected.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<int>("DroneScreenEvents.SelectedDrone", OnSelectedDrone)
            };

            if (_mineInfo != null)
            {
                _subscriptions.Add(_mineInfo.MinedCount.Subscribe(OnMinedCountChanged));
            }
        }

        /// <summary>
        /// hasMinedResources in GetDroneState depends only on whether the count is above zero, so
        /// only changes to or from zero need a new check: 0→3 triggers it, 3→5 does not.
        /// </summary>
        private void OnMinedCountChanged(int previousMined, int currentMined)
        {
            if (previousMined == 0 || currentMined == 0)
            {
                CheckUpdateState();
            }
        }

        private void OnSelectedDrone(int selectedDroneId)
        {
            _isSelected = selectedDroneId == _droneId;
            CheckUpdateState();
        }

        /// <summary>
        /// Public, so owners can force a re-check after server data changes; it also serves as its
        /// own scheduled callback while the drone is in flight.
        /// </summary>
        public void CheckUpdateState()
        {
            var droneState = GetDroneState(_droneId);
            State.OnNext(droneState);
            if (droneState == DroneState.Sended)
            {
                var droneInfo = _getDroneInfo(_droneId);
                // Remaining flight time measured against the game's TimeManager clock rather than
                // the device clock.
                var timeToArrive = droneInfo.FlightEndTime.Subtract(TimeManager.Get().Now);
                // The 0.1 s margin makes the scheduled check run just after FlightEndTime. For
                // example, 12.0 s left schedules it at 12.1 s, so IsInFlight has had a chance to
                // clear before the state is recomputed.
                var delayDelta = 0.1f;
                _scheduledUpdate = ScheduledActionFactory.CreateDelayedAction(CheckUpdateState,
                    (float) timeToArrive.TotalSeconds + delayDelta);
                // The delayed action only runs once it has been handed to the scheduler through
                // this stream event.
                CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", _scheduledUpdate);
            }
        }

        /// <summary>
        /// Checks run in priority order and the first match wins. A drone with ResourceCount 5 that
        /// is in flight skips the unload branches and returns Sended. The same drone on the ground
        /// returns NeedUnloadingMine.
        /// </summary>
        private DroneState GetDroneState(int droneId)
        {
            var droneInfo = _getDroneInfo(droneId);
            if (droneInfo != null)
            {
                if (droneInfo.ResourceCount > 0 && !droneInfo.IsInFlight)
                {
                    return DroneState.NeedUnloadingMine;
                }

                // Rewards on a landed drone mean a reward-point flight ended: a Stash target gives
                // NeedUnloadingStash, and any other target gives NeedUnloadingFailedTerror.
                if (droneInfo.Rewards != null && !droneInfo.IsInFlight)
                {
                    return droneInfo.Target == DronePointType.Stash
                        ? DroneState.NeedUnloadingStash
                        : DroneState.NeedUnloadingFailedTerror;
                }

                if (droneInfo.IsInFlight)
                {
                    return DroneState.Sended;
                }

                // Without a mine, both this and isInDistance stay false, so only the reward-point
                // branch below can give AvailableToSend.
                var hasMinedResources = _mineInfo != null && _mineInfo.MinedCount.CurrentValue > 0;
                var isInDistance = false;
                if (_mineInfo != null)
                {
                    var storage = Storage.GetStorage();
                    // Finds the globe point whose Id matches the mine, to compare its distance
                    // with the current helicopter range.
                    var globePoints = storage.GlobePoints.FindValue(globePoint => globePoint.Id == _mineInfo.GlobePointId);
                    var flightDistance = HelicopterUtils.GetHelicopterModifiedDistance();
                    // Strict comparison, so a point exactly at the range limit counts as out of
                    // distance.
                    isInDistance = globePoints.Distance < flightDistance;
                }

                if (_isSelected && !_isUpgradeMode && hasMinedResources && isInDistance)
                {
                    return DroneState.AvailableToSend;
                }

                // Reward-point screens can send only while no drone has been sent to that point
                // yet.
                if (_rewardPoint != null && !_rewardPoint.HasSentDrone && _isSelected && !_isUpgradeMode)
                {
                    return DroneState.AvailableToSend;
                }

                return DroneState.Default;
            }

            // No DroneInfo means the slot is empty, and _canBuy decides which purchase state to
            // show.
            return _canBuy(droneId) ? DroneState.AvailableToBuy : DroneState.NotAvailableToBuy;
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _scheduledUpdate);
        }
    }
}
