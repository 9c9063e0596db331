/*
 * Sends drones to a reward point, either a chosen drone or the selected one, falling back to the
 * best free one. It then asks the screen to select the next drone. Initialize must run first: it
 * stores the drone controller and reward point, and subscribes to the send and selection events. A
 * send is refused when the drone is missing or still loaded. It asks for confirmation when the
 * drone's reward would overflow the warehouse. It is blocked when a drone is already heading to
 * this point. Dispose ends the subscriptions.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Tasks;
using Yarx;
using Object = UnityEngine.Object;

namespace UI.Screens.Mine.Drones
{
    public class SendCollectRewardPoint : System.IDisposable
    {
        private CompositeDisposable _subscriptions;
        private DroneController _droneController;
        /// <summary>
        /// Updated from SelectedDrone events; starts at 0 until the first selection.
        /// </summary>
        private int _selectedDroneId;
        private IRewardDronePoint _rewardPoint;

        public void Initialize(DroneController droneController, IRewardDronePoint rewardPoint)
        {
            _rewardPoint = rewardPoint;
            _droneController = droneController;
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<int>("DroneScreenEvents.SendDrone", SendDrone),
                CommandsStreams.Main.Subscribe("DroneScreenEvents.SendSelectedOrFirstAvailable",
                    SendSelectedOrFirstNotBusyDrone),
                CommandsStreams.Main.Subscribe<int>("DroneScreenEvents.SelectedDrone", OnSelectedDrone)
            };
        }

        private void OnSelectedDrone(int droneId)
        {
            _selectedDroneId = droneId;
        }

        private void SendSelectedOrFirstNotBusyDrone()
        {
            // isDroneBusy is true when the selected drone exists and is not in flight, and in that
            // case the selected id is used. Otherwise the controller's best free drone is used,
            // and -1 means none.
            var droneInfo = _droneController.GetDroneInfo(_selectedDroneId);
            var isDroneBusy = droneInfo != null && !droneInfo.IsInFlight;
            var firstDroneId = isDroneBusy
                ? _selectedDroneId
                : _droneController.GetFirstDroneIdNotBusyWithBestLevel();
            if (firstDroneId != -1)
            {
                SendDrone(firstDroneId);
                // After sending, the screen is told which drone to select next, so selection moves
                // away from the drone just sent.
                var nextDroneId = _droneController.GetBestIdToSelection();
                CommandsStreams.Main.OnNext("DroneScreenEvents.SelectDrone", nextDroneId);
            }
        }

        private void SendDrone(int droneId)
        {
            // Ids of 0 or below, or a missing controller, only log a warning.
            if (_droneController != null && droneId > 0)
            {
                var droneInfo = _droneController.GetDroneInfo(droneId);
                // A loaded drone has to be unloaded before it can fly again, and a missing drone
                // gets the same notice.
                if (droneInfo == null || droneInfo.ResourceCount > 0)
                {
                    var message = GeneratorUtils.GetPhrase(Storage.GetStorage(), "ShouldCollectResourcesFirst");
                    UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(message));
                    return;
                }

                // The check covers the drone's own cargo or its pending money reward (see
                // WarehouseHelper), not what the point will give.
                var isEnoughCapacity = WarehouseHelper.IsEnoughCapacityInWarehouse(droneInfo);
                if (!isEnoughCapacity)
                {
                    ShowWarehouseNotification(droneId);
                    return;
                }

                SendCollect(droneId);
            }
            else
            {
                UnityEngine.Debug.LogWarningFormat("Cant send drone. DroneId {0}, StashId {1}", droneId,
                    _rewardPoint);
            }
        }

        private void ShowWarehouseNotification(int droneId)
        {
            // Confirming sends the drone even though the warehouse would overflow; declining does
            // nothing.
            var yesAction = new System.Action(() =>
            {
                SendCollect(droneId);
            });
            var noAction = new System.Action(() => { });
            var phrasesDict = AdminInfo.WarehouseLimitPhrases["Drone"];
            var popup = new PopupArgs(yesAction, noAction, phrasesDict["title"], phrasesDict["content"])
            {
                ButtonYesPhrase = phrasesDict["yes"],
                ButtonNoPhrase = phrasesDict["no"]
            };
            
            UIManager.OpenScreen(ScreenType.PopupScreen, popup);
        }

        private void SendCollect(int droneId)
        {
            // Only one drone may travel to a reward point at a time; a second one gets a
            // notification instead.
            if (_droneController.HasntSendedDronesToPoint(_rewardPoint))
            {
                DroneController.SendCollect(_rewardPoint.Id, droneId, _rewardPoint.Type);
                // This event lets StashScreenAnimatorController switch to its sent state.
                CommandsStreams.Main.OnNext("DroneScreenEvents.DroneSended");
            }
            else
            {
                var message = GeneratorUtils.GetPhrase(Storage.GetStorage(), "AnotherDroneIsGoingToStash");
                UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(message));
            }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
