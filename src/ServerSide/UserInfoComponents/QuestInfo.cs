/*
 * Models quests on the client. The base class keeps a quest's status and its named statistic
 * counters from server data. The derived class ties them to a quest definition from Storage to
 * compute progress across the quest's targets, and also tracks the quest's slot and reward.
 * UpdateData on the derived class runs the base update first so that progress is recomputed from
 * fresh statistics.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Yarx.Subjects;
using ServerData;
using ServerSide.Responces;

namespace ServerSide.UserInfoComponents
{
	public class QuestInfoBase
	{
		private const string STATISTICS_KEY = "statistics";
		private const string STATUS_KEY = "status";

		public enum StatusType
		{
            Inactive = 1,
            Active = 2,
            Completed = 3,
            Rewarded = 4
		}

		public readonly UnityBehavior<StatusType> Status;
		public readonly Dictionary<string, int> Statistics = new Dictionary<string, int>();

		public QuestInfoBase(Dictionary<string, object> data)
		{
			// A missing status reads as Inactive, the lowest value in the enum.
			Status = new UnityBehavior<StatusType>((StatusType)JsonUtils.JsonGetInt(STATUS_KEY, data, (int)StatusType.Inactive));
			UpdateStatistics(data);
		}

		/// <summary>
		/// Creates a quest with a given status and no statistics.
		/// </summary>
		public QuestInfoBase(StatusType status)
		{
			Status = new UnityBehavior<StatusType>(status);
		}

		public int GetStatisticValue(string statId)
		{
			return Statistics.GetValueAlways(statId, 0);
		}

		public virtual void UpdateData(Dictionary<string, object> data)
		{
			Status.OnNext((StatusType)JsonUtils.JsonGetInt(STATUS_KEY, data, (int)StatusType.Inactive));
			UpdateStatistics(data);
		}

		protected virtual void UpdateStatistics(Dictionary<string, object> data)
		{
			// Cleared first, so a payload without a statistics block leaves no counters and every
			// lookup returns 0.
			Statistics.Clear();

			if (!data.ContainsKey(STATISTICS_KEY))
				return;

			var statisticsData = JsonUtils.JsonGetDict(STATISTICS_KEY, data);
			foreach (var stat in statisticsData)
				Statistics[stat.Key] = stat.Value.CastToInt();
		}
	}


	public class QuestInfo : QuestInfoBase, IComparable<QuestInfo>
	{
		private const string REWARD_KEY = "reward";
		private const string SLOT_KEY = "slot";

		public readonly Quest StorageQuest;

		public readonly UnityBehavior<int> Slot;
		public readonly UnityBehavior<float> Progress;

		public BonusLogInfo Reward;

		public QuestInfo(Quest storageQuest, Dictionary<string, object> data)
			: base(data)
		{
			// Progress below reads StorageQuest, so it has to be set before GetProgressPercent
			// runs; base(data) has already filled Statistics by then.
			StorageQuest = storageQuest;

			Slot = new UnityBehavior<int>(JsonUtils.JsonGetInt(SLOT_KEY, data));
			Progress = new UnityBehavior<float>(GetProgressPercent());
			if (data.ContainsKey(REWARD_KEY))
				Reward = new BonusLogInfo(JsonUtils.JsonGetDict(REWARD_KEY, data));
		}

		public int Id { get { return StorageQuest.Id; } }

		public override void UpdateData(Dictionary<string, object> data)
		{
			base.UpdateData(data);

			Slot.OnNext(JsonUtils.JsonGetInt(SLOT_KEY, data));
			Progress.OnNext(GetProgressPercent());
			UpdateReward(data);
		}

		private void UpdateReward(Dictionary<string, object> data)
		{
			if (data.ContainsKey(REWARD_KEY))
				Reward = new BonusLogInfo(JsonUtils.JsonGetDict(REWARD_KEY, data));
		}

		private float GetProgressPercent()
		{
			if (StorageQuest.Targets.Count == 0)
				return 0;

			var totalIndex = 0f;
			foreach (var target in StorageQuest.Targets)
			{
				// A zero target is logged and skipped, but it still counts in the divisor, so it
				// pulls the average down.
				if (target.GetValue() == 0)
				{
					UnityEngine.Debug.LogError(Utils.F("Quest {0} target value is 0", Id));
					continue;
				}
				var statValue = GetStatisticValue(target.GetStatisticId());
				totalIndex += ((float)statValue) / target.GetValue();
			}

			// Average of stat over target per target. Example: targets 10 and 4 with stats 5 and 4
			// give (0.5 + 1) / 2 = 0.75. Values above a target are not capped.
			var result = totalIndex / StorageQuest.Targets.Count;
			return result;
		}

		/// <summary>
		/// Same average, but as if the first unfinished target in list order were one step further.
		/// Example: targets 10 and 4 with stats 10 and 2 give (1 + 3/4) / 2 = 0.875.
		/// </summary>
		public float GetNextProgressPercent()
		{
			if (StorageQuest.Targets.Count == 0)
				return 0;

			var haveUnfinished = false;
			var totalIndex = 0f;
			foreach (var target in StorageQuest.Targets)
			{
				if (target.GetValue() == 0)
					continue;

				var statValue = GetStatisticValue(target.GetStatisticId());
				var targetValue = target.GetValue();

				if (!haveUnfinished && (statValue < targetValue))
				{
					++statValue;
					haveUnfinished = true;
				}

				totalIndex += ((float)statValue) / targetValue;
			}

			var result = totalIndex / StorageQuest.Targets.Count;
			return result;
		}

		/// <summary>
		/// Sorts quests by slot number only.
		/// </summary>
		public int CompareTo(QuestInfo other)
		{
			return Slot.CurrentValue.CompareTo(other.Slot.CurrentValue);
		}

	}
}
