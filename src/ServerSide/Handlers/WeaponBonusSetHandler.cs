/*
 * Marks a bonus as received on the owned weapon whose item id matches the command. It then opens
 * the weapon experience popup with that bonus's skill and value. When no weapon matches, nothing
 * changes and it still returns true.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide.Commands;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;

namespace ServerSide.Handlers
{
    public class WeaponBonusSetHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
        {
            WeaponBonusSetCommand weaponBonusSetCommand = command as WeaponBonusSetCommand;

            if (weaponBonusSetCommand == null)
            {
                UnityEngine.Debug.LogError("Wrong command type");
                return false;
            }

            ReactiveList<UserInfoComponents.WeaponInfo> weaponInfos = UserInfo.GetUserInfo().AllWeapons;

            var weapon = weaponInfos.Find(_ => _.Item.Id == weaponBonusSetCommand.ItemId);
            if (weapon != null)
            {
                UserInfoComponents.WeaponInfo.WeaponData userWeaponBonus = weapon.Data;

                UnityBehavior<bool> weaponBonusState =
                    userWeaponBonus.WeaponBonusStatuses.GetWeaponBonusStatus(weaponBonusSetCommand.BonusIndex);

                weaponBonusState.OnNext(true);
                

                // BonusIndex is one-based for the Bonuses list, so index 1 reads Bonuses[0], while
                // GetWeaponBonusStatus receives the index unchanged.
                var bonus = weapon.ItemWeapon.Bonuses[weaponBonusSetCommand.BonusIndex - 1];

                // открытие всплывающего окошка которое говорит игроку о том, что он получил бонус
                var context = Utils.WrapToContext(bonus.Skill, bonus.Value);
                UIManager.OpenScreen(ScreenType.WeaponExperiencePopup, context);
            }

            return true;
        }
    }
}
