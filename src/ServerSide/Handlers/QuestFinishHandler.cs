/*
 * Claims the reward of a completed quest. Handle finds the quest by id among the user's quests and
 * requires the Completed status. When the "quests" key allows, it marks the quest Rewarded and
 * publishes "Quests.EventQuestsUpdated" on the main command stream. It then builds a copy of the
 * reward, grants it through GiveBonusIfNeeded and opens a resource popup for each money entry.
 * Every exit after the type check goes through RemoveCommandCallbacks.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace ServerSide.Handlers
{
    public class QuestFinishHandler : BaseHandler
    {
        /// <summary>
        /// These two codes are the only error strings this handler passes to OnError.
        /// </summary>
        public const string ERROR_INVALID_QUEST_ID = "QUEST_FINISH_ERROR_INVALID_QUEST_ID";
        public const string ERROR_INVALID_QUEST_STATUS = "QUEST_FINISH_ERROR_INVALID_QUEST_STATUS";

        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            QuestFinishCommand questFinishCommand = command as QuestFinishCommand;

            if (questFinishCommand == null)
            {
                Debug.Log("Missmatch command type");
                return false;
            }

            UserInfo userInfo = UserInfo.GetUserInfo();
            
            // Находим квест в списке
            QuestInfo questInfo = userInfo.Quests.QuestInfos.Find(info => info.Id == questFinishCommand.QuestId);

            // A quest id the user does not have fails here before any state changes.
            if (questInfo == null)
            {
                // Если указанный квест не пренадлежит игроку, вызываем обработчик ошибки
                questFinishCommand.OnError(ERROR_INVALID_QUEST_ID);
                RemoveCommandCallbacks(command);
                return false;
            }
            
            // Any status other than Completed is rejected, so once a claim has set Rewarded, a
            // repeated command fails here.
            if (questInfo.Status.CurrentValue != QuestInfoBase.StatusType.Completed)
            {
                // Если квест не выполнен, вызываем обработчик ошибки
                questFinishCommand.OnError(ERROR_INVALID_QUEST_STATUS);
                RemoveCommandCallbacks(command);
                return false;
            }
            
            
            if (ShouldUpdate("quests", updateKeys))
            {
                // Меняем статус на "Получил награду" и оповещаем об обновлении квестов
                questInfo.Status.OnNext(QuestInfoBase.StatusType.Rewarded);
                // The update event is published before the reward is granted.
                CommandsStreams.Main.OnNext("Quests.EventQuestsUpdated");
            }

            // The reward is built from a copy of the quest's reward, not from the quest's own
            // object.
            BonusLogInfo reward = GetReward(questInfo);
            // updateKeys is passed on, so the bonus is granted under the same filter as this
            // command.
            GiveBonusIfNeeded(userInfo, reward, updateKeys);
            
            // The popups open regardless of updateKeys, even when nothing was actually granted.
            ShowMoneyRewardPopup(reward);

            questFinishCommand.OnSuccess(new Dictionary<string, object>());

            RemoveCommandCallbacks(command);
            
            return true;
        }

        /// <summary>
        /// Opens one GetResourcePopup per BonusMoneyInfo entry, built from storage, the money
        /// type's code and Value. Non-money entries are skipped, so a reward with two money entries
        /// opens two popups.
        /// </summary>
        private static void ShowMoneyRewardPopup(BonusLogInfo bonus)
        {
            foreach (var item in bonus.Items)
            {
                if (item is BonusMoneyInfo)
                {
                    var moneyRewardItem = (BonusMoneyInfo) item;
                    var gift = new ServerData.Money.MoneyStruct(
                        Storage.GetStorage(),
                        moneyRewardItem.MoneyType.Code,
                        moneyRewardItem.Value);
                    var context = Assets.Scripts.Common.Utils.WrapToContext(gift);
                    UIManager.OpenScreen(ScreenType.GetResourcePopup, context, false);
                }
            }
        }

        //Создает копию бонуса, если бонус содержит деньги, в копии проставляется количество денег без учета ограничения по вместимости склада
        private static BonusLogInfo GetReward(QuestInfo questInfo)
        {
            // Only money entries become new objects; every other entry is the same instance found
            // in questInfo.Reward.
            var bonusLogItems = new List<BonusLogItem>();
            foreach (var bonusLogItem in questInfo.Reward.Items)
            {
                var moneyItem = bonusLogItem as BonusMoneyInfo;
                if (moneyItem != null)
                {
                    var bonusMoneyInfo = new BonusMoneyInfo(
                        moneyItem.MoneyType, 
                        moneyItem.Value, 
                        moneyItem.UnconstrainedValue);
                    bonusLogItems.Add(bonusMoneyInfo);
                }
                else
                {
                    bonusLogItems.Add(bonusLogItem);
                }
            }
            return new BonusLogInfo(bonusLogItems);
        }

        /// <summary>
        /// Replaces OnSuccess with a no-op and sends OnError to Unity's error log.
        /// </summary>
        private void RemoveCommandCallbacks(CommandBase command)
        {
            // !!! Убираем обработчики !!!
            command.OnSuccess = data => { };
            command.OnError = UnityEngine.Debug.LogError;
        }
    }
}
