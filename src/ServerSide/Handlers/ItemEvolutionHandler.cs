/*
 * Handles an item evolution locally. PermormCommonChecks validates the command and fills the
 * shared fields, then UpdateItem evolves the item info and announces it. Each failed check reports
 * an error code through OnError and resets the callbacks, while a wrong command type only logs and
 * returns false. The fields carry state from the checks to UpdateItem, so the checks must run
 * first on every call.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Facebook.Unity;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile;
using UnityEngine;

namespace ServerSide.Handlers
{
  public class ItemEvolutionHandler : BaseHandler
  {
    private const string ERROR_INVALID_ITEM_ID      = "ERROR_ITEM_EVO_INVALID_ITEM_ID";
    private const string ERROR_ITEM_INFO_NOT_EXISTS = "ERROR_ERROR_ITEM_INFO_NOT_EXISTS ";
    private const string ERROR_INVALID_SKILL_ID     = "ERROR_ITEM_EVO_INVALID_SKILL_ID";
    
    private ItemEvolutionCommand _command;
    private Item _item;
    private IItemInfo _itemInfo;

    private SkillsUpgradesData _skillsUpgrades;

    public override bool Handle( CommandBase command, HashSet<string> updateKeys = null )
    {
      if ( !PermormCommonChecks( command ) ) return false;

      UpdateItem(updateKeys);

      _command.OnSuccess(new Dictionary<string, object>());
      RemoveCommandCallbacks(command);

      return true;
    }

    private bool PermormCommonChecks( CommandBase command )
    {
      _command = command as ItemEvolutionCommand;
      if ( _command == null )
      {
        Debug.Log( "Mismatch command type" );
        return false;
      }

      _item = Storage.GetStorage().Items.GetValueAlways( _command.ItemId );
      if ( _item == null ) {
        _command.OnError( ERROR_INVALID_ITEM_ID );
        RemoveCommandCallbacks( command );
        return false;
      }

      _itemInfo = _item.GetItemInfo();
      if ( _itemInfo == null ) {
        _command.OnError( ERROR_ITEM_INFO_NOT_EXISTS );
        RemoveCommandCallbacks( command );
        return false;
      }

      _skillsUpgrades = _itemInfo?.GetSkillsUpgradesData().CurrentValue;
      if ( _skillsUpgrades == null ) {
        _command.OnError( ERROR_INVALID_SKILL_ID );
        RemoveCommandCallbacks( command );
        return false;
      }

      return true;
    }

    private void UpdateItem(HashSet<string> updateKeys)
    {
      // Evolution runs only when ShouldUpdate allows the items key; Handle reports success to the
      // command either way.
      if ( ShouldUpdate( "items", updateKeys ) ) {
        if ( _itemInfo.Evolve() ) {
          CommandsStreams.Main.OnNext( "Item.EventItemEvolved", _itemInfo );
        } else {
          Utils.LogEr("Error during evolve prediction");
        }
      }
    }

    void RemoveCommandCallbacks( CommandBase itemSkillUpgradeCommand )
    {
      // After a result is delivered, OnSuccess becomes a no-op and OnError only logs, so a second
      // delivery does not reach the original caller.
      itemSkillUpgradeCommand.OnSuccess = delegate {};
      itemSkillUpgradeCommand.OnError = Debug.LogError;
    }
  }
}
