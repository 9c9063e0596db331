// Stand-in for the engine's UnityEngine.SystemInfo: plain values, and the install's own device id (kept in its persistent folder).
using System;
using System.IO;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "deviceUniqueIdentifier");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(file);
            }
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
            // Any format gives true in this stub, while Unity asks the graphics device whether it
            // supports it.
            return true;
        }
    }
}
