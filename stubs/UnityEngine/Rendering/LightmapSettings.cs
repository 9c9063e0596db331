// Stand-in for the engine's UnityEngine.LightmapSettings.
namespace UnityEngine
{
    public sealed class LightmapSettings : Object
    {
        private LightmapSettings()
        {
        }

        public static LightProbes lightProbes { get; set; }
    }
}
