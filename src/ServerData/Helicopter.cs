/*
 * Describes one helicopter model read from JSON: display data, level, base distance and capacity,
 * a price list and a grade letter. Grade is found by scanning Storage.WeaponsClass for the
 * matching letter, and the modified distance and capacity apply the current user's percentage
 * bonuses to the base values at call time.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
namespace ServerData
{
	public class Helicopter : ContentEntity
	{
        public Storage Storage;
		public readonly int Id;
		public readonly string Title;
		public readonly string Image;
		public readonly string Prefab;
		public readonly int Level;
		public readonly int Distance;
		public readonly int Capacity;
		public readonly int ScientificProgressLevel;
		[ItemNotNull] public List<Money> Price;  // inner type: Money
		private readonly string _Grade;
		public readonly int Order;
		public readonly int Speed;
		public readonly int Attack;

		public Helicopter(Storage storage, Dictionary<string, object> data)
		{
            this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
			values.Get(out Id,"id", 0);
			Title = values.GetString("title", string.Empty).Replace("\\n", "\n");
			Image = values.GetString("image", string.Empty).Replace("\\n", "\n");
			Prefab = values.GetString("prefab", string.Empty).Replace("\\n", "\n");
			values.Get(out Level,"level", 0);
			values.Get(out Distance,"distance", 0);
			values.Get(out Capacity,"capacity", 0);
			values.Get(out ScientificProgressLevel,"scientificProgressLevel", 0);
			Price = InitArrayPrice(storage, JsonUtils.GetList<object>(data, "price"));
			// Stored as a letter string, not an id, because Grade matches it against WeaponsClass
			// letters.
			values.Get(out _Grade, "grade", string.Empty);
			values.Get(out Order,"order", 0);
			values.Get(out Speed,"speed", 0);
			values.Get(out Attack,"attack", 0);
		}

		/// <summary>
		/// Linear scan that returns the first entry whose Letter equals _Grade, or null when none
		/// matches.
		/// </summary>
		public WeaponsClass Grade
		{
			get
			{
				foreach (var item in Storage.WeaponsClass)
				{
					if (item.Value.Letter == this._Grade)
						return item.Value;
				}
				return null;
			}
		}

		[NotNull]
		[ItemNotNull]
		private List<Money> InitArrayPrice(Storage storage, [NotNull] List<object> data)
		{
			List<Money> result = new List<Money>();
			foreach (object dynamicItem in data)
			{
				// Each price element becomes a Money; a non-dictionary element is passed on as
				// null through the as cast.
				result.Add(new Money(storage, dynamicItem as Dictionary<string, object>));
			}
			return result;
		}

		public int GetModifiedDistance()
		{
            // Applies the bonus as a percentage: a distance of 200 with a bonus of 15 gives 200 ×
            // 1.15.
            double value = this.Distance * (1.0 + UserInfo.GetUserInfo().HelicopterDistance.CurrentValue / 100.0);
            // Rounding to five decimals first lets a product such as 229.99999999999997 become 230
            // before the int cast truncates it.
            return (int) Math.Round(value, 5);
		}

		public int GetModifiedCapacity()
		{
			var value = this.Capacity * (1f + UserInfo.GetUserInfo().HelicopterCapacity.CurrentValue / 100f);
            // Floors the float product: a capacity of 10 with a 25 bonus gives 12.5, which becomes
            // 12.
            return Mathf.FloorToInt(value);
		}
	}
}
