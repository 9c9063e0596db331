/*
 * Holds player statistics parsed from server dictionaries. These are integer counters keyed by
 * statistic type and object id, fight statistics per id for terrors and missions, and psi capsule
 * levels and kill counts. UpdateStatistics is the entry point: it routes the "stats" subtree, the
 * two old-stats keys and the psi capsule data. Values are exposed as behaviors that can be fetched
 * before any data arrives and are updated in place later.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Common;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide
{
	public class UserStatistic
	{
		private const string STATS_KEY = "stats";
		private const string TERRORS_STATISTICS = "terror";
		private const string MISSIONS_STATISTICS = "mission";
		private const string OLD_LEAGUE_STATISTICS = "oldLeagueStats";
		public const string OLD_LEVEL_STATISTICS = "oldLevelStats";

		private readonly Dictionary<string, Dictionary<string, UnityBehavior<int>>> _statistics = new Dictionary<string, Dictionary<string, UnityBehavior<int>>>();
		private readonly Dictionary<int, UnityBehavior<FightStatistic>> _terrorsStatistics = new Dictionary<int, UnityBehavior<FightStatistic>>();
		private readonly Dictionary<int, UnityBehavior<FightStatistic>> _missionsStatistics = new Dictionary<int, UnityBehavior<FightStatistic>>();
		public readonly Dictionary<int, int> PsiCapsuleStatistics = new Dictionary<int, int>();

		public readonly Dictionary<int, int> PsiCapsuleLevels = new Dictionary<int, int>();
		public readonly HashSet<int> PsiCapsuleBots = new HashSet<int>();

		public void UpdateStatistics(Dictionary<string, object> data)
		{
			if (data.ContainsKey(STATS_KEY))
			{
				var dic = JsonUtils.JsonGetDict(STATS_KEY, data);
				foreach (var pair in dic)
				{
					var key = pair.Key;
					if (key == TERRORS_STATISTICS)
					{
						ParseFightStatistics(pair.Value, _terrorsStatistics);
					}
					else if (key == MISSIONS_STATISTICS)
					{
						ParseFightStatistics(pair.Value, _missionsStatistics);
					}
					else
					{
						// Any other key is a nested map of object id to number; each value goes
						// through float and is rounded, so 2.6 becomes 3.
						var statsForType = JsonUtils.JsonGetDict(pair.Key, dic);
						foreach (var objectStat in statsForType)
						{
							var objectId = objectStat.Key;
							var stat = this[key, objectId];
							var value = (float)Convert.ChangeType(objectStat.Value, typeof(float));
							stat.OnNext(Mathf.RoundToInt(value));
						}
					}

				}
			}

			UpdateStats(data, OLD_LEAGUE_STATISTICS);
			UpdateStats(data, OLD_LEVEL_STATISTICS);

			UpdatePsiCapsuleStatistics(data);
		}

		private void UpdatePsiCapsuleStatistics(Dictionary<string, object> data)
		{
			if (data.ContainsKey("psiCapsule"))
			{
				// Levels are replaced in full whenever psiCapsule is present; without that key the
				// previous levels stay.
				PsiCapsuleLevels.Clear();
				var psiCapsule = JsonUtils.JsonGetDict("psiCapsule", data);
				foreach (var pair in psiCapsule)
				{
					PsiCapsuleLevels.Add(pair.Key.ToInt(), (int)pair.Value);
				}
			}

			if (!data.ContainsKey(STATS_KEY))
				return;

			var stat = JsonUtils.JsonGetDict(STATS_KEY, data);
			if (!stat.ContainsKey("killUnit"))
				return;

			// Kill counts are rebuilt from killUnit, with each listed bot starting at 0; ids are
			// also added to PsiCapsuleBots, which this method does not clear.
			PsiCapsuleStatistics.Clear();
			var killUnit = JsonUtils.JsonGetDict("killUnit", stat);
			foreach (var pair in killUnit)
			{
				PsiCapsuleStatistics.Add(pair.Key.ToInt(), 0);
				PsiCapsuleBots.Add(pair.Key.ToInt());
			}

			// Without killUnitPsi, every bot listed in killUnit keeps a count of 0.
			if (!stat.ContainsKey("killUnitPsi"))
				return;

			var killUnitPsi = JsonUtils.JsonGetDict("killUnitPsi", stat);

			foreach (var pair in killUnitPsi)
			{
				// Psi kills are added only for bots already listed in killUnit; other ids are
				// ignored.
				if (PsiCapsuleStatistics.ContainsKey(pair.Key.ToInt()))
					PsiCapsuleStatistics[pair.Key.ToInt()] += (int) pair.Value;
			}
		}

		public int GetKillBotStatistics(int botId)
		{
			// A bot missing from the last update reports 0.
			return PsiCapsuleStatistics.GetValueAlways(botId, 0);
		}

		private void UpdateStats(Dictionary<string, object> data, string key)
		{
			if (!data.ContainsKey(key))
				return;
			var dic = JsonUtils.JsonGetDict(key, data);
			foreach (var pair in dic)
			{
				var objectId = pair.Key;
				var stat = this[key, objectId];
				var value = (float)Convert.ChangeType(pair.Value, typeof(float));
				stat.OnNext(Mathf.RoundToInt(value));
			}
		} 

		public UnityBehavior<FightStatistic> GetMissionStatistics(int id)
		{
			// The behavior holds null until fight data for this id has been parsed.
			return _missionsStatistics.GetValueOrCreateNew(id, new UnityBehavior<FightStatistic>(null));
		}

		public UnityBehavior<FightStatistic> GetTerrorStatistics(int id)
		{
			return _terrorsStatistics.GetValueOrCreateNew(id, new UnityBehavior<FightStatistic>(null));
		}

		private void ParseFightStatistics(object statistics, Dictionary<int, UnityBehavior<FightStatistic>> fightStats)
		{
			var upperDict = JsonUtils.CastToDictonary(statistics);
			foreach (var pair in upperDict)
			{
				var id = Utils.ConvertToInt(pair.Key);
				var value = new FightStatistic();
				value.Parse(JsonUtils.CastToDictonary(pair.Value));
				// A new id gets a fresh behavior; a known id receives OnNext, so its current
				// subscribers see the new value.
				if (!fightStats.ContainsKey(id))
				{
					fightStats[id] = new UnityBehavior<FightStatistic>(value);
				}
				else
				{
					fightStats[id].OnNext(value);
				}
			}
		}

		/// <summary>
		/// Returns the counter for a statistic type and object id, starting at 0 for pairs not yet
		/// seen.
		/// </summary>
		public UnityBehavior<int> this[string statisticId, string objectId]
		{
			get
			{
				var dic = _statistics.GetValueOrCreateNew(statisticId, new Dictionary<string, UnityBehavior<int>>());
				return dic.GetValueOrCreateNew(objectId, new UnityBehavior<int>(0));
			}
		}
	}
}
