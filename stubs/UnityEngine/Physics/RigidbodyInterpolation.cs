// Stand-in for the engine's UnityEngine.RigidbodyInterpolation.
namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None = 0
    }
}
