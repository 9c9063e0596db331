/*
 * Snapshots the CharacterJoint-specific settings (twist and swing limits, their springs, swing
 * axis and projection values) on top of the base joint snapshot, and writes them back onto a
 * freshly added CharacterJoint in Restore. Instances are made only through Create, since the
 * constructor is protected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay.Ragdoll
{
    public partial class CharacterJointDisabler : JointDisabler
    {
        private SoftJointLimit _highTwistLimit;
        private SoftJointLimit _lowTwistLimit;
        private float _projectionAngle;
        private float _projectionDistance;
        private SoftJointLimit _swing1Limit;
        private SoftJointLimit _swing2Limit;
        private SoftJointLimitSpring _swingLimitSpring;
        private Vector3 _swingAxis;
        private SoftJointLimitSpring _twistLimitSpring;

        protected CharacterJointDisabler(CharacterJoint joint, Dictionary<Rigidbody, RigidbodyDisabler> cache) : base(joint, cache)
        {
            // Values are copied when the disabler is built, so later edits to the joint are not
            // captured.
            this._highTwistLimit = joint.highTwistLimit;
            this._lowTwistLimit = joint.lowTwistLimit;
            this._projectionAngle = joint.projectionAngle;
            this._projectionDistance = joint.projectionDistance;
            this._swing1Limit = joint.swing1Limit;
            this._swing2Limit = joint.swing2Limit;
            this._swingAxis = joint.swingAxis;
            this._swingLimitSpring = joint.swingLimitSpring;
            this._twistLimitSpring = joint.twistLimitSpring;
        }

        /// <summary>
        /// Hides the base Create with a CharacterJoint-typed overload; the base Create forwards
        /// here after its type check.
        /// </summary>
        public new static JointDisabler Create(CharacterJoint joint, Dictionary<Rigidbody, RigidbodyDisabler> cache)
        {
            return new CharacterJointDisabler(joint, cache);
        }

        /// <summary>
        /// Restore&lt;T&gt; returns null when the connected body is missing from the cache, and this
        /// restore then returns null too.
        /// </summary>
        public override Joint Restore(Dictionary<RigidbodyDisabler, Rigidbody> cache)
        {
            // The base restore adds the component and applies the shared Joint settings, after
            // which the character-specific values are layered on.
            CharacterJoint joint = this.Restore<CharacterJoint>(cache);
            if (joint == null)
            {
                return null;
            }
            joint.highTwistLimit = this._highTwistLimit;
            joint.lowTwistLimit = this._lowTwistLimit;
            joint.projectionAngle = this._projectionAngle;
            joint.projectionDistance = this._projectionDistance;
            joint.swing1Limit = this._swing1Limit;
            joint.swing2Limit = this._swing2Limit;
            joint.swingAxis = this._swingAxis;
            joint.swingLimitSpring = this._swingLimitSpring;
            joint.twistLimitSpring = this._twistLimitSpring;
            return joint;
        }
    }
}
