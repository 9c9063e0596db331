// Stand-in for the engine's UnityEngine.FilterMode.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }
}
