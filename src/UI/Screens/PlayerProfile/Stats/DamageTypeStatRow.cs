/*
 * Fills one row of the damage type table with an icon and a title, then the general and armor
 * damage figures. Each figure is the rounded sum of the entry's short and long damage
 * coefficients, shown as a percent and colored by its range.
 */
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile.Stats
{
    public class DamageTypeStatRow : MonoBehaviour
    {
        [SerializeField] private Image _damageIcon;
        [SerializeField] private Text _title;
        [SerializeField] private Text _baseValue;
        [SerializeField] private Text _armoredValue;
       
        public void Init(DamageTypes type, PlayerStatsTab.ValueColors valueColors)
        {
            _damageIcon.sprite = type.LoadIconSprite();
            _title.text = type.Title;
            
            var baseValue = type.Settings.Find(choice => choice.BodyPart == BodyParts.general);
            // A missing general or armor entry leaves that text and its color as they were.
            if (baseValue != null)
            {
                // For example, coefficients 49.6 and 50.2 sum to 99.8, round to 100 and show as
                // 100% in the hundred color.
                var sum = Mathf.RoundToInt(baseValue.ShortDamageCoef + baseValue.LongDamageCoef);
                _baseValue.text = sum + "%";
                _baseValue.color = GetColor(sum, valueColors);
            }
            
            var armoredValue = type.Settings.Find(choice => choice.BodyPart == BodyParts.armor);
            if (armoredValue != null)
            {
                var sum = Mathf.RoundToInt(armoredValue.ShortDamageCoef + armoredValue.LongDamageCoef);
                _armoredValue.text = sum + "%";
                _armoredValue.color = GetColor(sum, valueColors);
            }
        }

        private Color GetColor(int value, PlayerStatsTab.ValueColors colors)
        {
            if (value == 0)
            {
                return colors.ZeroColor;
            }

            if (value > 0 && value < 100)
            {
                return colors.From1To99Color;
            }

            if (value == 100)
            {
                return colors.HundredColor;
            }

            // Every other value, including those above 100 and any negative value, takes this
            // color.
            return colors.MoreThanHundredColor;
        }
    }
}
