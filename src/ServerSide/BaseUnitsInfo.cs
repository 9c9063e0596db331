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

		private readonly Dictionary<int, UnitInfo> _baseUnits = new Dictionary<int, UnitInfo>();
		private readonly List<UnitInfo> _baseUnitsInfo = new List<UnitInfo>();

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

		public void Update(Dictionary<string, object> data)
		{
			foreach (var kvp in data)
			{
				var item = JsonUtils.JsonGetDict(kvp.Key, data);
				// A missing unitId parses as 0, so such entries all merge into unit 0.
				var unitId = BaseComponentInfo.ParseInt(item, UNIT_ID_KEY, 0);
				var level = BaseComponentInfo.ParseInt(item, LEVEL_KEY, 0);

				Add(unitId, level);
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
	}
}
