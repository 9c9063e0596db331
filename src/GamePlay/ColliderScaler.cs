/*
 * Scales every sphere, box and capsule collider found on this GameObject at Start by a factor of
 * the sizes they had then. Start wraps each collider in a subclass that records its original
 * dimensions. UpdateScale multiplies those recorded values, so repeated calls don't compound.
 * Before Start, UpdateScale has no colliders to change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GamePlay
{
  public class ColliderScaler : MonoBehaviour
  {
    private List<ColliderScale> _colliders = new List<ColliderScale>();

    public void Start()
    {
      // Colliders added after Start are not tracked.
      GetComponents<SphereCollider>()
        .ToList()
        .ForEach(collider => _colliders.Add(new SphereColliderScale(collider)));

      GetComponents<BoxCollider>()
        .ToList()
        .ForEach(collider => _colliders.Add(new BoxColliderScale(collider)));

      GetComponents<CapsuleCollider>()
        .ToList()
        .ForEach(collider => _colliders.Add(new CapsuleColliderScale(collider)));
    }

    public void UpdateScale(float value)
    {
      _colliders.ForEach(collider => collider.UpdateScale(value));
    }

    private abstract class ColliderScale
    {
      public abstract void UpdateScale(float value);
    }

    private class SphereColliderScale : ColliderScale
    {
      private readonly SphereCollider _collider;
      private readonly float _radius;

      public SphereColliderScale(SphereCollider collider)
      {
        _collider = collider;
        _radius = collider.radius;
      }

      /// <summary>
      /// A radius of 0.5 with value 2 becomes 1.0, and calling again with 2 still gives 1.0.
      /// </summary>
      public override void UpdateScale(float value)
      {
        _collider.radius = _radius * value;
      }
    }

    private class BoxColliderScale : ColliderScale
    {
      private readonly BoxCollider _collider;
      private readonly Vector3 _size;

      public BoxColliderScale(BoxCollider collider)
      {
        _collider = collider;
        _size = collider.size;
      }

      public override void UpdateScale(float value)
      {
        // Each axis of the recorded size is multiplied by the same factor, and the center is left
        // unchanged.
        _collider.size = _size * value;
      }
    }

    private class CapsuleColliderScale : ColliderScale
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

      /// <summary>
      /// Radius and height scale by the same factor, and center and direction are untouched.
      /// </summary>
      public override void UpdateScale(float value)
      {
        _collider.radius = _radius * value;
        _collider.height = _height * value;
      }
    }
  }
}
