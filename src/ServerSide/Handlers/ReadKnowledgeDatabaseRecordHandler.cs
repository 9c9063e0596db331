/*
 * Marks a knowledge base record as read for the user and grants its bonus. The record is looked up
 * by RecordID in storage, and an unknown id is logged and returns false. Under the "knowledgeBase"
 * key, a record already read triggers OnError; otherwise a KnowledgeBaseItemInfo is added, the
 * bonus is granted if present and OnSuccess runs. Both callbacks are called with ?. so a null
 * callback is tolerated.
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
    public class ReadKnowledgeDatabaseRecordHandler : BaseHandler
    {
        private const string ERROR_MESSAGE = "Item with ID:{0} already read";

        public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
        {
            if (!(command is ReadKnowledgeDatabaseRecordCommand readKnowledgeDatabaseRecordCommand))
            {
                Debug.LogError("Command error");
                // The wrong-type and unknown-record exits leave the command's callbacks
                // unreplaced.
                return false;
            }
            
            Dictionary<int, KnowledgeBase> knowledgeBases = Storage.GetStorage().KnowledgeBases;
            
            if (!knowledgeBases.TryGetValue(readKnowledgeDatabaseRecordCommand.RecordID, out KnowledgeBase record))
            {
                Debug.LogError("No record found");
                return false;
            }
            
            bool handled = false;
            UserInfo userInfo = UserInfo.GetUserInfo();
            // With the key filtered out, nothing is recorded, no callback fires and the result is
            // false.
            if (ShouldUpdate("knowledgeBase", updateKeys))
            {
                // Read state is detected by matching the record Id against the user's existing
                // items, so each record can be added only once.
                if (userInfo.KnowledgeBaseItems.Any((item) => item.ID == record.Id))
                {
                    readKnowledgeDatabaseRecordCommand.OnError?.Invoke(Utils.F(
                        ERROR_MESSAGE, 
                        record.Id));
                }
                else
                {
                    userInfo.KnowledgeBaseItems.Add(new KnowledgeBaseItemInfo(record.Id, 0));
                    if (record.Bonus != null)
                    {
                        // The bonus is granted only for a new read, and updateKeys is passed
                        // along.
                        GiveBonusIfNeeded(userInfo, record.Bonus, updateKeys);
                    }

                    readKnowledgeDatabaseRecordCommand.OnSuccess?.Invoke(new Dictionary<string, object>());
                    handled = true;
                }
            }

            // Both callbacks are replaced whether the read succeeded or was a duplicate.
            readKnowledgeDatabaseRecordCommand.OnSuccess = _ => { };
            readKnowledgeDatabaseRecordCommand.OnError = Debug.LogError;

            return handled;
        }
    }
}
