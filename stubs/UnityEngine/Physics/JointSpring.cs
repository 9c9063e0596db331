// Stand-in for the engine's UnityEngine.JointSpring.
namespace UnityEngine
{
    public struct JointSpring
    {
    }
}
