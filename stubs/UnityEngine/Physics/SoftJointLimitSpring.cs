// Stand-in for the engine's UnityEngine.SoftJointLimitSpring.
namespace UnityEngine
{
    public struct SoftJointLimitSpring
    {
    }
}
