// Stand-in for the engine's UnityEngine.SoftJointLimitSpring.
namespace UnityEngine
{
    public struct SoftJointLimitSpring
    {
        public float spring { get; set; }
    }
}
