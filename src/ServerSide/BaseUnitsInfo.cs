using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace ServerSide
{
	/// <summary>
	/// Unit levels keyed by unit id. List keeps the order in which units were first added.
	/// </summary>
	public class BaseUnitsInfo
	{
		public const string UNIT_ID_KEY = "unitId";
		public const string LEVEL_KEY = "level";
		public const string SQUAD_ID_KEY = "squadId";

		private readonly Dictionary<int, UnitInfo> _baseUnits = new Dictionary<int, UnitInfo>();
		private readonly List<UnitInfo> _baseUnitsInfo = new List<UnitInfo>();
		private readonly List<SquadInfo> _squads = new List<SquadInfo>();

		/// <summary>
		/// Reading an unknown id creates and stores a level-0 entry.
		/// </summary>
		public UnitInfo this[int unitId]
		{
			get
			{
				if (_baseUnits.ContainsKey(unitId))
				{
					return _baseUnits[unitId];
				}
				return _baseUnits[unitId] = Add(unitId, 0);
			}
		}

		public List<UnitInfo> List
		{
			get
			{
				return _baseUnitsInfo;
			}
		}

		/// <summary>
		/// The squad of the unit with this squad id, or null when the player has none.
		/// </summary>
		public SquadInfo this[int unitId, int squadId]
		{
			get
			{
				return _squads.Find(squad => squad.UnitId == unitId && squad.SquadId == squadId);
			}
		}

		/// <summary>
		/// Squads in the order they were first added.
		/// </summary>
		public List<SquadInfo> Squads
		{
			get
			{
				return _squads;
			}
		}

		public void Update(Dictionary<string, object> data)
		{
			foreach (var kvp in data)
			{
				var item = JsonUtils.JsonGetDict(kvp.Key, data);
				// A missing unitId parses as 0, so such entries all merge into unit 0.
				var unitId = BaseComponentInfo.ParseInt(item, UNIT_ID_KEY, 0);
				var level = BaseComponentInfo.ParseInt(item, LEVEL_KEY, 0);

				Add(unitId, level);
				// Entries that name a squad also keep that squad's own level.
				if (item.ContainsKey(SQUAD_ID_KEY))
				{
					AddSquad(unitId, BaseComponentInfo.ParseInt(item, SQUAD_ID_KEY, 0), level);
				}
			}

			CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
		}

		/// <summary>
		/// Adding an existing id keeps the existing UnitInfo and pushes the new level to it, so
		/// holders of that instance see the change.
		/// </summary>
		public UnitInfo Add(int unitId, int level)
		{
			var unitInfo = new UnitInfo(unitId, level);

			if (!_baseUnits.ContainsKey(unitId))
			{
				_baseUnitsInfo.Add(unitInfo);
				_baseUnits[unitId] = unitInfo;
			}
			else
			{
				_baseUnits[unitId].Level.OnNext(level);
			}

			return _baseUnits[unitId];
		}

		/// <summary>
		/// Like Add, an existing squad is kept and gets the new level.
		/// </summary>
		public SquadInfo AddSquad(int unitId, int squadId, int level)
		{
			var squad = this[unitId, squadId];
			if (squad == null)
			{
				squad = new SquadInfo(unitId, squadId, level);
				_squads.Add(squad);
			}
			else
			{
				squad.Level.OnNext(level);
			}

			return squad;
		}
	}
}
