/*
 * Fills the barracks stat panel for a unit: current health and damage at its level, and, for units
 * below max upgrade, the gain the next level adds.
 */
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class BarrackUnitStats : MonoBehaviour
    {
        [SerializeField]
        private Text _totalHealth;
        
        [SerializeField]
        private Text _healthStep;
        
        [SerializeField]
        private Text _totalDamage;
        
        [SerializeField]
        private Text _damageStep;

        public void Initialize(BaseUnits unit)
        {
            if (unit == null)
            {
                return;
            }

            var level = unit.GetLevel().CurrentValue;
            
            // Health is the level modifier times the bot's base health, cut to an int; damage is
            // the modifier alone.
            var currentHealth = (int)(unit.GetModifier(unit, level, BaseUnits.Stats.Health) * unit.BotId.Health);
            var currentDamage = (int)unit.GetModifier(unit, level, BaseUnits.Stats.Dps);
            
            _totalDamage.text = currentDamage.ToString();
            
            _totalHealth.text = currentHealth.ToString();

            // At max upgrade, the step labels keep whatever they showed before.
            if (unit.IsMaxUpgraded())
            {
                return;
            }
            
            var nextHealth = (int)(unit.GetModifier(unit, level + 1, BaseUnits.Stats.Health) * unit.BotId.Health);
            var nextDamage = (int)unit.GetModifier(unit, level + 1, BaseUnits.Stats.Dps);

            // Steps are differences of the truncated values; for example, 120 next and 100 now
            // gives 20.
            _healthStep.text = (nextHealth - currentHealth).ToString();
            _damageStep.text = (nextDamage - currentDamage).ToString();
        }
    }
}
