// Stand-in for the engine's UnityEngine.SoftJointLimit.
namespace UnityEngine
{
    public struct SoftJointLimit
    {
        public float limit { get; set; }

        public float bounciness { get; set; }

        public float contactDistance { get; set; }
    }
}
