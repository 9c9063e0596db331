// Stand-in for the engine's UnityEngine.JointLimits.
namespace UnityEngine
{
    public struct JointLimits
    {
        public float min { get; set; }

        public float max { get; set; }
    }
}
