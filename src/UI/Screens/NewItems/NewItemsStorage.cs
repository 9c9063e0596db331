/*
 * Keeps a saved queue of new rewards in PlayerPrefs as JSON under NEW_ITEMS_KEY, where each reward
 * is a type and an id. The bonus-log constructor loads the saved queue and appends records built
 * from the log, but only Write saves them. GetRecords reloads the queue and hands out the oldest
 * records first, removing each one and saving after it is yielded.
 */
using System.Collections.Generic;
using ServerData;
using ServerSide.Responces;
using UnityEngine;

namespace UI.Screens.NewItems
{
	public class NewItemsStorage
	{
		public const string NEW_ITEMS_KEY = "newItemsKey";

		[SerializeField]
		List<Record> _records = new List<Record>();
		
		public NewItemsStorage()
		{
		}

		/// <summary>
		/// Items whose type maps to Unknown, and log entries of any other kind, add no record.
		/// </summary>
		public NewItemsStorage(BonusLogInfo bonusLog)
		{
			Read();
			foreach (var logItem in bonusLog.Items)
			{
				if (logItem is BonusItemInfo)
				{
					Add((logItem as BonusItemInfo).Item);
				}
				else if (logItem is BonusTechnologyInfo)
				{
					Add(logItem as BonusTechnologyInfo);
				}
				else if (logItem is BonusHelicopterInfo)
				{
					Add(logItem as BonusHelicopterInfo);
				}
			}

		}

		/// <summary>
		/// The checks run in this order, so an item that passes several tests gets the first one:
		/// an item that is both a companion and a weapon becomes Companion.
		/// </summary>
		public static Type GetItemType(Item item)
		{
			if (item.IsCompanion())
				return Type.Companion;
			if (item.TypeIsQuestItem())
				return Type.QuestItem;
			if (item.TypeIsArmor())
				return Type.Armor;
			if (item.TypeIsWeapon())
				return Type.Weapon;
			return Type.Unknown;
		}
		
		void Add(Item bonusItem)
		{
			Type itemType = GetItemType(bonusItem);
			if (itemType != Type.Unknown)
			{
				Add(itemType, bonusItem.Id);	
			}			
		}
		
		void Add(BonusTechnologyInfo bonusTechnology)
		{
			Add(Type.Technology, bonusTechnology.Technology.Id);
		}

		void Add(BonusHelicopterInfo bonusTechnology)
		{
			Add(Type.Helicopter, bonusTechnology.HelicopterId);
		}		
		
		void Add(Type type, int id)
		{
			_records.Add(new Record(type, id));			
		}

		public void Write()
		{
			PlayerPrefs.SetString(NEW_ITEMS_KEY, JsonUtility.ToJson(this));
			PlayerPrefs.Save();
		}
		
		bool Read()
		{
			// Clearing first means a missing or empty key leaves the queue empty instead of
			// keeping records already in memory.
			_records.Clear();
			var serialize = PlayerPrefs.GetString(NEW_ITEMS_KEY);
			if (string.IsNullOrEmpty(serialize))
			{
				return false;
			}
			JsonUtility.FromJsonOverwrite(serialize, this);
			return _records.Count > 0;
		}

		/// <summary>
		/// This is an iterator, so nothing is read or removed until enumeration starts, and
		/// stopping early leaves the unread records saved.
		/// </summary>
		public IEnumerable<Record> GetRecords()
		{
			Read();
			Record result = Get();
			while (result != null)
			{
				yield return result;
				result = Get();
			}
		}

		Record Get()
		{
			if (_records.Count == 0)
			{
				return null;
			}

			var result = _records[0];
			_records.RemoveAt(0);
			Write();
			return result;
		}

		[System.Serializable]
		public class Record
		{
			[SerializeField]
			Type _itemType;
			[SerializeField]
			int _id;
			
			public Record(Type type, int id)
			{
				_itemType = type;
				_id = id;
			}

			public Type ItemType
			{
				get { return _itemType; }
			}

			public int Id
			{
				get { return _id; }
			}
		}

		/// <summary>
		/// JsonUtility saves enum fields as their numbers, so renumbering these would change the
		/// meaning of records already saved.
		/// </summary>
		public enum Type
		{
			Unknown = -1,
			Companion = 0,
			Helicopter = 1,
			Technology = 2,
			QuestItem = 3,
			Armor = 4,
			Weapon = 5,
			PvpChallengeReward = 6,
		}
	}
}
