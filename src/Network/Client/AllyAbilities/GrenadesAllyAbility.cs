/*
 * Throws a grenade near the current target as the ally's ability attack. Each Attack refreshes the
 * target and then builds grenade data: a terrain point under the target, a random horizontal
 * scatter, and damage scaled by the local user's companion multiplier. The bot then queues the
 * grenade. The ability ends after the "GrenadeThrown" animator event plus the configured exit
 * time, and Last also reports the bot's action as completed.
 */
using System;
using Assets.Scripts.Common;
using GamePlay;
using ServerData;
using UnityEngine;

namespace Network.Client.AllyAbilities
{
    public class GrenadesAllyAbility : AttackingAllyAbility
    {
        public GrenadesAllyAbility(object context, Item.Companion companionInfo, AI.Bot bot, System.Action callback)
            : base(context, companionInfo, bot, callback) { }

        protected override string AnimatorEvent => "GrenadeThrown";
        
        protected override float ExitTime => Companion.AbilityTypeAsGrenades().ExitTime;

        protected override void Attack(AI.Bot ally)
        {
            base.Attack(ally);
            
            PrepareGrenade(ally);
        }

        protected override void Last(AI.Bot bot)
        {
            base.Last(bot);
            bot.OnActionCompleted();
        }

        private void PrepareGrenade(AI.Bot bot)
        {
            var granadeInfo = Companion.AbilityTypeAsGrenades();
            // Without a target, no grenade is queued and the PrepareFinish trigger is not set.
            if (!HasTarget)
            {
                return;
            }
                        
            var storage = Storage.GetStorage();
            var point = Consumable.Grenade.RaycastInTerrain(TargetTransform.position, storage.FightSettings);
                        
            // The angle is uniform over a full circle and the distance is uniform from 0 up to
            // Scattering. For example, a Scattering of 4 and a random value of 0.5 shift the point
            // 2 units. The vertical offset stays 0.
            var angle = UnityEngine.Random.value * Mathf.PI * 2f;
            var shift = UnityEngine.Random.value * granadeInfo.Scattering;
            var extraShift = new Vector3(shift * Mathf.Sin(angle), 0f, shift * Mathf.Cos(angle));
            point += extraShift;
                        
            var userInfo = ServerSide.UserInfo.GetUserInfo();
            var damageMult = userInfo.Companion.GetDamageMult();
            // For example, a Damage of 100 with a multiplier of 1.25 rounds to 125.
            var damage = Mathf.RoundToInt(granadeInfo.Damage * damageMult);

            // The object initializer adds the flight time, the damage-over-time duration and
            // period, and the damage type code, and marks the grenade as coming from an ability.
            var grenadeData = new GrenadeData(-1, point, damage, 0, granadeInfo.Height, granadeInfo.GrenadeTimer, granadeInfo.Height, granadeInfo.Radius,
                GrenadeHit.OriginE.Companion, GrenadeHit.MethodE.Ability, false, granadeInfo.Prefab, 0, GrenadeData.SourceE.Consumable)
            {
                FlightDuration = granadeInfo.GrenadeFlyTime,
                DamageDuration = granadeInfo.DamageDuration,
                DamagePeriod = granadeInfo.DamagePeriod,
                Type = Consumable.Grenade.AsDamageType(storage, granadeInfo.DamageType).GetDamageTypeCode(),
                ByAbility = true
            };
            
            bot.EnqueueGrenade(grenadeData);

            // The trigger follows the enqueue, so the animation only finishes preparing once a
            // grenade is queued.
            bot.CurrentUnit.SetAnimatorTrigger("PrepareFinish");
        }
    }
}
