/*
 * TerrorsSettings reads global terror tuning values from a parsed dictionary. It keeps the two
 * user task references as ids and resolves them through Storage.UserTasks on each access.
 */
namespace ServerData
{
	using Assets.Scripts.Common;
	using System;
	using System.Collections.Generic;

	public class TerrorsSettings : ContentEntity
	{
		public Storage Storage;
		public readonly int Id;
		private readonly int _FirstTerrorTask;
		private readonly int _Task;
		public readonly Dictionary<int, float> PvpRatingMultiplier = new Dictionary<int, float>();
		public readonly Single DominationBonus;
		public readonly Single MultDPSForMastery;
		public readonly Int32 AssaultMinChance;
		/// <summary>
		/// How often the terror points reset; read from whole seconds.
		/// </summary>
		public readonly TimeSpan Period;

		public TerrorsSettings(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			JsonUtils.GetValues g = new JsonUtils.GetValues(null, data);

			g.Get(out Id, "id", 0);
			g.Get(out _FirstTerrorTask, "firstTerrorTask", 0);
			g.Get(out _Task, "task", 0);
			foreach (KeyValuePair<string, object> pair in GetHash(data, "pvpRatingMultiplier"))
			{
				// Keys arrive as strings and are converted to int, so a lookup uses numeric keys
				// such as 3, not "3".
				PvpRatingMultiplier.Add(JsonUtils.CastToInt(pair.Key), JsonUtils.CastToFloat(pair.Value));
			}
			g.Get(out DominationBonus, "dominationBonus", 0f);
			g.Get(out MultDPSForMastery, "multDPSForMastery", 0f);
			g.Get(out AssaultMinChance, "assaultMinChance", 0);
			// Read as a top-level integer, not from a nested "value" dictionary.
			Period = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("period", data, 0));
		}

		public UserTask FirstTerrorTask { get { return GetFrom(Storage.UserTasks, _FirstTerrorTask, "FirstTerrorTask"); } }
		public UserTask Task { get { return GetFrom(Storage.UserTasks, _Task, "Task"); } }
	}
}
