/*
 * Stasis grenade consumable. The base gets the shared grenade cooldown and aiming time from the
 * fight settings, zero damage and height, and the stasis radius. OnShoot throws the grenade from
 * the unit's right hand.
 */
using GamePlay;
using UnityEngine;

namespace Network.Client.Consumable
{
    /// <summary>
    /// A thrown stasis grenade: it deals no damage; where it goes off, units are held in stasis
    /// for its Duration.
    /// </summary>
    public class StasisGrenade : Impact
    {
        private readonly float _duration;
        private readonly string _effectPath;

        public override ConsumableType Type { get { return ConsumableType.Stasis; } }

        /// <summary>
        /// Shares the grenade prepare trigger rather than having one of its own.
        /// </summary>
        public override string PrepareTrigger { get { return Grenade.PREPARE_TRIGGER; } }

        public StasisGrenade(int id, ServerData.Storage storage, ServerData.Item.ItemBattle.ItemBattlePropertiesStasis stasis, int count)
            : base(id, (float)storage.FightSettings.GrenadeCooldown.TotalSeconds, (float)storage.FightSettings.GrenadesAimingTime.TotalSeconds, 0, 0, stasis.Radius, count)
        {
            _duration = stasis.Duration;
            _effectPath = stasis.ExplosionEffect;
        }

        protected override ServerData.DamageTypes GetDamageType(ServerData.Storage storage)
        {
            // No damage type, as the grenade carries no damage.
            return null;
        }

        protected override void OnShoot(Player player)
        {
            var handPosition = player.CurrentUnit.RightHand.position;
            var weaponSettings = player.CurrentGame.Server.GetStorage().WeaponSettings;

            // The grenade's max height comes from the weapon settings, and the stasis Duration
            // travels in DamageDuration together with the explosion effect path.
            var grenadeData = new GrenadeData(Id, Target, 0, 0, weaponSettings.GrenadeMaxHeight, 0, Height, Radius)
            {
                EffectPath = _effectPath,
                DamageDuration = _duration
            };
            player.CurrentUnit.ThrowGrenade(handPosition, Target, grenadeData);
        }
    }
}
