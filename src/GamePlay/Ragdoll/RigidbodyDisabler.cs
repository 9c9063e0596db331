/*
 * Snapshots a Rigidbody's physics settings, so the component can be destroyed and later recreated
 * on the same GameObject with the same values. Restore obtains a Rigidbody on the stored
 * GameObject through GetComponentAlways and writes the saved fields back. Equality and hashing use
 * only the GameObject, so two snapshots of one object count as equal in RagdollController's hash
 * sets and dictionaries.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay.Ragdoll
{
    public class RigidbodyDisabler : System.IEquatable<RigidbodyDisabler>
    {
        private readonly GameObject _gameObject;

        /// <summary>
        /// Captured once at construction; velocity and position are not part of the snapshot.
        /// </summary>
        private float _mass;
        private float _drag;
        private float _angularDrag;
        private bool _useGravity;
        private bool _isKinematic;
        private RigidbodyInterpolation _interpolation;
        private RigidbodyConstraints _constraints;
        private CollisionDetectionMode _collisionDetectionMode;

        private RigidbodyDisabler(Rigidbody rigidbody)
        {
            _gameObject = rigidbody.gameObject;
            _mass = rigidbody.mass;
            _drag = rigidbody.drag;
            _angularDrag = rigidbody.angularDrag;
            _useGravity = rigidbody.useGravity;
            _isKinematic = rigidbody.isKinematic;
            _interpolation = rigidbody.interpolation;
            _constraints = rigidbody.constraints;
            _collisionDetectionMode = rigidbody.collisionDetectionMode;
        }

        public GameObject GameObject
        {
            get { return _gameObject; }
        }

        public static RigidbodyDisabler Create(Rigidbody rigidbody)
        {
            return new RigidbodyDisabler(rigidbody);
        }

        public Rigidbody Restore()
        {
            var rigidbody = _gameObject.GetComponentAlways<Rigidbody>();

            rigidbody.mass = _mass;
            rigidbody.drag = _drag;
            rigidbody.angularDrag = _angularDrag;
            rigidbody.useGravity = _useGravity;
            rigidbody.isKinematic = _isKinematic;
            rigidbody.interpolation = _interpolation;
            rigidbody.constraints = _constraints;
            rigidbody.collisionDetectionMode = _collisionDetectionMode;

            return rigidbody;
        }

        #region IEquatable

        /// <summary>
        /// A null other gives false; snapshots of the same GameObject are equal, which matches
        /// GetHashCode below.
        /// </summary>
        public bool Equals(RigidbodyDisabler other)
        {
            return other != null && _gameObject.Equals(other._gameObject);
        }

        public override int GetHashCode()
        {
            return _gameObject.GetHashCode();
        }

        #endregion
    }
}
