// Stand-in for the engine's UnityEngine.CollisionDetectionMode.
namespace UnityEngine
{
    public enum CollisionDetectionMode
    {
    }
}
