// Stand-in for the engine's UnityEngine.HingeJoint.
namespace UnityEngine
{
    public class HingeJoint : Joint
    {
        public JointMotor motor { get; set; }

        public JointLimits limits { get; set; }

        public JointSpring spring { get; set; }

        public bool useMotor { get; set; }

        public bool useLimits { get; set; }

        public bool useSpring { get; set; }
    }
}
