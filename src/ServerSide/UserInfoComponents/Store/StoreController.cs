/*
 * Holds one store's server state: the items in its slots, the bought count, the daily update count
 * and when the assortment next refreshes. Update rebuilds this from a server record. GetDiscount
 * derives the discount from citadel reputation or coop purchases.
 */
using System;
using System.Collections.Generic;
using AmfData;
using Assets.Scripts.Common;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents.Store
{
	public class StoreController
	{
		public enum StoreType
		{
			Citadel = 0,
			Coop = 1,
		}

		public StoreController(int id)
		{
			Items = new ReactiveList<UserStoreItem>();
			// Starts at construction time, so IsNeedUpdate turns true as soon as the clock passes
			// it, even before any Update.
			NextUpdate = new UnityBehavior<DateTime>(DateTime.Now);
			BuyCount = new UnityBehavior<int>(0);
			UpdatesTodayCount = new UnityBehavior<int>(0);
			Id = id;
		}

		public bool IsEmpty => Items.Count == 0;

		public bool IsNeedUpdate => DateTime.Now > NextUpdate.CurrentValue;

		public ReactiveList<UserStoreItem> Items { get; private set; }
		public UnityBehavior<DateTime> NextUpdate { get; private set; }

		public UnityBehavior<int> UpdatesTodayCount { get; private set; }
		public UnityBehavior<int> BuyCount { get; private set; }

		public int Id { get; private set; }

		public void Update(Dictionary<string, object> data)
		{
			if (data.ContainsKey("updatesCount"))
			{
				UpdatesTodayCount.OnNext(JsonUtils.JsonGetInt("updatesCount", data));
			}

			// Local clock minus server clock; adding it moves the server's next update time onto
			// the local clock IsNeedUpdate uses, e.g. a local clock 30 s ahead shifts the time 30
			// s later.
			double timeDiff = (DateTime.Now - TimeManager.Get().Now).TotalSeconds;
			DateTime nextUpdateTime = BaseComponentInfo.ParseDateTime(data, "nextUpdate");
			nextUpdateTime = nextUpdateTime.AddSeconds(timeDiff);

			int buyCount = BaseComponentInfo.ParseInt(data, "buyCount", 0);
			BuyCount.OnNext(buyCount);
			NextUpdate.OnNext(nextUpdateTime);

			var storage = ServerData.Storage.GetStorage();
			Dictionary<string, object> slots = JsonUtils.JsonGetHashtable("slots", data);
			List<UserStoreItem> itemsForAdd = new List<UserStoreItem>();
			
			foreach (KeyValuePair<string, object> keyValuePair in slots)
			{
				int slotId = keyValuePair.Key.StringToInt();
				var slot = (keyValuePair.Value as CMixArray);
				// Slots without a storeItemId are left out; boughtTime only has to be present to
				// mark the item bought.
				if (slot.Dynamic.ContainsKey("storeItemId"))
				{
					int itemId = JsonUtils.JsonGetInt("storeItemId", slot.Dynamic);
					bool isBought = slot.Dynamic.ContainsKey("boughtTime");

					if (!storage.StoreItems.ContainsKey(itemId))
						continue;

					UserStoreItem item = new UserStoreItem(storage, itemId, slotId, isBought);
					itemsForAdd.Add(item);
				}
			}

			// The list is replaced only after every slot is parsed, with fresh UserStoreItem
			// objects.
			Items.Clear();
			Items.AddRange(itemsForAdd);
		}

		public int GetDiscount(StoreType storeType)
		{
			var storage = ServerData.Storage.GetStorage();
			switch (storeType)
			{
				case StoreType.Citadel:
					int discount = 0;
					UserInfo userInfo = UserInfo.GetUserInfo();
					int reputation = userInfo.CitadelReputation.CurrentValue;
					List<ServerData.CitadelSettings.ReputationsItem> reputations = storage.CitadelSettings.Reputations;
					foreach (ServerData.CitadelSettings.ReputationsItem it in reputations)
					{
						// Takes the largest discount among tiers the reputation reaches:
						// reputation 500 with tiers 100 at 5, 400 at 10 and 800 at 20 gives 10.
						if (reputation >= it.Reputation && (it.Discount > discount))
						{
							discount = (int) it.Discount;
						}
					}
					return discount;
				
				case StoreType.Coop:
					int buyCount = BuyCount.CurrentValue;
					float currentDiscount = 0;
					ServerData.Store store = storage.EconomicSettings.CoopStore;
					foreach (var discountItem in store.Discounts)
					{
						// Stops at the first tier needing more purchases than made, so tiers must
						// ascend by BuyCount; with 3 buys and tiers at 1, 3 and 5 the 3-buy tier's
						// fraction is used.
						if(buyCount < discountItem.BuyCount)
							break;
						currentDiscount = discountItem.Discount;
					}
					return currentDiscount.ToPercentsInt();
				
				default:
					throw new ArgumentOutOfRangeException("storeType", storeType, null);
			}
		}
	}
}
