/*
 * Fills the drone screen's delivery panel with the selected drone's flight time and the amount of
 * resource it carries or could carry. Initialize picks a drone already bound to this globe point's
 * stash or failed terror. Each state change of the selected drone reloads its info and settings.
 * It then either shows the current flight (upgrade mode) or chooses between cargo to unload, an
 * active flight and a planned round trip. Update refreshes the remaining time every frame while
 * the drone flies, and keeps the deliverable count in step with the mine's mined count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.Screens.Mine.Drones
{
    public class DroneDeliveryInformation : DroneScreenComponentBase
    {
        [SerializeField] private ResourceItem _resourceCountIndicator;
        [FormerlySerializedAs("_time"), SerializeField] private Text _mineFlightTime;
        [SerializeField] private Text _stashFlightTime;
        /// <summary>
        /// Extra labels that get the same time text as the mine and stash labels; the array may be
        /// left unassigned.
        /// </summary>
        [SerializeField] private Text[] _flightTime;

        /// <summary>
        /// Set by Initialize from the globe point, then replaced on every state change by the
        /// controller's info for the selected drone; while null, Update does nothing.
        /// </summary>
        private ServerSide.UserInfoComponents.DroneInfo _droneInfo;
        private DroneSettings _droneSettings;
        /// <summary>
        /// This and _currentStashInfo are filled only by InitNotUpgradeInformation; which one is
        /// looked up depends on whether the globe point belongs to a user mine.
        /// </summary>
        private ServerSide.UserInfoComponents.MineInfo _currentMineInfo;
        private ServerSide.StashInfo _currentStashInfo;
        /// <summary>
        /// Cached for Update, which checks for DroneState.Sended.
        /// </summary>
        private DroneState _droneState;
        
        public override void Initialize(
            DroneController droneController,
            ServerSide.UserInfo userInfo,
            ServerData.GlobePoints globePoint,
            ServerData.Storage storage,
            bool       isUpgradeMode)
        {
            base.Initialize(droneController, userInfo, globePoint, storage, isUpgradeMode);
            // A null globe point means upgrade mode (see DronesScreen), so there is no reward
            // point to match.
            if (globePoint == null)
                return;

            // Looks for a stash on this globe point first, then a failed terror; the cast gives
            // both sides of ?? the shared interface type.
            ServerSide.IRewardDronePoint rewardPoint =
                userInfo.Stashes.Points.Find(stash => stash.GlobePointId == globePoint.Id) ??
                (ServerSide.IRewardDronePoint)
                userInfo.FailedTerrors.Points.Find(terror => terror.GlobePointId == globePoint.Id);
            if (rewardPoint == null)
                return;
            // The drone must target the same point type and id; if no drone is on this reward
            // point, _droneInfo keeps its previous value.
            ServerSide.UserInfoComponents.DroneInfo droneInfo =
                userInfo.Drones.DroneInfos.Find(drone => drone.Target == rewardPoint.Type && drone.TargetPointId == rewardPoint.Id);
            if (droneInfo == null)
                return;
            _droneInfo = droneInfo;
        }

        protected override void OnSelectedDroneStateChanged(DroneState droneState)
        {
            // Stored before the base call so Update sees the new state.
            _droneState = droneState;
            base.OnSelectedDroneStateChanged(droneState);
            _droneInfo = _droneController.GetDroneInfo(_selectedDroneId);
            _droneSettings = _droneController.GetDroneSettings(_selectedDroneId);
            // With no info for the selected slot, the panel keeps its last values.
            if (_droneInfo == null)
                return;
            UpdateRemainTime();
            if (_isUpgradeMode)
                SetCurrentFlightDroneInformation();
            else
                InitNotUpgradeInformation();
        }

        private void UpdateRemainTime()
        {
            if (_droneInfo != null)
                SetTime(_droneInfo.GetRemainFlightTime());
        }

        private void InitNotUpgradeInformation()
        {
            if (_userInfo.Mines.UserPointByGlobePointId.ContainsKey(_globePoint.Id))
                _currentMineInfo = _userInfo.Mines.UserPointByGlobePointId[_globePoint.Id];
            else
                _currentStashInfo = _userInfo.Stashes.Points.Find(s => s.GlobePointId == _globePoint.Id);

            if (_droneInfo.IsNeedUnload)
            {
                // Mine cargo is a plain code and count; a reward list means stash cargo, shown by
                // its first money entry.
                if (_droneInfo.Rewards == null)
                    _resourceCountIndicator.Initialize(_droneInfo.ResourceCode, _droneInfo.ResourceCount, false);
                else
                    InitResourcesFromStash();
            }
            else if (_droneInfo.IsInFlight)
            {
                SetCurrentFlightDroneInformation();
            }
            else
            {
                DroneSettings droneSettings = _droneController.GetDroneSettings(_selectedDroneId);
                // Round trip: twice the point distance divided by FlySpeed gives hours for
                // SetTime. For example, distance 30 at FlySpeed 20 gives 3 hours.
                float        time          = _globePoint.Distance * 2 / droneSettings.FlySpeed;
                SetTime(time);

                if (_currentMineInfo != null)
                {
                    _resourceCountIndicator.Initialize(_currentMineInfo.MoneyCode, GetDroneMaxPossibleDeliveryCount(), false);
                }
                else if (_currentStashInfo != null)
                {
                    // Shows only the first money reward of the stash; without one, the indicator
                    // is not touched.
                    ServerSide.Responces.BonusMoneyInfo moneyBonus = GetMoneyBonus(_currentStashInfo.Rewards.Items);
                    if (moneyBonus != null)
                        _resourceCountIndicator.Initialize(moneyBonus.MoneyType.Code, moneyBonus.Value, false);
                }
            }
        }

        private void SetCurrentFlightDroneInformation()
        {
            // Only drones in flight are shown here; otherwise the indicator and labels stay as
            // they were set before.
            if (!_droneInfo.IsInFlight)
                return;
            if (_droneInfo.Target == ServerSide.UserInfoComponents.DronePointType.Mine)
            {
                _resourceCountIndicator.Initialize(_droneInfo.ResourceCode, _droneInfo.ResourceCount, false);
            }
            else if (_droneInfo.Target == ServerSide.UserInfoComponents.DronePointType.Stash && _droneInfo.Rewards != null)
            {
                // The stash is found by the drone's target id, and the stash's own reward list is
                // shown, not the drone's.
                ServerSide.StashInfo currentStashInfo            =
                    _userInfo.Stashes.Points.Find(someStash => someStash.Id == _droneInfo.TargetPointId);
                ServerSide.Responces.BonusMoneyInfo moneyBonus = GetMoneyBonus(currentStashInfo.Rewards.Items);
                if (moneyBonus != null)
                    _resourceCountIndicator.Initialize(moneyBonus.MoneyType.Code, moneyBonus.Value, false);
            }
        }

        private void InitResourcesFromStash()
        {
            if (_droneInfo.Rewards != null)
            {
                ServerSide.Responces.BonusMoneyInfo moneyBonus = GetMoneyBonus(_droneInfo.Rewards.Items);
                if (moneyBonus != null)
                    _resourceCountIndicator.Initialize(moneyBonus.MoneyType.Code, moneyBonus.Value, false);
            }
        }

        [CanBeNull]
        private ServerSide.Responces.BonusMoneyInfo GetMoneyBonus(List<ServerSide.Responces.BonusLogItem> items)
        {
            // Returns the first money entry in list order, or null when the list has none.
            foreach (ServerSide.Responces.BonusLogItem item in items)
            {
                if (item is ServerSide.Responces.BonusMoneyInfo)
                {
                    return item as ServerSide.Responces.BonusMoneyInfo;
                }
            }

            return null;
        }

        private void SetTime(float hours)
        {
            // The hours go through TimeSpan, so 1.5 becomes a span of 1 hour 30 minutes before
            // ToGameString formats it.
            string timeString = TimeSpan.FromHours(hours).ToGameString(false);
            SetTime(timeString);
        }

        private void SetTime(string time)
        {
            if (_flightTime != null)
            {
                foreach (var text in _flightTime)
                {
                    text.text = time;
                }
            }

            // The mine and stash labels both get the same text, whichever kind of point is shown.
            _mineFlightTime.text = _stashFlightTime.text = time;
        }

        private int GetDroneMaxPossibleDeliveryCount()
        {
            // Capped by both the drone's capacity and what the mine holds: capacity 50 with 120
            // mined gives 50, and with 20 mined gives 20. Needs _droneSettings and
            // _currentMineInfo to be set.
            return Mathf.Min(_droneSettings.Capacity, _currentMineInfo.MinedCount.CurrentValue);
        }

        private void Update()
        {
            if (_droneInfo == null)
                return;

            // While the drone is sent or flying, only the countdown changes; the resource
            // indicator is left alone.
            if (_droneState == DroneState.Sended || _droneInfo.IsInFlight)
            {
                UpdateRemainTime();
            }
            else if (_currentMineInfo != null)
            {
                // A ResourceCode of 0 or less counts as no cargo, so the deliverable count is
                // shown instead.
                if (_droneInfo.IsNeedUnload && _droneInfo.ResourceCode > 0)
                {
                    _resourceCountIndicator.Initialize(_droneInfo.ResourceCode, _droneInfo.ResourceCount, false);
                }
                else
                { 
                    // Runs every frame, so the count follows the mine's growing MinedCount.
                    _resourceCountIndicator.UpdateCount(GetDroneMaxPossibleDeliveryCount());
                }
            }
        }
    }
}
