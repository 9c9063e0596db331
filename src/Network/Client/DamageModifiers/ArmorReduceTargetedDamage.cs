/*
 * Reduces damage that bots of a given fraction deal to the target, using a targeted skill on the
 * target's armor. If the target, armor, damage type, attacker, fraction or skill is missing, the
 * damage is left unchanged.
 */
using GamePlay;
using ServerData;
using UnityEngine;

namespace Network.Client.DamageModifiers
{
    public class ArmorReduceTargetedDamage : IDamageModifier
    {
        private Storage _storage;
        private Player _target;
        
        public void Initialize(Player target, Game game, Storage storage)
        {
            _target = target;
            _storage = storage;
        }

        public void Modify(HpData hpData, Player owner, ref bool shouldHideBlockLabel)
        {
            var damageType = hpData.DamageInfo.Code.GetDamageType(_storage);
            if (_target == null || _target.Armor == null || damageType == null || owner == null)
            {
                return;
            }

            var bot = owner.AsBot();
            // Attackers that are not bots, and bots without a fraction, are skipped.
            if (bot?.StorageUnit.Fraction == null)
            {
                return;
            }

            var skill = _target.Armor.GetTargetedSkill("DAMAGE_REDUCTION_BY_FRACTION_UNITS", bot.StorageUnit.Fraction.Id);
            if (skill == null)
            {
                return;
            }

            // The skill value is a percentage. For example, a value of 25 gives 0.75, so 100
            // damage becomes 75.
            var modifier = 1f - skill.Value / 100f;
            hpData.UpdateDamage(Mathf.RoundToInt(hpData.Damage * modifier));
        }

        public void Dispose() { }
    }
}
