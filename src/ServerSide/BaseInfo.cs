/*
 * Holds the player's 19 base slots, fills them from server data keyed by 1-based slot number, and
 * announces each update on EVENT_BASE_UPDATED.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerSide
{
	public class BaseInfo
	{
		public const int QUANTITY = 19;

		public const string UNIT_ID_KEY = "unitId";
		public const string SQUAD_ID_KEY = "squadId";
		public const string STATUS_KEY = "status";
		public const string EVENT_BASE_UPDATED = "BaseInfo.Update";

		private readonly BaseSlot[] _baseInfo = new BaseSlot[QUANTITY];

		/// <summary>
		/// Returns the live array, so changes made by Update show through it.
		/// </summary>
		public BaseSlot[] Slots
		{
			get
			{
				return _baseInfo;
			}
		}

		public BaseSlot this[int index]
		{
			get
			{
				return _baseInfo[index];
			}
		}

		public void Update(Dictionary<string, object> data)
		{
			foreach (var kvp in data)
			{
				var slotNumber = Utils.ToInt(kvp.Key);
				BaseSlot slotInfo = null;

				// Keys below 1 are skipped; the key "3" fills index 2.
				if (slotNumber < 1)
				{
					continue;
				}

				// A null value, or an entry without unitId, empties the slot; a missing squadId
				// defaults to 0 and a missing status to SlotStatus.None.
				if (kvp.Value != null)
				{
					var info = JsonUtils.JsonGetDict(kvp.Key, data);
					if (info.ContainsKey(UNIT_ID_KEY))
					{
						slotInfo = new BaseSlot
						{
							UnitId = int.Parse(info[UNIT_ID_KEY].ToString()),
							SquadId = JsonUtils.JsonGetIntAlways(SQUAD_ID_KEY, info, 0),
							Status = (SlotStatus) JsonUtils.JsonGetIntAlways(STATUS_KEY, info, (int) SlotStatus.None),
						};
					}
				}

				_baseInfo[slotNumber - 1] = slotInfo;
			}
			CommandsStreams.Main.OnNext(EVENT_BASE_UPDATED);
		}
	}

	public class BaseSlot
	{
		public int UnitId;
		public int SquadId;
		public SlotStatus Status;
	}
}
