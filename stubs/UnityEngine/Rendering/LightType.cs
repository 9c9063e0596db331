// Stand-in for the engine's UnityEngine.LightType.
namespace UnityEngine
{
    public enum LightType
    {
        Directional = 1,
        Point = 2
    }
}
