// Stand-in for the engine's UnityEngine.JointLimits.
namespace UnityEngine
{
    public struct JointLimits
    {
    }
}
