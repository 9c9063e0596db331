/*
 * Captures a Joint's shared settings and its connected body so the joint can be removed and later
 * re-added to the same GameObject. Capture maps connected Rigidbodies to their RigidbodyDisabler
 * through one cache; Restore maps each RigidbodyDisabler back to a Rigidbody through a reverse
 * cache, so body disablers must exist before joints are captured and bodies must be restored
 * before joints are. Create picks the subclass for the joint type.
 */
using UnityEngine;

namespace GamePlay.Ragdoll
{
    public partial class JointDisabler
    {
        /// <summary>
        /// Disabler of the connected body, used on restore to find the body that replaces it.
        /// </summary>
        private RigidbodyDisabler _rigidbodyDisabler;
        private Vector3 _anchor;
        private Vector3 _axis;
        private Vector3 _connectedAnchor;
        protected GameObject _gameObject;
        
        private bool _autoConfigureConnectedAnchor;
        private float _breakForce;
        private float _breakTorque;
        private float _connectedMassScale;
        private bool _enableCollision;
        private bool _enablePreprocessing;
        private bool _enableProjection;
        private float _massScale;

        protected JointDisabler(Joint joint, System.Collections.Generic.Dictionary<Rigidbody, RigidbodyDisabler> cache)
        {
            this._gameObject = joint.gameObject;
            this._anchor = joint.anchor;
            this._autoConfigureConnectedAnchor = joint.autoConfigureConnectedAnchor;
            this._axis = joint.axis;
            this._breakForce = joint.breakForce;
            this._breakTorque = joint.breakTorque;
            this._connectedAnchor = joint.connectedAnchor;
            this._connectedMassScale = joint.connectedMassScale;
            this._enableCollision = joint.enableCollision;
            this._enablePreprocessing = joint.enablePreprocessing;
            this._massScale = joint.massScale;
            // A connected body absent from the cache is treated the same as no connected body.
            if (joint.connectedBody != null && cache.ContainsKey(joint.connectedBody))
            {
                this._rigidbodyDisabler = cache[joint.connectedBody];
            }
        }

        public GameObject GameObject 
        {
            get { return this._gameObject; }
        }

        public static JointDisabler Create(Joint joint, System.Collections.Generic.Dictionary<Rigidbody, RigidbodyDisabler> cache)
        {
            // CharacterJoint and HingeJoint get their own disablers; any other joint type yields
            // null, so callers must handle a null result.
            if (joint is CharacterJoint)
            {
                return CharacterJointDisabler.Create(joint as CharacterJoint, cache);
            }
            if (joint is HingeJoint)
            {
                return HinjeJointDisabler.Create(joint as HingeJoint, cache);
            }
            return null;
        }

        public virtual Joint Restore(System.Collections.Generic.Dictionary<RigidbodyDisabler, Rigidbody> cache)
        {
            return Restore<Joint>(cache);
        }

        protected T Restore<T>(System.Collections.Generic.Dictionary<RigidbodyDisabler, Rigidbody> cache) where T : Joint
        {
            // _rigidbodyDisabler stays null when the joint had no cached connected body; the
            // restored joint is then attached to the world.
            Rigidbody connectedBody = null;
            // Fails with null when the connected body's disabler has no entry in the reverse
            // cache.
            if (this._rigidbodyDisabler != null && !cache.TryGetValue(this._rigidbodyDisabler, out connectedBody))
            {
                return null;
            }
            // The component is added only after the cache check.
            T joint = this._gameObject.AddComponent<T>();
            joint.connectedBody = connectedBody;
            joint.anchor = this._anchor;
            // Turned off so the stored connectedAnchor is kept instead of being recalculated by
            // the physics engine.
            joint.autoConfigureConnectedAnchor = false;
            joint.axis = this._axis;
            joint.breakForce = this._breakForce;
            joint.breakTorque = this._breakTorque;
            joint.connectedAnchor = this._connectedAnchor;
            joint.connectedMassScale = this._connectedMassScale;
            joint.enableCollision = this._enableCollision;
            joint.enablePreprocessing = this._enablePreprocessing;
            joint.massScale = this._massScale;
            return joint;
        }
    }
}
