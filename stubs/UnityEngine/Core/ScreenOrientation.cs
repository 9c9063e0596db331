// Stand-in for the engine's UnityEngine.ScreenOrientation.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4
    }
}
