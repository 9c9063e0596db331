/*
 * Adds stasis handling to a grenade: when its explosion is shown, the stasis duration is read from
 * the storage item with the grenade's Id and passed to the effect's StasisGreandeExplosionEffect,
 * if it has one. The nested hit type also records the group of the player who threw it.
 */
using Assets.Scripts.Common;
using Network;
using Network.Client;
using ServerData;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay
{
    public class StasisGrenade : Grenade
    {
        protected override void OnShowExplosion(GameObject effect)
        {
            base.OnShowExplosion(effect);

            var storage = Storage.GetStorage();

            var storageItem = storage.Items.FindValue(item => item.Id == Id);
            var duration = storageItem.TypeAsBattle().PropertiesAsStasis().Duration;

            var stasisEffect = effect.GetComponent<StasisGreandeExplosionEffect>();
            if (stasisEffect != null)
            {
                stasisEffect.Show(duration);
            }
        }

        public class StasisGrenadeHit : GrenadeHit
        {
            public Groups Group { get; private set; }

            public StasisGrenadeHit(int id, Game game, Vector3 position, float height, 
                float radius, float criticalRadius,
                float criticalMultiplier, int layer, int damage, string playerId, Grenade.TypeE grenadeType,
                DamageTypeCode damageType = DamageTypeCode.Explosive,
                bool friendlyFire = false)
                : base(id, position, height, radius, criticalRadius, criticalMultiplier, layer, damage, playerId,
                    grenadeType, 0, damageType, friendlyFire)
            {
                // The group is taken from the first player in game.Players whose Id equals
                // playerId.
                Group = game.Players.Find(player => player.Id == playerId).Group;
            }
        }
    }
}
