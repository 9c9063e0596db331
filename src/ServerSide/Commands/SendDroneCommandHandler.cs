/*
 * Handles any command that implements ISendDroneCommand by starting the drone flight locally. It
 * resolves the target point on the current user and finds the drone by slot id, reporting missing
 * or busy drones through the command's OnError. It then takes fly speed from the static drone
 * whose level matches and the distance from the globe point the UI reports as selected, and starts
 * the flight. It returns true only when the flight was started.
 */
using Assets.Scripts.Common;
using Network;
using ServerData;
using ServerSide.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServerSide.Commands
{
    public class SendDroneCommandHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            // Commands of other types are logged and rejected with false before any state is read.
            var sendDroneCommand = command as ISendDroneCommand;
            if (sendDroneCommand == null)
            {
                UnityEngine.Debug.LogError("Wrong command type");
                return false;
            }

            var result = false;
            var storage = ServerData.Storage.GetStorage();
            var userInfo = AuthServer.Get().UserInfo.CurrentValue;

            var droneTarget = userInfo.GetUserPoint(sendDroneCommand.TargetId, sendDroneCommand.TargetType);
            if (droneTarget != null)
            {
                var droneInfo = userInfo.Drones.DroneInfos.FirstOrDefault(delegate (global::ServerSide.UserInfoComponents.DroneInfo drone)
                {
                    return drone.Id == sendDroneCommand.DroneSlotId;
                });
                if (droneInfo == null)
                {
                    command.OnError("ERROR_DRONE_NOT_FOUND");
                }
                else if (droneInfo.IsInFlight)
                {
                    command.OnError("ERROR_DRONE_ALREADY_BUSY");
                }
                else
                {
                    // Takes the first static drone entry whose level equals the slot's level, so
                    // the storage's enumeration order decides between entries of equal level.
                    var staticDataDrone = storage.Drones.FirstOrDefault(delegate (KeyValuePair<int, Drone>
                        drone)
                    {
                        return drone.Value.Level == droneInfo.Level;
                    }).Value;

                    var droneFlySpeed = UnityEngine.Mathf.RoundToInt(staticDataDrone.GetFlySpeed());

                    UI.Screens.BaseMission.GlobePoint selectedPoint = null;
                    // The selected point comes back through a callback posted to the main stream,
                    // and selectedPoint is read right after, so this code needs the callback to
                    // run during OnNext.
                    CommandsStreams.Main.OnNext("GlobeUIController.getSelectGlobePoint", new Action<UI.Screens.BaseMission.GlobePoint>(delegate (UI.Screens.BaseMission.GlobePoint point)
                    {
                        selectedPoint = point;
                    }));

                    // Distance and speed are both rounded to whole numbers before the flight
                    // starts; for example, a distance of 12.4 becomes 12.
                    var length = UnityEngine.Mathf.RoundToInt(selectedPoint.Data.Distance);
                    // The command's StartTime is a Unix timestamp, converted here to a date and
                    // time.
                    var startTime = Utils.CreateFromUnixTime(sendDroneCommand.StartTime);

                    userInfo.Drones.ForceUpdateFlight(sendDroneCommand.DroneSlotId, droneTarget, droneFlySpeed, length, startTime);
                    result = true;
                }
            }
            else
            {
                command.OnError("ERROR_MINE_NOT_FOUND");
            }

            // The OnError calls above went to the handler set before this point; these assignments
            // only affect later invocations.
            command.OnSuccess = new Action<Dictionary<string, object>>(delegate (Dictionary<string, object> data)
            {
            });
            command.OnError = UnityEngine.Debug.LogError;

            return result;
        }
    }
}
