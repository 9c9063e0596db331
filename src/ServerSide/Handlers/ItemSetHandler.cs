/*
 * Equips a storage item into the user's matching slot: companions and armor set their id streams,
 * and any other item goes into the consumable slot picked from its consumable type. Success is
 * reported and the callbacks are reset even when the 'slots' update is skipped.
 */
using System.Collections.Generic;
using ServerData;
using ServerSide.Commands;
using UnityEngine;

namespace ServerSide.Handlers
{
  public class ItemSetHandler : BaseHandler
  {
    public override bool Handle(CommandBase command, HashSet<string> updateKeys)
    {
      var result = false;
      var itemSetCommand = command as ItemSetCommand;

      if (itemSetCommand != null)
      {
        var item = Storage.GetStorage().Items[itemSetCommand.ItemId];
        var userInfo = UserInfo.GetUserInfo();
        if (ShouldUpdate("slots", updateKeys))
        {
          // The checks run companion first, then armor; any other item is treated as a consumable.
          if (item.IsCompanion())
            userInfo.CompanionId.OnNext(item.Id);
          else if (item.IsArmor())
            userInfo.ArmorId.OnNext(item.Id);
          else
            userInfo.Consumables[(int) ConsumableTypeExt.GetSlot(item.ConsumableType)] = item;
        }

        itemSetCommand.OnSuccess(new Dictionary<string, object>());
        result = true;
        itemSetCommand.OnSuccess = data => { };
        itemSetCommand.OnError = Debug.LogError;
      }
      else
      {
        Debug.Log("Missmatch command type");
      }

      return result;
    }
  }
}
