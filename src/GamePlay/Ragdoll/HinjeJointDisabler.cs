/*
 * Same snapshot-and-restore pattern as the other joint disablers, for HingeJoint: limits, motor,
 * spring and their on/off flags are captured at construction and reapplied after the base restore
 * adds the component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay.Ragdoll
{
    public class HinjeJointDisabler : JointDisabler
    {
        private JointLimits _limits;
        private JointMotor _motor;
        private JointSpring _spring;
        private bool _useLimits;
        private bool _useMotor;
        private bool _useSpring;

        protected HinjeJointDisabler(HingeJoint joint, Dictionary<Rigidbody, RigidbodyDisabler> cache) : base(joint, cache)
        {
            this._limits = joint.limits;
            this._motor = joint.motor;
            this._spring = joint.spring;
            this._useLimits = joint.useLimits;
            this._useMotor = joint.useMotor;
            this._useSpring = joint.useSpring;
        }

        /// <summary>
        /// Reached from the base Create when the joint is a HingeJoint; hides the base overload.
        /// </summary>
        public new static JointDisabler Create(HingeJoint joint, Dictionary<Rigidbody, RigidbodyDisabler> cache)
        {
            return new HinjeJointDisabler(joint, cache);
        }

        public override Joint Restore(Dictionary<RigidbodyDisabler, Rigidbody> cache)
        {
            HingeJoint joint = this.Restore<HingeJoint>(cache);
            if (joint == null)
                return null;
            joint.limits = _limits;
            joint.motor = _motor;
            joint.spring = _spring;
            // Each use flag is restored alongside its settings, so a disabled motor or spring
            // keeps its stored values but stays off.
            joint.useLimits = _useLimits;
            joint.useMotor = _useMotor;
            joint.useSpring = _useSpring;
            return joint;
        }
    }
}
