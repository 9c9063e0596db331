/*
 * Adds bought experience to the owned weapon whose item id matches the command; for example, 120
 * current plus 30 bought pushes 150 to WeaponExperience.
 */
using System.Collections.Generic;
using ServerSide.Commands;

namespace ServerSide.Handlers
{
    public class WeaponExpBuyHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
        {
            var expBuy = command as WeaponExpBuyCommand;
            if (expBuy == null)
            {
                UnityEngine.Debug.LogError("Wrong command type");
                return false;
            }

            var userInfo = UserInfo.GetUserInfo();
            var weapon = userInfo.AllWeapons.Find(someWeapon => someWeapon.Item.Id == expBuy.ItemId);
            weapon.Data.WeaponExperience.OnNext(weapon.Data.WeaponExperience.CurrentValue + expBuy.Experience);
            return true;
        }
    }
}
