using UnityEngine;
using Yarx.Subjects;

namespace UI
{
    /// <summary>
    /// Polled by its owner; IsCharging gets a new value only when the charging state changes.
    /// A full battery on the charger counts as charging.
    /// </summary>
    public class BatteryChargingWatcher
    {
        public BatteryChargingWatcher()
        {
            IsCharging = new UnityBehavior<bool>(GetIsCharging());
        }

        public UnityBehavior<bool> IsCharging { get; private set; }

        public void Check()
        {
            bool isCharging = GetIsCharging();
            if (isCharging != IsCharging.CurrentValue)
            {
                IsCharging.OnNext(isCharging);
            }
        }

        private static bool GetIsCharging()
        {
            BatteryStatus status = SystemInfo.batteryStatus;
            return status == BatteryStatus.Charging || status == BatteryStatus.Full;
        }
    }
}
