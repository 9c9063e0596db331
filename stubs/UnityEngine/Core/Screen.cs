// Stand-in for the engine's UnityEngine.Screen: a fixed landscape phone screen.
namespace UnityEngine
{
    public static class Screen
    {
        private static int s_width = 1920;
        private static int s_height = 1080;

        public static int width
        {
            get { return s_width; }
        }

        public static int height
        {
            get { return s_height; }
        }

        public static float dpi
        {
            // Always 400, where Unity reports the device's own dots per inch.
            get { return 400f; }
        }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
