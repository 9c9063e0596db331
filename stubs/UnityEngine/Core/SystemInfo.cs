// Stand-in for the engine's UnityEngine.SystemInfo: plain values.

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return "00000000000000000000000000000000"; }
        }

        public static BatteryStatus batteryStatus
        {
            get { return BatteryStatus.Unknown; }
        }

        public static bool supportsImageEffects
        {
            get { return true; }
        }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }
    }
}
