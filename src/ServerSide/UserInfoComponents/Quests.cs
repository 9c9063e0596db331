/*
 * Keeps the list of the player's active quests in step with the server. Update reads the daily
 * reset time, updates known quests in place, creates entries for new ids that Storage defines, and
 * removes the ones the payload no longer lists, then signals the change on the main command
 * stream.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Yarx.Subjects;
using ServerData;

namespace ServerSide.UserInfoComponents
{
	public class Quests
	{
		public const string QUESTS_KEY = "quests";
		public const string QUEST_DAILY_TIME_KEY = "questDailyTime";

		public const string EVENT_QUESTS_UPDATED = "Quests.EventQuestsUpdated";

		public readonly ReactiveList<QuestInfo> QuestInfos = new ReactiveList<QuestInfo>();
		public DateTime DailyTime { get; private set; }

		public void Update(Storage storage, Dictionary<string, object> data, bool onlyAdd = false)
		{
			// Only a positive value replaces DailyTime, so an absent key keeps the previous value.
			var questDailyTime = JsonUtils.JsonGetIntAlways(QUEST_DAILY_TIME_KEY, data);
			if (questDailyTime > 0)
				DailyTime = Utils.CreateFromUnixTime(questDailyTime);

			if (!data.ContainsKey(QUESTS_KEY))
				return;

			// With onlyAdd the removal list starts empty, so a partial payload can add or update
			// quests without dropping the others.
			var oldQuestInfos = onlyAdd ? new List<QuestInfo>() : QuestInfos.ToList();

			var questsData = JsonUtils.JsonGetHashtable(QUESTS_KEY, data);
			foreach (var pair in questsData)
			{
				var questId = Utils.ConvertToInt(pair.Key);
				var questData = JsonUtils.CastToDictonary(pair.Value);
				var questInfo = QuestInfos.Find(q => q.Id == questId);
				if (questInfo != null)
				{
					oldQuestInfos.Remove(questInfo);
					questInfo.UpdateData(questData);
				}
				else
				{
					var quest = storage.Quests.GetValueAlways(questId);
					// Quest ids unknown to Storage are skipped, not created.
					if (quest == null)
						continue;

					QuestInfos.Add(new QuestInfo(quest, questData));
				}
			}

			// Whatever remains was not in the payload and is removed.
			oldQuestInfos.ForEach(info =>
			{
				QuestInfos.Remove(info);
			});
		
			// Not raised when the payload has no quests key, even if DailyTime changed.
			CommandsStreams.Main.OnNext(EVENT_QUESTS_UPDATED);
		}

		public bool HasCompletedQuest()
		{
			return (QuestInfos.Find (info => info.Status.CurrentValue == QuestInfoBase.StatusType.Completed) != null);
		}
	}
}
