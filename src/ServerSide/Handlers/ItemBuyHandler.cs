/*
 * Buys a storage item in the command's count at its discounted price. The items are added and the
 * money spent only for the keys updateKeys allows.
 */
using System.Collections.Generic;
using System.Linq;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using ServerData;

namespace ServerSide.Handlers
{
	public class ItemBuyHandler : BaseHandler
	{
		public const string ERROR_NOT_ENOUGH_MONEY = "ERROR_ITEM_BUY_NOT_ENOUGH_MONEY";

		public override bool Handle(CommandBase command, HashSet<string> updateKeys)
		{
			var handled = false;
			var itemBuyCommand = command as ItemBuyCommand;
			if (itemBuyCommand != null)
			{
				var item = Storage.GetStorage().Items[itemBuyCommand.ItemId];
				var userInfo = UserInfo.GetUserInfo();
				// The whole count is priced in one call to ItemExt.GetPriceWithDiscount.
				var price = ItemExt.GetPriceWithDiscount(item, itemBuyCommand.Count);
				// Failing the check returns false and leaves the original callbacks in place.
				if (!userInfo.CheckEnoughMoney(price))
				{
					itemBuyCommand.OnError(ERROR_NOT_ENOUGH_MONEY);
					return false;
				}
				if (ShouldUpdate("items", updateKeys))
				{
					userInfo.AddItem(item, itemBuyCommand.Count);
				}
				if (ShouldUpdate("money", updateKeys))
				{
					userInfo.SpendMoney(price);
				}
				itemBuyCommand.OnSuccess(new Dictionary<string, object>());
				handled = true;
				// After a success, later successes are ignored and later errors are only logged.
				itemBuyCommand.OnSuccess = data => { };
				itemBuyCommand.OnError = UnityEngine.Debug.LogError;
			}
			else
			{
				UnityEngine.Debug.Log("Missmatch command type");
			}
			return handled;
		}
	}
}
