// Stand-in for the engine's UnityEngine.JointProjectionMode.
namespace UnityEngine
{
    public enum JointProjectionMode
    {
        None = 0,
        PositionAndRotation = 1,
        PositionOnly = 2
    }
}
