/*
 * Acknowledges a last-selected-weapon command by raising OnSuccess and then resetting the
 * callbacks; no user state is changed here, and other command types only log and return false.
 */
using System.Collections.Generic;
using ServerSide.Commands;
using UnityEngine;

namespace ServerSide.Handlers
{
  public class LastSelectedWeaponSetHandler : BaseHandler
  {
    public override bool Handle(CommandBase command, HashSet<string> updateKeys)
    {
      var result = false;
      var lastSelectedWeaponSetCommand = command as LastSelectedWeaponSetCommand;

      if (lastSelectedWeaponSetCommand != null)
      {
        lastSelectedWeaponSetCommand.OnSuccess(new Dictionary<string, object>());
        result = true;
        // After the reset, success calls do nothing and errors go to the Unity log.
        lastSelectedWeaponSetCommand.OnSuccess = data => { };
        lastSelectedWeaponSetCommand.OnError = Debug.LogError;
      }
      else
      {
        Debug.Log("Missmatch command type");
      }

      return result;
    }
  }
}
