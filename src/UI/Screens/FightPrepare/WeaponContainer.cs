/*
 * Fills the fight-prepare weapon panel for a fraction. It shows the fraction's name and icon, then
 * picks two weapon kinds from its recommendations and passes each kind to a weapon list and a kind
 * view. WeaponKindView fills hint, title and icon from the storage entry whose type matches the
 * kind. WeaponRecommendation separately picks the user's best owned weapon of a kind.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Tools;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare
{
    public class WeaponContainer : MonoBehaviour
    {
        [SerializeField]
        private FightPrepareWeaponList _firstWeapon;
        [SerializeField]
        private WeaponKindView _firstWeaponKind;
        [SerializeField]
        private FightPrepareWeaponList _secondWeapon;
        [SerializeField]
        private WeaponKindView _secondWeaponKind;
        [SerializeField]
        private FractionView _fraction;

        public void Initialize(Storage storage, Fractions fraction)
        {
            _fraction.Name.text = fraction.GenitiveName;
            _fraction.Icon.sprite = AtlasManager.Load(fraction.Icon);

            // The first slot uses recommendation 0 or falls back to submachine gun, and the second
            // uses recommendation 1 or falls back to shotgun. A fraction with one recommendation
            // gets its own kind plus shotgun; one with none gets submachine gun and shotgun.
            var firstType = fraction.WeaponRecomendation.Count > 0 ? fraction.WeaponRecomendation[0].WeaponKind : WeaponKinds.submachine_gun;
            _firstWeapon.Initialize(firstType);
            _firstWeaponKind.Initialize(storage, firstType);

            var secondType = fraction.WeaponRecomendation.Count > 1 ? fraction.WeaponRecomendation[1].WeaponKind : WeaponKinds.shot_gun;
            _secondWeapon.Initialize(secondType);
            _secondWeaponKind.Initialize(storage, secondType);
        }

        [Serializable]
        public class FractionView
        {
            public Text Name;
            public Image Icon;
        }
    }

    public static class WeaponRecommendation
    {
        public static ServerSide.UserInfoComponents.WeaponInfo GetBestWeapon(WeaponKinds kind)
        {
            // Among all the user's weapons of the kind, the highest DPS wins and ties go to the
            // higher class order. If the user owns no weapon of that kind, the default value is
            // returned.
            var starPower = ServerSide.UserInfo.GetUserInfo().AllWeapons
                .Where(w=>w.ItemWeapon.Kind.Type == kind)
                .OrderByDescending(info => info.GetDps())
                .ThenByDescending(info => info.ItemWeapon.Class.Order)
                .FirstOrDefault();
            return starPower;
        }
    }
}

public class WeaponKindView : MonoBehaviour
{

    [SerializeField]
    private Text _hint;
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private Text _kind;

    public void Initialize(Storage storage, WeaponKinds kind)
    {
        var weaponType = storage.WeaponTypes.FindValue(weapon => weapon.Type == kind);

        _hint.text = weaponType.Hint;
        _kind.text = weaponType.Title;
        _icon.sprite = AtlasManager.Load(weaponType.Icon);
    }
}
