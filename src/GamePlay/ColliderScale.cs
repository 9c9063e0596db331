/*
 * Rescales a collider by a factor relative to the size it had when wrapped. GetColliderScale picks
 * a wrapper for sphere, box or capsule colliders and returns null for any other collider type.
 * Each wrapper stores the original radius, size or height in its constructor. UpdateScale
 * multiplies that stored baseline, so repeated calls do not compound.
 */
using UnityEngine;

namespace GamePlay
{
    public abstract class ColliderScale
    {
        public abstract void UpdateScale(float value);
    }

    public static class ColliderScaleUtils
    {
        public static ColliderScale GetColliderScale(this Collider collider)
        {
            if (collider is SphereCollider)
            {
                return new SphereColliderScale(collider as SphereCollider);
            }

            if (collider is BoxCollider)
            {
                return new BoxColliderScale(collider as BoxCollider);
            }

            if (collider is CapsuleCollider)
            {
                return new CapsuleColliderScale(collider as CapsuleCollider);
            }

            // Other collider types have no wrapper, so callers must handle a null result.
            return null;
        }
    }

    public class SphereColliderScale : ColliderScale
    {
        private readonly SphereCollider _collider;
        private readonly float _radius;

        public SphereColliderScale(SphereCollider collider)
        {
            _collider = collider;
            _radius = collider.radius;
        }

        public override void UpdateScale(float value)
        {
            // Example: original radius 0.5 with value 2 gives 1.0; a later call with value 1
            // restores 0.5.
            _collider.radius = _radius * value;
        }
    }

    public partial class BoxColliderScale : ColliderScale
    {
        private Vector3 _size;

        private readonly BoxCollider _collider;

        public BoxColliderScale(BoxCollider collider)
        {
            _collider = collider;
            _size = collider.size;
        }

        public override void UpdateScale(float value)
        {
            // All three axes scale by the same factor; the box center is not changed.
            _collider.size = _size * value;
        }
    }

    public class CapsuleColliderScale : ColliderScale
    {
        private readonly CapsuleCollider _collider;
        private readonly float _radius;
        private readonly float _height;

        public CapsuleColliderScale(CapsuleCollider collider)
        {
            _collider = collider;
            _radius = collider.radius;
            _height = collider.height; 
        }

        public override void UpdateScale(float value)
        {
            _collider.radius = _radius * value;
            // Radius and height scale together, so the capsule keeps its proportions; its center
            // is not moved.
            _collider.height = _height * value;
        }
    }
}
