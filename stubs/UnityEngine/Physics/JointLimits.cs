// Stand-in for the engine's UnityEngine.JointLimits.
namespace UnityEngine
{
    public struct JointLimits
    {
        public float min { get; set; }

        public float max { get; set; }

        public float bounciness { get; set; }

        public float bounceMinVelocity { get; set; }

        public float contactDistance { get; set; }
    }
}
