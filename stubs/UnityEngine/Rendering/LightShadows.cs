// Stand-in for the engine's UnityEngine.LightShadows.
namespace UnityEngine
{
    public enum LightShadows
    {
        None = 0
    }
}
