/*
 * Buys amounts of several money types with money code "2". Each amount is capped at its warehouse
 * capacity, and only the part that fits is charged. Costs add up across entries, and the final
 * total is deducted once after the loop.
 */
using System.Collections.Generic;
using System.Linq;
using ServerSide.UserInfoComponents;
using ServerSide.Commands;

namespace ServerSide.Handlers
{
	public class BuyMoneyHandler : BaseHandler
	{
		public const string ERROR_BUY_MONEY_NOT_ENOUGH_MONEY = "ERROR_BUY_MONEY_NOT_ENOUGH_MONEY";

		#region implemented abstract members of BaseHandler

		public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
		{
			var buyMoneyCommand = command as BuyMoneyCommand;
			if (buyMoneyCommand == null)
			{
				UnityEngine.Debug.LogError("Wrong command type");
				return false;
			}

			var userInfo = UserInfo.GetUserInfo();
			var storage = ServerData.Storage.GetStorage();

			float cost = 0;
			foreach ( KeyValuePair<string, int> value in buyMoneyCommand.Values)
			{
				var moneyType = value.Key;
				var needCount = value.Value;

				var storageMoneyType = storage.MoneyTypes.Values.FirstOrDefault(money => money.Code == Assets.Scripts.Common.Utils.ToInt(moneyType));
				var warehouseResource = userInfo.GetWarehouseResource(storageMoneyType.Code.ToString());
				// A type with no warehouse resource is treated as uncapped.
				var moneyCapacity = warehouseResource != null ? warehouseResource.Capacity : float.MaxValue;
				var moneyInfo = userInfo.Money.FirstOrDefault(money => money.Code == moneyType);
				var have = moneyInfo.Count.CurrentValue + needCount;

				// afterBuy is the amount that fits: holding 80 with 50 requested and capacity 100
				// gives have 130, capped at 100, so afterBuy is 20.
				var afterBuy = UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Min(moneyCapacity, have) - moneyInfo.Count.CurrentValue);
				cost += userInfo.GetBuyPrice(2, storageMoneyType.Code, ServerData.MoneyType.GetCostInGems(storageMoneyType, afterBuy));

				var priceMoney = new UserInfo.MoneyCount(false, 2.ToString(), UnityEngine.Mathf.CeilToInt(cost));
				// The check uses the running total, so it covers every entry so far. On failure,
				// counts already set for earlier entries stay as set, and no code "2" money is
				// deducted.
				if (userInfo.CheckEnoughMoney(priceMoney))
				{
					// Sets the capped value, matching the amount that is charged.
					moneyInfo.Count.OnNext(UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Min(moneyCapacity, have)));
				}
				else
				{
					command.OnError(ERROR_BUY_MONEY_NOT_ENOUGH_MONEY);
					return false;
				}
			}
			UserInfo.MoneyCount crystals = userInfo.Money.Find(money => money.Code == "2");
			crystals.Count.OnNext(crystals.Count.CurrentValue - UnityEngine.Mathf.CeilToInt(cost));
			return true;
		}

		#endregion
	}
}
