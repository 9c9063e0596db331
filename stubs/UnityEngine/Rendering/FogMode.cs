// Stand-in for the engine's UnityEngine.FogMode.
namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        ExponentialSquared = 3
    }
}
