/*
 * Keeps the set of dialog ids the player has completed. UpdateData only adds ids taken from the
 * keys of the server's "dialogs" table and never removes any, so ids persist across updates.
 * SetComptetedDialog adds one id locally and publishes EVENT_COMPLETED with that id on the main
 * command stream, and IsCompleted is a set lookup.
 */
using System;
using System.Collections.Generic;
using Yarx.Subjects;
using Assets.Scripts.Common;
using ServerSide;


namespace ServerSide
{
  public class CompletedDialogs
  {
    public const string EVENT_COMPLETED = "CompletedDialogs.eventCompleted";

    #region Server data
    private const string DIALOG_KEY = "dialogs";
    #endregion Server data

    #region Client data
    private readonly HashSet<int> _completedDialogs = new HashSet<int>();
    #endregion Client data


    #region Update data from server

    public void UpdateData(Dictionary<string, object> data)
    {
      if (data.ContainsKey(DIALOG_KEY))
      {
        var completedDialogsData = JsonUtils.JsonGetHashtable(DIALOG_KEY, data);
        foreach (var completedDialogData in completedDialogsData)
        {
          // Only the table's keys are read; each value is ignored, and adding an id already in the
          // set changes nothing.
          var dialogId = Utils.ConvertToInt(completedDialogData.Key);
          _completedDialogs.Add(dialogId);
        }
      }
    }

    #endregion

    public void SetComptetedDialog(int dialogId)
    {
      _completedDialogs.Add(dialogId);
      CommandsStreams.Main.OnNext(EVENT_COMPLETED, dialogId);
    }

    public bool IsCompleted(int dialogId)
    {
      return _completedDialogs.Contains(dialogId);
    }

  }
}
