/*
 * A snapshot of one drone's server settings for the UI, taken once in the constructor. Speed and
 * FlySpeed are rounded to the nearest int with Mathf.RoundToInt. FlySpeed is the per-hour divisor
 * for round-trip times, and Speed is the displayed value.
 */
using UnityEngine;

namespace UI.Screens.Mine.Drones
{
    public class DroneSettings
    {
        public DroneSettings(ServerData.Drone serverDroneSettings)
        {
            Name = serverDroneSettings.Title;
            Level = serverDroneSettings.Level;
            Speed = Mathf.RoundToInt(serverDroneSettings.GetModifiedSpeed());
            FlySpeed = Mathf.RoundToInt(serverDroneSettings.GetFlySpeed());
            Capacity = serverDroneSettings.GetModifiedCapacity();
            SmallIcon = serverDroneSettings.SmallIconPrefab;
            BigIcon = serverDroneSettings.BigIconPrefab;
        }

        public string Name { get; private set; }
        public string BigIcon { get; private set; }
        public string SmallIcon { get; private set; }
        public int Level { get; private set; }
        public int Speed { get; private set; }
        public int FlySpeed { get; private set; }
        public int Capacity { get; private set; }
    }
}
