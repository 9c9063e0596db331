/*
 * Fills one weapon row on the assault screen with the weapon's title, damage and damage-type icon,
 * and shows its share of the terror's damage as "+N%".
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare.Assault
{
    public class TerrorAssaultStatsItem : MonoBehaviour
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _value;
        [SerializeField] private Image _icon;
        [SerializeField] private Text _percent;

        public void Init(string title, int value, Sprite icon, int percent)
        {
            _title.text = title;
            _value.text = value.ToString();
            _icon.sprite = icon;
            _percent.text = "+" + percent + "%";
        }
    }
}
