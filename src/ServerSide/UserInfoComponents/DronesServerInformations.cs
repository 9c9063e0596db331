/*
 * Keeps the player's drones in a reactive list and merges the server's "drones" table into it,
 * keyed by drone id. Server updates and the local Force methods change DroneInfo objects in place
 * and publish EVENT_DRONES_UPDATED on the main command stream. The Has methods answer questions
 * about unloading and targets across all drones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AmfData;
using Assets.Scripts.Common;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class DronesServerInformations
    {
        public const string EVENT_DRONES_UPDATED = "DronesServerInformations.Updated";
        public const string DRONE_KEY = "drones";

        public DronesServerInformations()
        {
            DroneInfos = new ReactiveList<DroneInfo>();
        }

        public ReactiveList<DroneInfo> DroneInfos { get; private set; }

        public void ForceCollectMinedResource(int droneId, int mineId, int takenCount, int resourceCode, int speed, int distance)
        {
            var drone = DroneInfos.FirstOrDefault(d => d.Id == droneId);
            if (drone != null)
            {
                // Forwards the arguments in the order the drone method expects; mine id and
                // resource code swap places.
                drone.ForceCollectMinedResoruces(mineId, resourceCode, takenCount, distance, speed);
                CommandsStreams.Main.OnNext(EVENT_DRONES_UPDATED);
            }
        }

        public void ForceUpdateFlight(int droneId, IDronePoint rewardPoint, int speed, int distance, DateTime time)
        {
            var drone = DroneInfos.FirstOrDefault(d => d.Id == droneId);
            if (drone != null)
            {
                // Distance and speed are passed in the reverse of this method's parameter order.
                drone.ForceUpdateFlight(distance, speed, rewardPoint.Id, rewardPoint.Type, time);
                CommandsStreams.Main.OnNext(EVENT_DRONES_UPDATED);
            }
        }

        public void ForceUpdateFlightToStash(int droneId, int stashId, int speed, int distance, DateTime time)
        {
            var drone = DroneInfos.FirstOrDefault(d => d.Id == droneId);
            if (drone != null)
            {
                drone.ForceUpdateFlight(distance, speed, stashId, DronePointType.Stash, time);
                CommandsStreams.Main.OnNext(EVENT_DRONES_UPDATED);
            }
        }

        public bool HasDronesWithResources()
        {
            var hasDrones = false;
            foreach (var drone in DroneInfos)
            {
                if (drone.IsNeedUnload)
                    hasDrones = true;
            }
            return hasDrones;
        }

        public bool HasSendedDroneToPoint(IDronePoint point)
        {
            var mine = point as MineInfo;
            // A point that is neither a MineInfo nor a StashInfo is treated as a failed terror.
            if (mine != null)
                return HasSendedDrone(DronePointType.Mine, point.Id);
            var stash = point as StashInfo;
            if (stash != null)
                return HasSendedDrone(DronePointType.Stash, point.Id);
            return HasSendedDrone(DronePointType.FailedTerror, point.Id);
        }

        bool HasSendedDrone(DronePointType target, int pointId)
        {
            // Matches by target and point id only, so a landed drone that still has this target
            // also counts.
            return DroneInfos.Any(drone => drone.Target == target && drone.TargetPointId == pointId);
        }

        public void UpdateDrones(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(DRONE_KEY))
                return;

            var isChanged = false;
            var drones = JsonUtils.JsonGetHashtable(DRONE_KEY, data);
            foreach (var droneKey in drones)
            {
                // Keys of the server table are drone ids; known ids are updated in place, and
                // unknown ids add a new DroneInfo.
                var droneId = droneKey.Key.ConvertToInt();
                var drone = DroneInfos.FirstOrDefault(droneInfo => droneInfo.Id == droneId);
                var droneAlreadyAdded = drone != null;
                if (droneAlreadyAdded)
                    isChanged |= drone.UpdateDynamicData(droneKey.Value as CMixArray);
                else
                {
                    DroneInfos.Add(DroneInfo.Create(droneId, droneKey.Value as CMixArray));
                    isChanged = true;
                }
            }
            // The event fires at most once per call, and only if a drone was added or reported a
            // change.
            if (isChanged)
                CommandsStreams.Main.OnNext(EVENT_DRONES_UPDATED);
        }

        public void ForceDroneUpdateLevel(int droneSlotId, int level)
        {
            var drone = DroneInfos.FirstOrDefault(droneInfo => droneInfo.Id == droneSlotId);
            if (drone != null)
            {
                drone.ForceUpdateLevel(level);
            }
            else
            {
                // An unknown slot is added with only its level set. The event fires in both
                // branches.
                DroneInfos.Add(new DroneInfo(droneSlotId, level));
            }
            CommandsStreams.Main.OnNext(EVENT_DRONES_UPDATED);
        }
    }
}
