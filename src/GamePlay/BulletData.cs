/*
 * Captures a bullet's hit, weapon and ownership fields as a value snapshot. The snapshot is either
 * copied from a live Bullet or assembled from explicit arguments. The Bullet constructor also
 * looks up an ExplosiveBullet component on the bullet's GameObject, which Unity's GetComponent
 * returns as null when the bullet has none.
 */
using UnityEngine;

namespace GamePlay
{
    public partial struct BulletData
    {
        public Collider HitCollider;
        public Vector3 PhysicsPosition;
        public Vector3 ForcePosition;
        public int WeaponId;
        public string OwnerId;
        public float Distance;
        public int Counter;
        public int BulletSyncId;
        public bool IsHitted;
        public bool IsSpecial;
        public int StunParameter;
        public int ProjectilesCount;
        public ExplosiveBullet ExplosiveBullet;
        public bool ByAbility;

        public BulletData(Bullet bullet)
        {
            ExplosiveBullet explosiveBullet = bullet.gameObject.GetComponent<ExplosiveBullet>();
            HitCollider = bullet.HitCollider;
            PhysicsPosition = bullet.PhysicsPosition;
            ForcePosition = bullet.ForcePosition;
            WeaponId = bullet.WeaponId;
            OwnerId = bullet.OwnerId;
            Distance = bullet.Distance;
            Counter = bullet.Counter;
            BulletSyncId = bullet.BulletSyncId;
            IsHitted = bullet.IsHitted;
            IsSpecial = bullet.IsSpecial;
            StunParameter = bullet.StunParameter;
            ProjectilesCount = bullet.ProjectilesCount;
            ExplosiveBullet = explosiveBullet;
            ByAbility = bullet.ByAbility;
        }

        public BulletData(Collider hitCollider, Vector3 physicsPosition, Vector3 forcePosition, int weaponId,
            string ownerId, float distance, int counter, bool isHitted,
            bool isSpecial, int stunParameter, int projectilesCount, ExplosiveBullet explosiveBullet, bool byAbility)
        {
            HitCollider = hitCollider;
            PhysicsPosition = physicsPosition;
            ForcePosition = forcePosition;
            WeaponId = weaponId;
            OwnerId = ownerId;
            Distance = distance;
            Counter = counter;
            // The explicit-argument constructor takes no sync id, so BulletSyncId reuses the
            // counter value, while the Bullet constructor copies the two fields separately.
            BulletSyncId = counter;
            IsHitted = isHitted;
            IsSpecial = isSpecial;
            StunParameter = stunParameter;
            ProjectilesCount = projectilesCount;
            ExplosiveBullet = explosiveBullet;
            ByAbility = byAbility;
        }

        /// <summary>
        /// Static factory equal to the Bullet constructor, usable where a method group is needed.
        /// </summary>
        public static BulletData Create(Bullet bullet)
        {
            return new BulletData(bullet);
        }
    }
}
