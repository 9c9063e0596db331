/*
 * Builds the production configuration from a parsed dictionary: an id that defaults to 0, and an
 * ordered list of slots in which each slot carries a list of Money price entries. The slot order
 * matters because ProductionBuySlotHandler reads the slot at the index equal to the number of
 * slots already bought.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerData
{
	public class ProductionSettings : ContentEntity
	{
		public Storage Storage;

		public readonly int Id;

		public List<SlotsItem> Slots;
		
		public ProductionSettings(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			var l = new JsonUtils.GetValues(null, data);
			l.Get(out Id, "id", 0);

			Slots = InitArraySlots(storage, data.GetList<object>("slots"));
		}

		/// <summary>
		/// Keeps the input order. An entry that is not a dictionary reaches SlotsItem as null
		/// because of the "as" cast.
		/// </summary>
		private List<SlotsItem> InitArraySlots(Storage storage, List<object> data)
		{
			var result = new List<SlotsItem>();
			foreach (var e in data)
			{
				result.Add(new SlotsItem(storage, e as Dictionary<string, object>));
			}
			return result;
		}
		public class SlotsItem : ContentEntity
		{
			public Storage Storage;

			public List<Money> Price;
			
			public SlotsItem(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var l = new JsonUtils.GetValues(null, data);

				Price = InitArrayPrice(storage, data.GetList<object>("price"));
			}

			/// <summary>
			/// Converts each price entry to Money in order, and a non-dictionary entry is passed on
			/// as null.
			/// </summary>
			private List<Money> InitArrayPrice(Storage storage, List<object> data)
			{
				var result = new List<Money>();
				foreach (var e in data)
				{
					result.Add(new Money(storage, e as Dictionary<string, object>));
				}
				return result;
			}
		}
	}
}
