// Stand-in for the engine's UnityEngine.SoftJointLimit.
namespace UnityEngine
{
    public struct SoftJointLimit
    {
    }
}
