// Stand-in for the engine's UnityEngine.BatteryStatus.
namespace UnityEngine
{
    public enum BatteryStatus
    {
        Unknown = 0,
        Charging = 1,
        Full = 4
    }
}
