/*
 * Local handler for buying a production slot. It increases the user's bought-slot count, prices
 * the slot at the old count as an index into the production settings, and returns false if the
 * user lacks that money.
 */
using System.Collections.Generic;
using UnityEngine;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Handlers;

namespace ServerSide.Commands
{
	public class ProductionBuySlotHandler : BaseHandler
	{
		public override bool Handle(CommandBase command, HashSet<string> updateKeys)
		{
			ProductionBuySlotCommand productionBuySlot = command as ProductionBuySlotCommand;
			if (productionBuySlot == null)
			{
				Debug.LogError("Wrong command type");
				return false;
			}

			UserInfo userInfo = UserInfo.GetUserInfo();
			// Example: with 2 slots already bought, the price is read from Slots[2], the third
			// entry. If the count reaches the number of configured slots, the list indexer throws.
			int oldBoughtSlotsCount = userInfo.BoughtSlotsCount.CurrentValue;

			// The count rises before the price is read and checked, and the false return below
			// leaves it raised.
			userInfo.BoughtSlotsCount.OnNext(userInfo.BoughtSlotsCount.CurrentValue + 1);

			ServerData.Storage storage = ServerData.Storage.GetStorage();

			var slot = storage.ProductionSettings.Slots[oldBoughtSlotsCount];
			var cost = UserInfo.MoneyCount.CreateFromServerMoneyCounts(slot.Price, 0f);

			if (!userInfo.CheckEnoughMoney(cost))
			{
				return false;
			}

			productionBuySlot.OnSuccess = data => 
			{
			};
			productionBuySlot.OnError = Debug.LogError;

			return true;
		}
	}
}
