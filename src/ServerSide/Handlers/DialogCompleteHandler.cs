/*
 * Marks a dialog as completed for the user and grants its bonus only the first time; a repeat
 * completion changes nothing and still returns true.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using System.Collections.Generic;

namespace ServerSide.Handlers
{
  public class DialogCompleteHandler : BaseHandler
  {
    public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
    {
      var dialogCompleteCommand = command as DialogCompleteCommand;
      if (dialogCompleteCommand == null)
      {
        UnityEngine.Debug.LogError("Wrong command type");
        return false;
      }

      var storage = Storage.GetStorage();
      var dialog = storage.Dialogs.GetValue(dialogCompleteCommand.DialogId, string.Empty);
      var userInfo = UserInfo.GetUserInfo();

      // The completed check guards the bonus, so it is given at most once per completed-dialogs
      // record; neither path invokes a command callback.
      if (!userInfo.CompletedDialogs.IsCompleted(dialogCompleteCommand.DialogId))
      {
        userInfo.CompletedDialogs.SetComptetedDialog(dialogCompleteCommand.DialogId);
        GiveBonusIfNeeded(userInfo, dialog.Bonus, updateKeys);
      }

      return true;
    }
  }
}
