/*
 * Locally applies a drone-to-stash dispatch. It finds the target stash and the chosen drone, reads
 * the fly speed of the storage drone with the same level, and takes the distance from the globe
 * point selected in the UI. It then records the flight with the command's start time. It returns
 * true only when the flight is recorded. Otherwise it reports one of three error codes through the
 * command's OnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI;
using UI.Screens;
using UnityEngine;

using ServerData;
using ServerSide.Commands;
using ServerSide.Handlers;
using ServerSide.UserInfoComponents;

namespace ServerSide.Commands
{
	public class StashSendDroneHandler : BaseHandler
	{
		public override bool Handle(CommandBase command, HashSet<string> updateKeys)
		{
			StashSendDroneCommand stashSendDrone = command as StashSendDroneCommand;
			if (stashSendDrone == null)
			{
				Debug.LogError("Wrong command type");
				return false;
			}

			bool response = false;
			
			Storage storage = Storage.GetStorage();
			UserInfo userInfo = AuthServer.Get().UserInfo.CurrentValue;

			StashInfo stashInfo = userInfo.Stashes.StashInfos.FirstOrDefault(someStash => someStash.Id == stashSendDrone.TargetId);
			if (stashInfo != null)
			{
				DroneInfo droneInfo = userInfo.Drones.DroneInfos.FirstOrDefault(drone => drone.Id == stashSendDrone.DroneSlotId);
				if (droneInfo == null)
				{
					// These error calls use the OnError value already on the command, because the
					// reassignment to Debug.LogError only happens at the end.
					command.OnError("ERROR_DRONE_NOT_FOUND");
				}
				else if (droneInfo.IsInFlight)
				{
					command.OnError("ERROR_DRONE_ALREADY_BUSY");
				}
				else
				{
					KeyValuePair<int, Drone> drones = storage.Drones.FirstOrDefault(drone => drone.Value.Level == droneInfo.Level);
					 int speed = Mathf.RoundToInt(drones.Value.GetFlySpeed());
	
					UI.Screens.BaseMission.GlobePoint point = null;
					// The point is filled only if a subscriber calls the callback during this
					// OnNext call.
					CommandsStreams.Main.OnNext<Action<UI.Screens.BaseMission.GlobePoint>>("GlobeUIController.getSelectGlobePoint", globePoint => { point = globePoint; });
					
					int distance = Mathf.RoundToInt(point.Data.Distance);
					// The command's start time is treated as a Unix timestamp.
					var startFlyTime = Assets.Scripts.Common.Utils.CreateFromUnixTime(stashSendDrone.StartTime);
	
					userInfo.Drones.ForceUpdateFlightToStash(stashSendDrone.DroneSlotId, stashSendDrone.TargetId, speed, distance, startFlyTime);
					response = true;
				}
			}
			else
			{
				command.OnError("ERROR_MINE_NOT_FOUND");
			}

			stashSendDrone.OnSuccess = data => 
			{
			};
			stashSendDrone.OnError = Debug.LogError;

			return response;
		}
	}
}
