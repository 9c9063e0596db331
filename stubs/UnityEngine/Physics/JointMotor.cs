// Stand-in for the engine's UnityEngine.JointMotor.
namespace UnityEngine
{
    public struct JointMotor
    {
    }
}
