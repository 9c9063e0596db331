// Stand-in for the engine's UnityEngine.RenderSettings.
namespace UnityEngine
{
    public sealed class RenderSettings : Object
    {
        private RenderSettings()
        {
        }

        public static bool fog { get; set; }

        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; } = 300f;
    }
}
