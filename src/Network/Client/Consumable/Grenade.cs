/*
 * Thrown grenade built on Impact's prepare-then-shoot flow. On the server, OnShoot throws a
 * grenade from the unit's right hand toward Target, using data built from the player and this
 * grenade. On the client, OnAnimEventClient waits for the "GrenadeThrown" animation event and
 * throws from the unit's position, using data built from the item's properties. The damage type
 * maps the grenade kind to a damage code. The UI values add the damage-over-time total to the
 * immediate damage.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay;
using static Network.Server;
using ServerSide;
using ServerSide.Time;
using UnityEngine;

namespace Network.Client.Consumable
{
    public class Grenade : Impact
    {
        public const string PREPARE_TRIGGER = "GrenadePrepare";
        private readonly string _effectPath;
        private readonly ServerData.GrenadeTypes _damageType;
        private readonly int _damageLong;

        public override ConsumableType Type { get { return ConsumableType.Grenade; } }

        /// <summary>
        /// Impact sets this animator trigger when preparation starts.
        /// </summary>
        public override string PrepareTrigger { get { return PREPARE_TRIGGER; } }

        public float EnemyTimer { get; set; }

        public Grenade(int id, ServerData.Storage storage, ServerData.Item.ItemBattle.ItemBattlePropertiesGrenade grenade, string effectPath, int count)
            : base(id, (float)storage.FightSettings.GrenadeCooldown.TotalSeconds, (float)storage.FightSettings.GrenadesAimingTime.TotalSeconds, grenade.Damage, grenade.Height, grenade.Radius, count)
        {
            CriticalArea = new CriticalArea(grenade.CriticalRadius, grenade.CriticalMultiplier);
            EnemyTimer = grenade.EnemyTimer;
            _effectPath = effectPath;
            _damageType = grenade.DamageType;
            _damageLong = grenade.DamageLong;
        }

        protected override ServerData.DamageTypes GetDamageType(ServerData.Storage storage)
        {
            // A grenade kind missing from this map yields null. Impact then applies a damage-type
            // bonus of 1 and a consumable bonus of 0.
            var map = new Dictionary<ServerData.GrenadeTypes, DamageTypeCode>
            {
                { ServerData.GrenadeTypes.acid, DamageTypeCode.Acid },
                { ServerData.GrenadeTypes.incendiary, DamageTypeCode.Fire },
                { ServerData.GrenadeTypes.shrapnel, DamageTypeCode.Explosive },
                { ServerData.GrenadeTypes.psi, DamageTypeCode.PsiPower },
                { ServerData.GrenadeTypes.energy, DamageTypeCode.Energy },
            };
            if (!map.ContainsKey(_damageType))
            {
                return null;
            }
            return map[_damageType].GetDamageType(storage);
        }

        public override bool OnAnimEventClient(string eventName, Unit unit, ServerData.Item item, Vector3? target)
        {
            // Returning false keeps the callback queued for later events.
            if (!eventName.Equals("GrenadeThrown"))
            {
                return false;
            }
            // Without a target, the callback is removed without throwing anything.
            if (target == null)
            {
                return true;
            }
            var properties = item.TypeAsBattle().PropertiesAsGrenade();
            Vector3 position = unit.transform.position;
            var grenadeData = new GrenadeData(
                item.Id,
                position,
                properties.Damage,
                properties.DamageLong,
                0,
                properties.EnemyTimer,
                properties.Height,
                properties.Radius)
            { EffectPath = item.Prefab };
            unit.ThrowGrenade(position, target.Value, grenadeData, false, null, true);
            return true;
        }

        protected override void OnShoot(Player player)
        {
            SpawnGrenade(player);
        }

        private void SpawnGrenade(Player player)
        {
            Vector3 handPosition = player.CurrentUnit.RightHand.position;
            var weaponSettings = player.CurrentGame.Server.GetStorage().WeaponSettings;

            var grenadeData = new GrenadeData(Target, weaponSettings.GrenadeMaxHeight, player, this) { EffectPath = _effectPath };
            player.CurrentUnit.ThrowGrenade(handPosition, Target, grenadeData);
        }

        public override float GetEnemyTimer()
        {
            return EnemyTimer;
        }

        public override float GetImpactAmountForUi(Player player)
        {
            // Example: if GetImpactAmount gives 30 and the long amount gives 5, with
            // DamageDuration 6 and DamagePeriod 2, the UI shows 30 + 5 × 3 = 45.
            return GetImpactAmount(player) + GetImpactAmountLong(player) * GetImpactDurationModifier();
        }

        public override float GetImpactAmountForUi(UserInfo userInfo)
        {
            return GetImpactAmount(userInfo) + GetImpactAmountLong(userInfo) * GetImpactDurationModifier();
        }

        /// <summary>
        /// Returns the number of damage ticks, duration divided by period. It falls back to 1 when
        /// the item is missing or not a grenade, or when the period is not positive.
        /// </summary>
        float GetImpactDurationModifier()
        {
            var storage = ServerData.Storage.GetStorage();

            // The properties are looked up in global storage by this consumable's Id, not taken
            // from the fields stored at construction.
            var itemData = storage.Items.GetValueAlways(Id);
            if (itemData == null)
            {
                return 1.0f;
            }

            var grenadeProperties = itemData.TypeAsBattle().PropertiesAsGrenade();
            if (grenadeProperties == null)
            {
                return 1.0f;
            }

            var rate = grenadeProperties.DamagePeriod;
            var duration = grenadeProperties.DamageDuration;            
            return rate > 0 ? duration / rate : 1.0f;
        }

        public override float GetImpactAmountLong(Player player)
        {
            // Passing _damageLong as the damage override applies the same skill scaling to damage
            // over time as to immediate damage.
            return GetImpactAmount(player, _damageLong);
        }

        private float GetImpactAmountLong(UserInfo userInfo)
        {
            return GetImpactAmount(userInfo, _damageLong);
        }
    }
}
