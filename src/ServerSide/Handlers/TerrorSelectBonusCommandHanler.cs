/*
 * Credits the command's MoneyCount to the current user when present. A wrong command type or
 * missing user info returns false without logging, and updateKeys is not consulted.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide.Commands;

namespace ServerSide.Handlers
{
    public class TerrorSelectBonusCommandHanler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
        {
            var terrorSelectBonusCommand = command as TerrorSelectBonusCommand;

            if (terrorSelectBonusCommand == null)
            {
                return false;
            }

            var userInfo = UserInfo.GetUserInfo();

            if(userInfo == null)
            {
                return false;
            }
            if(terrorSelectBonusCommand.MoneyCount != null)
                userInfo.AddMoney(terrorSelectBonusCommand.MoneyCount);

            return true;
        }
    }
}
