/*
 * A bullet that also hits units near its path. A plain raycast is tried first, and only when it
 * misses does a sphere cast of Radius run, keeping only hits on colliders that belong to a Unit.
 * No hits are reported while the bullet is within 2 units of where it was fired.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace GamePlay
{
    public class VolumeBullet : Bullet
    {
        private Vector3 _startPosition;

        [UsedImplicitly]
        public float Radius;

        public override void Init(Vector3 position, Vector3 direction, float timestamp, string ownerId, int weaponId)
        {
            _startPosition = position;
            base.Init(position, direction, timestamp, ownerId, weaponId);
        }

        protected override int RaycastNonAlloc(Ray ray, RaycastHit[] hits, float castDistance, LayerMask mask)
        {
            // Close to the muzzle the bullet reports no hits at all.
            if (Vector3.Distance(_startPosition, PhysicsPosition) < 2f)
            {
                return 0;
            }

            var hit = Physics.RaycastNonAlloc(ray, hits, castDistance, mask.value);
            if (hit > 0)
            {
                return hit;
            }
                
            // The sphere fallback keeps unit hits only. Iterating from the end means the entry
            // swapped in from the tail has already been checked and kept.
            hit = Physics.SphereCastNonAlloc(ray, Radius, hits, castDistance, mask.value);
            var last = hit - 1;
            for(var i = last; i >= 0; i--)
            {
                var unit = hits[i].collider.GetComponentInParent<Unit>();
                if (unit != null)
                {
                    continue;
                }

                hits[i] = hits[last--];
                hit--;
            }

            return hit;
        }
    }
}
