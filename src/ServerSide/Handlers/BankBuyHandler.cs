/*
 * Exchanges one money type for another at a price taken from the storage's energy settings,
 * reports through the command callbacks, then silences them.
 */
using System.Collections.Generic;
using ServerSide.Commands;
using ServerData;

namespace ServerSide.Handlers
{
	public class BankBuyHandler : BaseHandler
	{
		public const string ERROR_NOT_ENOUGH_MONEY = "BankBuyHandler.ERROR_NOT_ENOUGH_MONEY";

		public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
		{
			var bankBuyCommand = command as BankBuyCommand;
			if (bankBuyCommand == null)
			{
				UnityEngine.Debug.LogError("Wrong command type");
				return false;
			}

			var userInfo = UserInfo.GetUserInfo();
			var storage = Storage.GetStorage();
			// PriceId is 1-based, so PriceId 1 reads MoneyPrices[0].
			int priceIndex = bankBuyCommand.PriceId - 1;
			var moneyPrice = storage.EnergySettings.MoneyPrices[priceIndex];

			if (!userInfo.HasEnoughResource(moneyPrice.PriceType.Code, moneyPrice.Price))
			{
				bankBuyCommand.OnError(ERROR_NOT_ENOUGH_MONEY);
				RemoveCommandCallbacks(bankBuyCommand);
				return false;
			}

			// The affordability check above runs regardless of updateKeys. Only the spend and the
			// add are skipped when "money" is excluded, and OnSuccess still fires.
			if (ShouldUpdate("money", updateKeys))
			{
				userInfo.SpendMoney(new UserInfo.MoneyCount(false, moneyPrice.PriceType.Code.ToString(), moneyPrice.Price));
				userInfo.AddMoney(new UserInfo.MoneyCount(false, moneyPrice.MoneyType.Code.ToString(), moneyPrice.Money));
			}

			bankBuyCommand.OnSuccess(new Dictionary<string, object>());
			RemoveCommandCallbacks(bankBuyCommand);
			return true;
		}

		private void RemoveCommandCallbacks(CommandBase command)
		{
			command.OnSuccess = data => { };
			command.OnError = message => { };
		}
	}
}
