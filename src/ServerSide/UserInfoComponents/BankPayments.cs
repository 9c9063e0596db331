/*
 * Keeps the player's bank purchase history and drives consumable purchases through the MRGS bank
 * controller. Purchase requests arrive as command-stream events: a loader is shown and the
 * controller buys the SKU. Success or failure events then hide the loader, show newly gained money
 * and run once any callback registered for that SKU. UpdateData refreshes premium state, payment
 * counters and the map of bought bank item ids to purchase times. CanBuy uses that map to hide
 * one-time offers already bought and to hold back common items until the one-time offer on their
 * slot is bought.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using BaseScene;
using Tools;
using Tools.MRGS;
using ServerData;
using UI.Screens;
using Yarx;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;

namespace ServerSide.UserInfoComponents
{
	public class BankPayments : IDisposable
	{
		public const string PAYMENTS_KEY = "bankPayments";
		public const string EVENT_BANK_PAYMENTS_UPDATED = "BankPayments.BankPaymentsUpdated";
		public const string EVENT_PAYMENT_SUCCESS = "BankPayments.eventPaymentSuccess";
		public const string EVENT_PAYMENT_FAIL = "BankPayments.eventPaymentFail";
		public const string EVENT_BUY_CONSUMABLE = "BankPayments.eventBuyConsumable";
		public const string EVENT_BUY_CONSUMABLE_WITH_CALLBACK = "BankPayments.eventBuyConsumableWithCallbacl";
		public const string EVENT_BANK_ITEM_BOUGHT = "BankPayments.eventBankItemBought";

		public readonly UnityBehavior<int> TotalPaymentsCount = new UnityBehavior<int>(0);
		public readonly UnityBehavior<DateTime> LastPaymentTime = new UnityBehavior<DateTime>(DateTime.MinValue);

		public readonly Premium Premium;

		/// <summary>
		/// Maps bank item id to purchase time; replaced wholesale by UpdateData and extended
		/// locally by AddPayment.
		/// </summary>
		private readonly Dictionary<int, DateTime> _completedBankPayments = new Dictionary<int, DateTime>();
		/// <summary>
		/// Holds one pending callback per SKU; a new request for the same SKU replaces the older
		/// callback.
		/// </summary>
		private readonly Dictionary<string, Action<bool>> _resultCallbacks = new Dictionary<string, Action<bool>>();

		private readonly MrgsBankController _mrgsBankController;
		private CompositeDisposable _subscriptions;
		/// <summary>
		/// Fallback start for the video cooldown when the video item was never bought.
		/// </summary>
		private DateTime _userRegistrationTime;

		public BankPayments(MrgsBankController mrgsBankController, UnityBehavior<double> userRegistrationTime)
		{
			_mrgsBankController = mrgsBankController;
			// Premium reads AvailableBankItems, which goes through _mrgsBankController, so that
			// field must be assigned first.
			Premium = new Premium(AvailableBankItems);
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<string>(EVENT_BUY_CONSUMABLE, OnBuyConsumable),	
				CommandsStreams.Main.Subscribe<string, Action<bool>>(EVENT_BUY_CONSUMABLE_WITH_CALLBACK, OnBuyConsumableWithCallback),
				CommandsStreams.Main.Subscribe<Dictionary<string, object>>(EVENT_PAYMENT_SUCCESS, OnPaymentSuccess),
				CommandsStreams.Main.Subscribe<string>(EVENT_PAYMENT_FAIL, OnPaymentFail),
				userRegistrationTime.Subscribe(time => { _userRegistrationTime = time.CreateFromUnixTime(); })
			};
		}

		public ReactiveList<ConsumableBankItem> AvailableBankItems
		{
			get { return _mrgsBankController.AvailableConsumableProducts; }
		}

		public void Dispose()
		{
			Premium.Dispose();
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public void UpdateData(Dictionary<string, object> data)
		{
			Premium.UpdateData(data);
			TotalPaymentsCount.OnNext(JsonUtils.JsonGetInt("paymentsCount", data, 0));
			LastPaymentTime.OnNext(JsonUtils.JsonGetInt("lastPayment", data, 0).CreateFromUnixTime());

			// Without the payments key, the previous history is kept and no update event is sent.
			if (!data.ContainsKey(PAYMENTS_KEY)) return;
			var payments = JsonUtils.JsonGetDict(PAYMENTS_KEY, data);
			_completedBankPayments.Clear();
			foreach (var kvp in payments)
			{
				var payment = kvp.Value.CastToDictonary();
				var time = JsonUtils.JsonGetInt("time", payment, 0);
				// Keys must be numeric bank item ids; int.Parse throws otherwise.
				_completedBankPayments.Add(int.Parse(kvp.Key), time.CreateFromUnixTime());
			}

			CommandsStreams.Main.OnNext(EVENT_BANK_PAYMENTS_UPDATED);
		}

		public void AddPayment(int bankItemId)
		{
			// Records the purchase at local current time until the next server payload replaces
			// the history.
			_completedBankPayments[bankItemId] = TimeManager.Get().Now;
			CommandsStreams.Main.OnNext(EVENT_BANK_PAYMENTS_UPDATED);
		}

		public bool CanBuy(BankItem bankItem)
		{
			var storage = Storage.GetStorage();
			switch (bankItem.Type)
			{
				case BankItem.TypeE.oneTimeOffer:
				{
					// Link payments may have no SKU, so they also count as purchasable.
					var isLinkPayment = bankItem.PaymentTypes.Any(item => item.PaymentTypesIsLink());
					var hasSku = bankItem.Sku.IsNonEmpty() || isLinkPayment;
					// A one-time offer can be bought only once: any recorded payment for its id
					// blocks it.
					return hasSku && !_completedBankPayments.ContainsKey(bankItem.Id);
				}
				case BankItem.TypeE.common:
				{
					// Common items on a slot stay blocked until the one-time offer on the same
					// slot is bought; with no such offer, they only need a SKU.
					var entryOfferOnSlot = storage.BankItems.FindValue(item => item.Slot == bankItem.Slot && item.Type == BankItem.TypeE.oneTimeOffer);
					return bankItem.Sku.IsNonEmpty() && (entryOfferOnSlot == null || _completedBankPayments.ContainsKey(entryOfferOnSlot.Id));
				}
				case BankItem.TypeE.premium:
					return true;
				default:
					return false;
			}
		}

		public DateTime GetPurchaseTime(int bankItemId)
		{
			// DateTime.MinValue means the item was never bought.
			return _completedBankPayments.ContainsKey(bankItemId) ? _completedBankPayments[bankItemId] : DateTime.MinValue;
		}

		private void OnPaymentSuccess(Dictionary<string, object> data)
		{
			LoaderScreenController.HideLoader(this);

			var storage = Storage.GetStorage();
			var userInfo = UserInfo.GetUserInfo();
			// The payload holds the new money totals per money type key, and the bought amount is
			// the difference from the current count. For example, 150 received with 100 held shows
			// 50; zero or negative differences are skipped.
			var money = JsonUtils.JsonGetDict("money", data);
			var boughtMoney = new List<Money.MoneyStruct>();
			foreach (var kvp in money)
			{
				var count = kvp.Value.CastToInt();
				var userMoneyCount = userInfo.GetMoneyCount(kvp.Key);
				var marketCount = count - userMoneyCount;
				if (marketCount > 0)
				{
					boughtMoney.Add(new Money.MoneyStruct(storage, int.Parse(kvp.Key), marketCount));
				}
			}
			// Keeps the popup from being stacked on another popup of the same type.
			if (boughtMoney.Count > 0 && UIManager.GetTopScreen() != ScreenType.GetResourcePopup)
			{
				UIManager.OpenScreen(ScreenType.GetResourcePopup, boughtMoney, false);
			}

			// The bought event still fires, with -1, when the id is missing.
			var bankItemId = JsonUtils.JsonGetInt("bankItemId", data, -1);
			var sku = JsonUtils.JsonGetString("rateId", data, string.Empty);
			CommandsStreams.Main.OnNext(EVENT_BANK_ITEM_BOUGHT, bankItemId);
			NotifyPaymentResult(sku, true);
		}

		private void OnPaymentFail(string sku)
		{
			LoaderScreenController.HideLoader(this);
			NotifyPaymentResult(sku, false);
		}

		private void OnBuyConsumable(string sku)
		{
			LoaderScreenController.ShowLoader(this, false);
			_mrgsBankController.BuyConsumable(sku);
		}

		private void OnBuyConsumableWithCallback(string sku, Action<bool> callback)
		{
			// The callback is stored before buying, so a result arriving during the purchase call
			// still finds it.
			_resultCallbacks[sku] = callback;
			OnBuyConsumable(sku);
		}

		private string GetPlatformBySky(string sku)
		{
			var currentPlatform = BankItem.GetCurrentPlatform();
			var storage = Storage.GetStorage();
			//Проверяем обычные офферы
			var bankItem = storage.BankItems.FindValue(item => item.Sku == sku);
			if (bankItem != null)
			{
				var bankPaymentChoice = bankItem.PaymentTypes.Find(item => item.ItemsType == currentPlatform);
				return bankPaymentChoice != null ? bankPaymentChoice.Platform : string.Empty;
			}
			//Проверяем оффер со скидкой
			var discountOffer = storage.Offers.FindValue(item => item.DiscountSku == sku);
			if (discountOffer != null)
			{
				var discountPaymentChoice = discountOffer.DiscountPaymentTypes.Find(item => item.AndroidRateId() == sku || item.IosRateId() == sku);
				return discountPaymentChoice != null ? discountPaymentChoice.Choice : string.Empty;
			}
			//Проверяем оффер без скидки
			var offer = storage.Offers.FindValue(item => item.Sku == sku);
			if (offer != null)
			{
				var choice = offer.PaymentTypes.Find(item => item.AndroidRateId() == sku || item.IosRateId() == sku);
				return choice != null ? choice.Choice : string.Empty;
			}
			return string.Empty;
		}

		private void NotifyPaymentResult(string sku, bool success)
		{
			if (_resultCallbacks.ContainsKey(sku))
			{
				// The callback is invoked and then removed, so each one runs at most once.
				_resultCallbacks[sku](success);
				_resultCallbacks.Remove(sku);
			}
		}

		public static BankItem GetVideoBankItem()
		{
			var storage = Storage.GetStorage();

			// Returns the first bank item in the mining location that offers a video payment type.
			return storage.BankItems.FindValue(item => item.Location == BankItem.LocationE.mining && item.PaymentTypes.Any(choiceItem => choiceItem.PaymentTypesIsVideo()));
		}

		public DateTime GetVideoOfferCooldownEnd()
		{
			var videoBankItem = GetVideoBankItem();
			if (videoBankItem == null) return DateTime.MinValue;
			// Find cannot miss here, because GetVideoBankItem only returns items that have a video
			// payment type.
			var video = videoBankItem.PaymentTypes.Find(item => item.PaymentTypesIsVideo()).PaymentTypesAsVideo();
			var purchaseTime = _completedBankPayments.ContainsKey(videoBankItem.Id) ? _completedBankPayments[videoBankItem.Id] : _userRegistrationTime;
			// Example: a user who registered at time T and never watched, with a one-hour
			// cooldown, gets T + 1 h.
			return purchaseTime + video.Cooldown;
		}
	}
}
