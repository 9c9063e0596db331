/*
 * Fills the weapon info popup from an Item in the context. It shows the title and a grade icon
 * from the weapon type's class. It builds a WeaponInfo from the item and a newly created
 * WeaponData, and writes each computed stat (DPS, accuracy, clip size, fire rate, reload time,
 * crit chance) as a rounded whole number. The level is always shown as 1 out of the class's
 * LevelMax.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.InfoPopup
{
    [UiScreen(Type = ScreenType.WeaponInfoPopup)]
    public class WeaponInfoView : BaseInfoPopupView
    {
        [SerializeField] private Image _damageIcon;

        [SerializeField] private Image _grade;

        [SerializeField] private Text _dps;

        [SerializeField] private Text _accuracy;

        [SerializeField] private Text _clipSize;

        [SerializeField] private Text _fireRate;

        [SerializeField] private Text _reloadTime;

        [SerializeField] private Text _crit;

        [SerializeField] private Text _level;


        private Item _item;


        public override void InitWithContext(object context)
        {
            _item = context.GetFromContext<Item>();

            _title.text = _item.Title;
            _grade.sprite = _item.TypeAsWeapon().Class.LoadIconSprite();

            WeaponInfo weaponInfo = WeaponInfo.Create(_item, new WeaponInfo.WeaponData());

            Sprite damageTypeSprite = weaponInfo.ItemWeapon.DamageType.LoadIconSprite();
            // The damage-type icon changes only when a sprite loads. Otherwise the image keeps the
            // sprite it already had.
            if (damageTypeSprite != null)
            {
                _damageIcon.sprite = damageTypeSprite;
            }
            _dps.text = GetText(weaponInfo.GetDps());
            _accuracy.text = GetText(weaponInfo.GetAccuracy());
            _clipSize.text = GetText(weaponInfo.GetAmmo());
            _fireRate.text = GetText(weaponInfo.GetFireRate());
            _reloadTime.text = GetText(weaponInfo.GetReloadTime());
            _crit.text = GetText(weaponInfo.GetCritChancePercent());
            // For example, a class with LevelMax 10 shows "1/10".
            _level.text = $"1/{_item.TypeAsWeapon().Class.LevelMax}";
        }

        /// <summary>
        /// Mathf.RoundToInt returns the even number for halves, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private string GetText(float value)
        {
            return Mathf.RoundToInt(value).ToString();
        }
    }
}
