/*
 * Lets a PvP bot switch to its other weapon when the weapon it holds cannot reach the opponent
 * that matters but the longer of its two weapons can. IsAvailable compares the ranges of the
 * current weapon and of the first other weapon in the unit's list with one distance. That distance
 * is to the nearest priority target, or to the nearest ordinary opponent when no priority target
 * exists. BeginInvoke then performs the swap in a single step, and the description component hands
 * out its serialized action instance.
 */
using System;
using Network.Client;
using GamePlay;
using JetBrains.Annotations;
using UnityEngine;

namespace Network.AI.PVP
{
    /// <summary>
    /// Бот берёт дальнобойное оружие, если текущим оружием до ближайшего противника не достать, а другим можно.
    /// </summary>
    [Serializable]
    public class TakeLongRangeWeaponAction : ActionBase
    {
        public override bool IsAvailable(Bot bot)
        {
            if (!base.IsAvailable(bot) || bot.CurrentUnit == null)
            {
                return false;
            }

            var currentWeapon = bot.CurrentUnit.CurrentWeapon;
            // Only the first weapon that differs from the current one is considered; a unit with a
            // single weapon gets null here and the action is unavailable.
            var weapon = bot.CurrentUnit.Weapons.Find(item => item != currentWeapon);
            if (currentWeapon == null || weapon == null)
            {
                return false;
            }

            float currentWeaponRange = GetWeaponRange(bot.CurrentUnit.CurrentWeapon);
            float nextWeaponRange = GetWeaponRange(bot.CurrentUnit.Weapons.Find(item => item != bot.CurrentUnit.CurrentWeapon));
            float maxWeaponDistance = Mathf.Max(currentWeaponRange, nextWeaponRange);
            var botPosition = bot.CurrentUnit.transform.position;
            var opponents = bot.GetOpponents(false);

            bool isPriorityAvailable = false;
            float nearestPriorityDistance = float.MaxValue, nearestDistance = float.MaxValue;
            foreach (var opponent in opponents)
            {
                var distanceToOpponent = Vector3.Distance(opponent.CurrentUnit.transform.position, botPosition);                
                if (opponent.IsPriorityTarget)
                {
                    isPriorityAvailable = true;
                    if (nearestPriorityDistance > distanceToOpponent)
                    {
                        nearestPriorityDistance = distanceToOpponent;
                    }
                }
                else if (nearestDistance > distanceToOpponent)
                {
                    nearestDistance = distanceToOpponent;

                }                
            }

            // The nearest opponent that decides: the nearest priority target when one exists,
            // otherwise the nearest ordinary opponent.
            float nearestOpponentDistance = isPriorityAvailable ? nearestPriorityDistance : nearestDistance;

            // With no opponents both distances stay at float.MaxValue, so this returns false for
            // any finite range.
            if (maxWeaponDistance < nearestOpponentDistance)
            {
                return false;
            }

            // Switch only when the current weapon falls short. Example: current range 10, other
            // range 30, nearest priority target at 20: 30 >= 20 passes the check above, and 10 <
            // 20 gives true.
            return isPriorityAvailable ? currentWeaponRange < nearestPriorityDistance 
                : currentWeaponRange < nearestDistance;
        }

        public override float BeginInvoke(Bot bot)
        {
            // Returns a zero duration, so the swap happens in a single step.
            bot.ChangeWeaponImpl();
            return 0f;
        }

        private float GetWeaponRange(WeaponView weapon)
        {
            return weapon == null ? 0f : weapon.GetMaxDistance();
        }
    }

    [AddComponentMenu("AI/Pvp/Take Long Range Weapon Action")]
    public class TakeLongRangeWeaponActionDescription : ActionDescription
    {
        public TakeLongRangeWeaponAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
