/*
 * Screen component that sends drones to collect resources mined at the shown globe point's mine.
 * It reads the selected drone and shared subscriptions from its base class. On Initialize, outside
 * upgrade mode only, it finds the user's mine at this globe point and subscribes to the send
 * events. Sending follows the same checks as reward points: the drone must be present and empty,
 * warehouse overflow needs confirmation, and the collect request targets the mine.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Tasks;
using Yarx;

namespace UI.Screens.Mine.Drones
{
    public class SendDroneCollectMinedResources : DroneScreenComponentBase
    {
        /// <summary>
        /// Stays -1 when the user has no mine at this globe point, and SendDrone then only logs a
        /// warning.
        /// </summary>
        private int _selectedMineId = -1;

        public override void Initialize(DroneController droneController,
                                        UserInfo userInfo,
                                        GlobePoints globePoint,
                                        Storage storage,
                                        bool isUpgradeMode)
        {
            // Runs before _isUpgradeMode and _subscriptions are used below.
            base.Initialize(droneController, userInfo, globePoint, storage, isUpgradeMode);
            // In upgrade mode no send events are handled, so this screen cannot dispatch drones
            // there.
            if (!_isUpgradeMode)
            {
                if (userInfo.Mines.UserPointByGlobePointId.ContainsKey(globePoint.Id))
                {
                    var minerInfo = userInfo.Mines.UserPointByGlobePointId[globePoint.Id];
                    _selectedMineId = minerInfo.Id;
                }
                _subscriptions.Add(CommandsStreams.Main.Subscribe<int>("DroneScreenEvents.SendDrone", SendDrone));
                _subscriptions.Add(CommandsStreams.Main.Subscribe("DroneScreenEvents.SendSelectedOrFirstAvailable", SendSelectedOrFirstNotBusyDrone));
            }
        }

        private void SendSelectedOrFirstNotBusyDrone()
        {
            var droneInfo = _droneController.GetDroneInfo(_selectedDroneId);
            // True when the selected drone exists and is not in flight, and then it is sent.
            // Otherwise the controller's best free drone is sent, and -1 means none.
            var isDroneBusy = droneInfo != null && !droneInfo.IsInFlight;
            var firstDroneId = isDroneBusy ? _selectedDroneId : _droneController.GetFirstDroneIdNotBusyWithBestLevel();
            if (firstDroneId != -1)
            {
                SendDrone(firstDroneId);
                // After the send, selection moves to the controller's best candidate.
                var nextDroneId = _droneController.GetBestIdToSelection();
                CommandsStreams.Main.OnNext("DroneScreenEvents.SelectDrone", nextDroneId);
            }
        }

        private void SendDrone(int droneId)
        {
            // A valid drone id and a found mine are both required; otherwise only a warning is
            // logged.
            if (_droneController != null && droneId > 0 && _selectedMineId > 0)
            {
                var droneInfo = _droneController.GetDroneInfo(droneId);
                // A missing drone, or one still carrying resources, must be unloaded first.
                if (droneInfo == null || droneInfo.ResourceCount > 0)
                {
                    var message = GeneratorUtils.GetPhrase(Storage.GetStorage(), "ShouldCollectResourcesFirst");
                    UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(message));
                    return;
                }

                var isEnoughCapacity = WarehouseHelper.IsEnoughCapacityInWarehouse(droneInfo);
                if (!isEnoughCapacity)
                {
                    ShowWarehouseNotification(droneId);
                    return;
                }

                CollectMinedResources(droneId);
            }
            else
            {
                UnityEngine.Debug.LogWarningFormat("Cant send drone. DroneId {0}, MineId {1}", droneId, _selectedMineId);
            }
        }

        private void ShowWarehouseNotification(int droneId)
        {
            var yesAction = new System.Action(() =>
            {
                // Confirming sends the drone despite the warehouse warning; declining leaves it
                // idle.
                CollectMinedResources(droneId);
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

        private void CollectMinedResources(int droneId)
        {
            // Unlike reward points, no check is made here for other drones already flying to this
            // mine.
            DroneController.SendCollect(_selectedMineId, droneId, DronePointType.Mine);
            CommandsStreams.Main.OnNext("DroneScreenEvents.DroneSended");
        }
    }
}
