// Stand-in for the engine's UnityEngine.ForceMode.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1
    }
}
