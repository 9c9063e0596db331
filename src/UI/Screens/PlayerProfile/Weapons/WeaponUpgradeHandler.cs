/*
 * After the base action opens its screen, posts the select-weapon command for the first weapon in
 * the sorted list of weapons with an available bonus; an empty list selects nothing.
 */
using System.Linq;
using Assets.Scripts.ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.WeaponUpgrade;
using UIExtension.Controllers;

namespace UI.Screens.PlayerProfile.Weapons
{
    public class WeaponUpgradeHandler : OpenScreenOnClick
    {
        protected override void PerformClickAction()
        {
            base.PerformClickAction();
            var bonus = WeaponUtils.GetSortedWeaponsWithAvailableBonus();
            if (bonus.Count > 0)
            {
                CommandsStreams.Main.OnNext(WeaponIcon.EVENT_SELECT_WEAPON, bonus.First());
            }
        }
    }
}
