/*
 * Holds one grenade's combat values, filled either directly or from the player plus a consumable
 * impact or launcher. Most properties are set only by the constructors, while a few stay writable
 * so they can be filled in later.
 */
using Network.Client;
using Consumable = Network.Client.Consumable;
using UnityEngine;

namespace GamePlay
{
    public class GrenadeData
    {
        /// <summary>
        /// Every other constructor runs through this one. WeaponId starts equal to Id but can be
        /// changed later.
        /// </summary>
        public GrenadeData(int id, Vector3 position, int damage, int damageLong, float maxHeight, float timer, float height, float radius, bool friendlyFire = false)
        {
            Id = id;
            Position = position;
            Damage = damage;
            DamageLong = damageLong;
            MaxHeight = maxHeight;
            Timer = timer;
            Height = height;
            Radius = radius;
            FriendlyFire = friendlyFire;
            WeaponId = Id;
        }

        /// <summary>
        /// Damage is rounded to a whole number with Mathf.RoundToInt, which rounds halves to even,
        /// so 12.5 becomes 12. Critical values stay 0 when the impact has no critical area.
        /// </summary>
        public GrenadeData(Vector3 position, float maxHeight, Player player, Consumable.Impact grenade)
            : this(grenade.Id, position, Mathf.RoundToInt(grenade.GetImpactAmount(player)), Mathf.RoundToInt(grenade.GetImpactAmountLong(player)), maxHeight, grenade.GetEnemyTimer(), grenade.Height, grenade.Radius)
        {
            if (grenade.CriticalArea != null)
            {
                CriticalRadius = grenade.CriticalArea.CriticalRadius;
                CriticalMultiplier = grenade.CriticalArea.CriticalMultiplier;
            }
        }

        /// <summary>
        /// A launcher carries no long damage, max height or timer, so those are 0, and FriendlyFire
        /// stays false.
        /// </summary>
        public GrenadeData(Vector3 position, Player player, Consumable.Launcher launcher)
            : this(launcher.Id, position, Mathf.RoundToInt(launcher.GetImpactAmount(player)), 0, 0, 0, launcher.Height, launcher.Radius)
        {
            CriticalRadius = launcher.CriticalArea.CriticalRadius;
            CriticalMultiplier = launcher.CriticalArea.CriticalMultiplier;
        }

        public Vector3 Position { get; private set; }
        public int Damage {get;private set;}
        public int DamageLong { get; private set; }
        public float MaxHeight { get; set; }
        public float Timer { get; private set; }
        public float Height { get; private set; }
        public float Radius {get;private set;}
        public float CriticalRadius { get; private set; }
        public float CriticalMultiplier { get; private set; }
        public string EffectPath { get; set; }
        public int Id { get; private set; }
        public bool FriendlyFire { get; private set; }
        public float FlightDuration { get; set; }
        public float DamageDuration { get; set; }
        public float DamagePeriod { get; set; }
        public int WeaponId { get; set; }
    }
}
