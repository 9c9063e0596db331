/*
 * Declares a weapon with an id, kind, damage type, projectile count, velocity modifier and enemy
 * count. It also has shoot, per-frame update, direction and bullet-prefab queries.
 */
using JetBrains.Annotations;
using ServerData;

namespace Network
{
    public interface IWeapon
    {
        int Id { get; set; }

        WeaponKinds Type { get; }

        DamageTypes DamageType { get; set; }

        int Projectiles { get; set; }

        float VelocityModifier { get; set; }

        int EnemiesCount { get; set; }

        bool Shoot(bool hasTarget);

        /// <summary>
        /// player is marked CanBeNull, so implementations must handle a null player; unit has no
        /// such mark.
        /// </summary>
        void Update([CanBeNull] Client.Player player, Unit unit, int index, bool isAiming, bool isFirePressed);

        UnityEngine.Vector3 GetDirection(Unit unit, int index, UnityEngine.Ray ray, UnityEngine.Vector3 origin);

        /// <summary>
        /// isSpecialShot is passed by ref, so this call can change the caller's flag along with
        /// returning the prefab.
        /// </summary>
        UnityEngine.GameObject GetBulletPrefab(Unit unit, UnityEngine.Vector3 position, ref bool isSpecialShot);
    }
}
