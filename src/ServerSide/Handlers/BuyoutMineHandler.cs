/*
 * Handles buying out an attacked mine: it finds the user's mine by id, clears its attacked flag,
 * shows its activation, charges the buyout price when money updates apply, and then reports
 * success and detaches the command's callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace ServerSide.Handlers
{
  public class BuyoutMineHandler : BaseHandler
  {
    public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
    {
      var buyoutMineCommand = command as BuyoutMineCommand;
      if (buyoutMineCommand == null)
      {
        Debug.LogError("Wrong command type");
        return false;
      }

      var userInfo = UserInfo.GetUserInfo();
      var mineId = buyoutMineCommand.MineId;
      // Logs the globe point id keys of all the user's mines, joined with commas, before the
      // lookup below.
      Utils.CLog(string.Join(", ",userInfo.Mines.UserPointByGlobePointId.Keys.Select(k=>k.ToString()).ToArray()));
      // The match is on the mine's own Id among the dictionary values, not on the globe point key.
      var mineInfo = userInfo.Mines.UserPointByGlobePointId.Values.FirstOrDefault(m => m.Id == mineId);
      mineInfo.AttackInformation.IsAttacked.OnNext(false);
      mineInfo.Visual.ShowActivation.OnNext(true);
      var newMoney = mineInfo.AttackInformation.BuyoutPrice;
      if (ShouldUpdate("money", updateKeys))
      {
        userInfo.SpendMoney(new UserInfo.MoneyCount(false, newMoney.MoneyType.Code.ToString(), newMoney.Money));
      }
      buyoutMineCommand.OnSuccess(new Dictionary<string, object>());
      RemoveCommandCallbacks(buyoutMineCommand);
      return true;
    }

    /// <summary>
    /// Swaps both callbacks for empty lambdas, so later calls on this command reach no listener.
    /// </summary>
    private void RemoveCommandCallbacks(CommandBase command)
    {
      command.OnSuccess = data => { };
      command.OnError = message => { };
    }
  }
}
