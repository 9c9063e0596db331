// Stand-in for the engine's UnityEngine.CharacterJoint.
namespace UnityEngine
{
    public class CharacterJoint : Joint
    {
        public Vector3 swingAxis { get; set; } = Vector3.up;

        public SoftJointLimitSpring twistLimitSpring { get; set; }

        public SoftJointLimitSpring swingLimitSpring { get; set; }

        public SoftJointLimit lowTwistLimit { get; set; }

        public SoftJointLimit highTwistLimit { get; set; }

        public SoftJointLimit swing1Limit { get; set; }

        public SoftJointLimit swing2Limit { get; set; }

        public float projectionDistance { get; set; } = 0.1f;

        public float projectionAngle { get; set; } = 180f;
    }
}
