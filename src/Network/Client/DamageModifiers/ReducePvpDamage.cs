/*
 * Scales damage by the duel schedule's reduction modifier in PVP games only. Critical,
 * damage-over-time and grenade hits keep their full damage.
 */
using System.Collections.Generic;
using GamePlay;
using ServerData;
using UnityEngine;

namespace Network.Client.DamageModifiers
{
    public class ReducePvpDamage : IDamageModifier
    {
        private bool _isActive;
        private float _modifier = 1f;
        private Dictionary<string, float> _reduceValues = new Dictionary<string, float>();

        public void Initialize(Player target, Game game, Storage storage)
        {
            // Outside PVP the modifier stays inactive, and its multiplier stays at 1.
            if (game.Mode == GameMode.PVP)
            {
                _modifier = storage.DuelSchedule.ReduceDamageModifier;
                _isActive = true;
            }
        }

        public void Modify(HpData hpData, Player owner, ref bool shouldHideBlockLabel)
        {
            if (!_isActive || Skip(hpData))
            {
                return;
            }

            hpData.UpdateDamage(Mathf.RoundToInt(hpData.Damage * _modifier));
        }

        private bool Skip(HpData hpData)
        {
            // Any one of these flags leaves the damage unchanged.
            return hpData.IsCritical || hpData.IsDot || hpData.IsGrenade;
        }

        public void Dispose() { }
    }
}
