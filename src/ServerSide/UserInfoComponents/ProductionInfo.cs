/*
 * Mirrors the player's production state from server payloads into reactive lists: queued slots
 * with start and end times, finished items waiting to be picked up, and a counter per item id.
 * Parse handles each block only when its key is in the payload, so a partial payload changes only
 * that part. Remove and AccelerateSlots keep the local queue's timing consistent when a slot is
 * dropped by pulling later slots earlier. GetCurrentSlotInProduction reads that queue against
 * TimeManager's clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Yarx.Subjects;
using ServerData;
using Random = UnityEngine.Random;

namespace ServerSide.UserInfoComponents
{
    public class ProductionInfo : BaseComponentInfo, IDisposable
    {
        public const string PRODUCTION_KEY = "production";
        public const string PRODUCTION_COMPLETED_KEY = "productionCompleted";
        public const string PRODUCTION_ITEMS = "productionItems";

        public class Slot
        {
            #region Variables

            public int Id;
            public int ItemId;
            public DateTime StartTime;
            public DateTime EndTime;

            #endregion

            #region Overrides of Object

            public override string ToString()
            {
                return string.Concat("Id=", Id, "\nItemId=", ItemId, "\nStartTime=", StartTime, "\nEndTime=", EndTime, "\n");
            }

            #endregion
        }

        public class ProducedItem
        {
            #region Variables
            public int ItemId;
            public int Count;
            /// <summary>
            /// Raw Unix seconds from the payload, not a DateTime; Parse pairs it with ItemId to
            /// recognise entries it already holds, and entries built from productionItems leave it
            /// at 0.
            /// </summary>
            public int EndTime;
            #endregion
        }

        #region Members

        public ReactiveList<Slot> Slots = new ReactiveList<Slot>();
        /// <summary>
        /// Filled from productionCompleted, one entry per item id and end time, each with Count 1.
        /// </summary>
        public readonly ReactiveList<ProducedItem> ProducedItems = new ReactiveList<ProducedItem>();
        /// <summary>
        /// Filled from productionItems, one entry per item id carrying the server's count.
        /// </summary>
        public readonly ReactiveList<ProducedItem> CompleteProducedItems = new ReactiveList<ProducedItem>();
        #endregion

        #region Implementation

        public void Parse(Dictionary<string, object> data)
        {
            if (data.ContainsKey("productionStat"))
            {
                // Keys must be numeric strings and values boxed ints, because int.Parse and the
                // unboxing cast throw on anything else.
                var productionStatistics = ParseDictionary(data, "productionStat");
                foreach (var itemStat in productionStatistics)
                {
                    var itemId = int.Parse(itemStat.Key);
                    // Creates a counter starting at 0 the first time an item id appears, then
                    // pushes the server's value into it.
                    var productionStatistic = GetProductionStatistic(itemId);
                    productionStatistic.OnNext((int) itemStat.Value);
                }
            }

            if (data.ContainsKey(PRODUCTION_KEY))
            {
                // Starts as every known slot id; each id found in the payload is struck off, so
                // whatever remains afterwards is a slot the server no longer reports.
                var slotIdsForRemove = Slots.ToList().ConvertAll(slot => slot.Id);
                var productionData = ParseDictionary(data, PRODUCTION_KEY);
                foreach (var pair in productionData)
                {
                    var slotData = (pair.Value as AmfData.CMixArray).Dynamic;
                    var slotId = Utils.StringToInt(pair.Key);
                    // An existing slot is updated in place, which keeps the same object and its
                    // list position; a new Slot is made only for unknown ids.
                    var slot = Slots.FirstOrDefault(s => s.Id == slotId) ?? new Slot();
                    slot.Id = slotId;
                    slot.ItemId = ParseInt(slotData, "itemId");
                    slot.StartTime = Utils.CreateFromUnixTime(ParseInt(slotData, "timeStart"));
                    slot.EndTime = Utils.CreateFromUnixTime(ParseInt(slotData, "timeEnd"));
                    // List.Remove returns false when the id was not in the starting set, and that
                    // is exactly the case of a slot that must be added.
                    var newSlot = !slotIdsForRemove.Remove(slot.Id);
                    if (newSlot)
                        Slots.Add(slot);
                }

                Slots.RemoveAll(slot => slotIdsForRemove.Contains(slot.Id));
            }

            if (data.ContainsKey(PRODUCTION_COMPLETED_KEY))
            {
                var producedItemsData = ParseDictionary(data, PRODUCTION_COMPLETED_KEY);

                foreach (var pair in producedItemsData)
                {
                    var producedItemData = pair.Value.CastToDictonary();
                    var itemId = JsonUtils.JsonGetInt("itemId", producedItemData);
                    var endTime = ParseInt(producedItemData, "timeEnd");

                    // Repeated payloads carrying the same item and end time do not create
                    // duplicates.
                    if (ProducedItems.Any(item => item.ItemId == itemId && item.EndTime == endTime))
                        continue;

                    var producedItem = new ProducedItem {ItemId = itemId, Count = 1, EndTime = endTime};
                    ProducedItems.Add(producedItem);
                }
            }

            if (data.ContainsKey(PRODUCTION_ITEMS))
            {
                var producedItemsData = ParseDictionary(data, PRODUCTION_ITEMS);
                // Only an empty block clears the list; a non-empty block adds new ids but never
                // removes ids that are missing from it.
                if (!producedItemsData.Any())
                    CompleteProducedItems.Clear();
                
                

                foreach (var item in producedItemsData)
                {
                    var itemId = Convert.ToInt32(item.Key);
                    var count = Convert.ToInt32(item.Value);

                    // An item id already present keeps its earlier count, and the payload's value
                    // for it is not applied.
                    if (CompleteProducedItems.Any(i => i.ItemId == itemId))
                        continue;

                    var producedItem = new ProducedItem {ItemId = itemId, Count = count};
                    CompleteProducedItems.Add(producedItem);
                }
            }
        }

        public void Remove(Slot slot)
        {
            Slots.Remove(slot);

            // With no slots left there is nothing to shift.
            if (Slots.Count > 0)
            {
                // The freed time runs from the later of now and the slot's start to its end.
                // Example: start 10:00, end 10:30, now 10:10 gives 20 minutes; if the slot had not
                // started, its full 30 minutes are freed.
                var accelerateSpan = slot.EndTime - (slot.StartTime < TimeManager.Get().Now ? TimeManager.Get().Now : slot.StartTime);
                // A slot that has already ended gives a negative span, which is clamped so later
                // slots are not pushed forward.
                if (accelerateSpan < TimeSpan.Zero)
                    accelerateSpan = TimeSpan.Zero;

                AccelerateSlots(slot.StartTime, accelerateSpan);
            }
        }

        public Slot GetCurrentSlotInProduction()
        {
            var currentTime = TimeManager.Get().Now;
            if (Slots.Count > 0)
            {
                // Start is inclusive and end exclusive, so a slot stops counting as current at the
                // exact instant it ends; the first match in list order wins.
                var productionSlot =
                    Slots.Find(item => item.StartTime <= currentTime && currentTime < item.EndTime);

                if (productionSlot != null)
                    return productionSlot;
            }
            return null;
        }

		public bool IsAnyProduced(int itemID)
		{
			ServerData.Storage storage = ServerData.Storage.GetStorage();
			ServerData.Item item;
			// An item unknown to Storage reports false even if it is among the completed items.
			if (storage.Items.TryGetValue(itemID, out item))
			{
				return CompleteProducedItems.Any(producedItem => producedItem.ItemId == itemID);
			}
			else
				return false;
		}

        private void AccelerateSlots(DateTime time, TimeSpan timeSpan)
        {
            for (var i = 0; i < Slots.Count; i++)
            {
                var slot = Slots[i];
                // Only slots that start after the removed slot's start move; earlier ones keep
                // their times. The list's order is unchanged because each slot goes back at its
                // own index.
                if (slot.StartTime > time)
                {
                    Slots.RemoveAt(i);
                    slot.StartTime -= timeSpan;
                    slot.EndTime -= timeSpan;
                    Slots.Insert(i, slot);
                }
            }
        }

        public override string ToString()
        {
            return Slots.ToString();
        }

        #endregion Implementation

		#region Statistic
		public ProductionInfo() : base()
		{
			
		}

		private UnityBehavior<int> GetProductionStatistic(int itemId)
		{
			if(!_productionStats.ContainsKey(itemId))
			{
				_productionStats[itemId] = new UnityBehavior<int>(0);
			}
			return _productionStats[itemId];
		}
        /// <summary>
        /// Counters per item id, created lazily by GetProductionStatistic and updated only by
        /// Parse.
        /// </summary>
        private Dictionary<int, UnityBehavior<int>> _productionStats = new Dictionary<int, UnityBehavior<int>>();

        public void Dispose()
        {
        }
		#endregion Statistic

    }
}
