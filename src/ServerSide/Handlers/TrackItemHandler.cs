/*
 * Marks one weapon as tracked locally. Every weapon's IsTracked is set to false, then the weapon
 * matching the command's item id is set to true and its id is published as the tracking event. The
 * callbacks are then replaced with a no-op and a logger.
 */
using System.Collections.Generic;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.TechnologiesList;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide.Handlers
{
  public class TrackItemHandler : BaseHandler
  {
    public override bool Handle( CommandBase command, HashSet<string> updateKeys = null )
    {
      var trackItem = command as TrackItemCommand;
      if( trackItem == null )
      {
        Debug.LogError("Wrong command type");
        return false;
      }

      var userInfo = UserInfo.GetUserInfo();
      // Clearing every weapon first leaves at most one weapon tracked after the call.
      foreach( var weapon in userInfo.AllWeapons )
      {
        weapon.Data.IsTracked.OnNext( false );
      }

      var weaponInfo = userInfo.AllWeapons.Find( weapon => weapon.Id == trackItem.ItemId );
      weaponInfo.Data.IsTracked.OnNext( true );

      CommandsStreams.Main.OnNext( TrackingUtils.EVENT_TRACKING_ITEM_SET, weaponInfo.Id );

      command.OnSuccess = delegate(Dictionary<string, object> data){};
      command.OnError = Debug.LogError;

      return true;
    }
  }
}
