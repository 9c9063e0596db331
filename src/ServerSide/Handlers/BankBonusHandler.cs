/*
 * Grants the bonus of a bank item paid by video or link. It first checks that the item exists and
 * has such a payment type, and for the video item that its cooldown has passed. Every exit after
 * the type check replaces the command's callbacks with no-ops, so each callback fires at most once
 * from this handler.
 */
using System;
using System.Collections.Generic;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;
using ServerData;

namespace ServerSide.Handlers
{
	public class BankBonusHandler : BaseHandler
	{
		public const string ERROR_INVALID_BANK_ITEM_ID = "ERROR_INVALID_BANK_ITEM_ID";
		public const string ERROR_INVALID_BANK_ITEM_PAYMENT = "ERROR_INVALID_BANK_ITEM_PAYMENT";
		public const string ERROR_COOLDOWN = "ERROR_COOLDOWN";

		public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
		{
			var bankBonusCommand = command as BankBonusCommand;
			if (bankBonusCommand == null)
			{
				UnityEngine.Debug.LogError("Wrong command type");
				return false;
			}

			var storage = Storage.GetStorage();
			if (!storage.BankItems.ContainsKey(bankBonusCommand.BankItemId))
			{
				bankBonusCommand.OnError(ERROR_INVALID_BANK_ITEM_ID);
				RemoveCommandCallbacks(bankBonusCommand);
				return false;
			}

			var bankItem = storage.BankItems[bankBonusCommand.BankItemId];
			var paymentItem = bankItem.PaymentTypes.Find(item => item.PaymentTypesIsVideo() || item.PaymentTypesIsLink());
			if (paymentItem == null)
			{
				bankBonusCommand.OnError(ERROR_INVALID_BANK_ITEM_PAYMENT);
				RemoveCommandCallbacks(bankBonusCommand);
				return false;
			}

			UserInfo userInfo = UserInfo.GetUserInfo();

			// Only the item returned by BankPayments.GetVideoBankItem has a cooldown; other items
			// go straight to the bonus.
			if (bankItem == BankPayments.GetVideoBankItem())
			{
				DateTime currentTime = TimeManager.Get().Now;
				DateTime cooldownEndTime = userInfo.Bank.GetVideoOfferCooldownEnd();
				if (currentTime < cooldownEndTime)
				{
					bankBonusCommand.OnError(ERROR_COOLDOWN);
					RemoveCommandCallbacks(bankBonusCommand);
					return false;
				}
			}
			// Bonus parts are granted only for the keys updateKeys allows. The payment record
			// needs "bankPayments" separately, yet OnSuccess fires either way.
			GiveBonusIfNeeded(UserInfo.GetUserInfo(), bankItem.Bonus, updateKeys);
			if (ShouldUpdate("bankPayments", updateKeys))
			{
				userInfo.Bank.AddPayment(bankItem.Id);
			}
			bankBonusCommand.OnSuccess(new Dictionary<string, object>());
			RemoveCommandCallbacks(bankBonusCommand);
			return true;
		}

		private void RemoveCommandCallbacks(CommandBase command)
		{
			command.OnSuccess = data => { };
			command.OnError = message => { };
		}
	}
}
