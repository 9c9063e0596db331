// Stand-in for the engine's UnityEngine.JointSpring.
namespace UnityEngine
{
    public struct JointSpring
    {
        public float spring;
        public float targetPosition;
    }
}
