/*
 * Shows the premium daily bonus: it gathers the money entries from the storage bonus list, opens
 * the resource popup with them if there are any, and then reports success and resets the
 * callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using ServerData;
using ServerSide.Commands;

namespace ServerSide.Handlers
{
  public class PremiumDailyBonusGetHandler : BaseHandler
  {
    public override bool Handle(CommandBase command, HashSet<string> updateKeys)
    {
      var premiumDailyBonusGetCommand = command as PremiumDailyBonusGetCommand;
      if (premiumDailyBonusGetCommand == null)
      {
        Debug.Log("Mismatch command type");
        return false;
      }

      var bonusList = Storage.GetStorage().PremiumSettings.DailyBonus;
      var moneyList = new List<ServerData.Money.MoneyStruct>();
      // Only bonuses whose data is money are collected; other bonus kinds are skipped.
      foreach (var bonus in bonusList)
      {
        if (bonus.DataIsMoney())
        {
          moneyList.Add(bonus.DataAsMoney().Data);
        }
      }

      if (moneyList.Count > 0)
      {
        // An empty list skips the popup, but success is still reported.
        UIManager.OpenScreen(ScreenType.GetResourcePopup, moneyList, false);
      }

      premiumDailyBonusGetCommand.OnSuccess(new Dictionary<string, object>());
      RemoveCommandCallbacks(command);
      return true;
    }

    private void RemoveCommandCallbacks(CommandBase command)
    {
      command.OnSuccess = data => { };
      command.OnError = Debug.LogError;
    }
  }
}
