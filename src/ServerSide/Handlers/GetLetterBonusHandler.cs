/*
 * Claims the bonuses attached to one of the user's letters: it finds the letter by id, grants its
 * bonuses if it has any, marks them as given, and deletes the letter when it is flagged for
 * deletion after reading.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace ServerSide.Handlers
{
  public class GetLetterBonusHandler : BaseHandler
  {
    public override bool Handle(CommandBase command, HashSet<string> updateKeys)
    {
      var getLetterBonusCommand = command as GetLetterBonusCommand;
      if (getLetterBonusCommand == null)
      {
        command.OnError("Mismatch command type");
        return false;
      }

      var userInfo = UserInfo.GetUserInfo();
      var letter = userInfo.Letters.Find(l => l.Id == getLetterBonusCommand.LetterId);
      if (letter == null)
      {
        // These two error exits report through OnError but leave the callbacks attached.
        command.OnError(Utils.F("Letter with id: {0} not found", getLetterBonusCommand.LetterId));
        return false;
      }

      // A letter with no bonuses is neither marked nor removed, yet the command still reports
      // success.
      if (letter.Bonuses.Count > 0)
      {
        GiveBonusIfNeeded(userInfo, letter.Bonuses, updateKeys);
        letter.IsBonusGiven.OnNext(true);
        if (letter.DeleteAfterReading)
        {
          userInfo.Letters.Remove(letter);
        }
      }

      command.OnSuccess(new Dictionary<string, object>());
      RemoveCommandCallbacks(command);
      return true;
    }

    private void RemoveCommandCallbacks(CommandBase command)
    {
      command.OnSuccess = _ => { };
      command.OnError = Debug.LogError;
    }
  }
}
