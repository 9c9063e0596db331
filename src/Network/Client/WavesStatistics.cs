/*
 * Builds a JSON-ready dictionary of per-bot statistics for one wave. WaveStat turns each bot of a
 * Waves.WaveData into a BotStat holding health and unit id, keyed by transliterated name, id and
 * index, and ToJson nests those under the "bots" key.
 */
using System.Linq;
using System.Collections.Generic;

using Assets.Scripts.Common;

namespace Network.Client
{
	public sealed class WavesStatistics
	{
		private readonly WaveStat _waveStat;

		public WavesStatistics(WaveStat waveStat)
		{
			_waveStat = waveStat;
		}
		
		public Dictionary<string, object> ToJson()
		{
			var result = new Dictionary<string, object>
                {
                    { "bots", _waveStat.BotStats }
				};

			return result;
		}

		// ----------------------------------------------------------------------
		#region public structs

		public struct WaveStat
		{
			private readonly Dictionary<string, BotStat> _botStats;

			public WaveStat(Waves.WaveData data)
			{
				_botStats = new Dictionary<string, BotStat>();

				for (int i = 0; i < data.Bots.Count; i++)
				{
					var botData = data.Bots[i];
					// The index i keeps keys distinct when two bots share a name and id; bots 0
					// and 1 with the same name and id 7 get keys ending in "7 (0)" and "7 (1)".
					var key = Utils.F("{0} - {1} ({2})", Utils.Transliterate(botData.Name), botData.Id, i);

					_botStats[key] = new BotStat
					{
						Health = botData.Info.Health, 
						UnitId = botData.Info.UnitId,
					};
				}
			}

			/// <summary>
			/// Builds a new dictionary on each access, mapping every key to the output of its
			/// BotStat.ToJson.
			/// </summary>
			public object BotStats
			{
				get { return _botStats.ToDictionary(p => p.Key, p => p.Value.ToJson()); }
			}

			// ----------------------------------------------------------------------
			#region public struct BotStat
			public struct BotStat
			{
				public int Health;
				public int UnitId;

				public Dictionary<string, object> ToJson()
				{
					return new Dictionary<string, object>
					{
						{ "unitId", UnitId },
						{ "health", Health },
					};
				}
			}
			#endregion
		}
		#endregion
	}
}
