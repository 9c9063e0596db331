/*
 * Fills the stat comparison with damage-per-second values for a weapon or a companion and sets the
 * three damage-type icons.
 */
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
    public class OfferDpsCompare : OfferStatCompare
    {
        [SerializeField] private Image _currentDamageTypeIcon;
        [SerializeField] private Image _offerDamageTypeIcon;
        [SerializeField] private Image _offerMaxDamageTypeIcon;

        public void InitWithWeapon(ServerSide.UserInfoComponents.WeaponInfo userWeapon,
            ServerSide.UserInfoComponents.WeaponInfo offerWeapon)
        {
            // A missing user weapon counts as zero DPS; in InitDps it also makes the current icon
            // show the offer's damage type.
            var userDps = userWeapon?.GetDps() ?? 0;
            var offerDps = offerWeapon.GetDps();
            var userItem = userWeapon?.ItemWeapon;
            InitDps(userDps, offerDps, offerWeapon.GetMaxDps(), offerWeapon.GetMaxLevel() + 1, userItem,
                offerWeapon.ItemWeapon.DamageType);
        }

        public void InitWithCompanion(ServerSide.UserInfoComponents.CompanionInfo userCompanion,
            ServerSide.UserInfoComponents.CompanionInfo offerCompanion)
        {
            // Companion values are rounded to one decimal, so 12.34 becomes 12.3. All four InitDps
            // arguments share type T, so these doubles make T double and the level is widened to
            // match.
            var userDps = userCompanion != null ? System.Math.Round(userCompanion.GetDps(), 1) : 0;
            var offerDps = System.Math.Round(offerCompanion.GetDps(), 1);
            var maxDps = System.Math.Round(offerCompanion.GetMaxDps(), 1);
            var damageType = offerCompanion.ItemCompanion.DamageType;
            // No user item is passed, so the current-value icon always shows the offered
            // companion's damage type.
            InitDps(userDps, offerDps, maxDps, offerCompanion.MaxLevel + 1, null, damageType);
        }

        private void InitDps<T>(T userDps, T offerDps, T maxDps, T maxLevel, Item.ItemWeapon userWeapon,
            DamageTypes damageType) where T : System.IComparable, System.IConvertible
        {
            Init(userDps, offerDps, maxDps, maxLevel);

            var offerDamage = damageType.LoadIconSprite();
            var currentDamage = userWeapon != null ? userWeapon.DamageType.LoadIconSprite() : offerDamage;
            _currentDamageTypeIcon.sprite = currentDamage;
            // The offer and max icons always match, since both come from the same offered item's
            // damage type.
            _offerMaxDamageTypeIcon.sprite = _offerDamageTypeIcon.sprite = offerDamage;
        }
    }
}
