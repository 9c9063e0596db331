/*
 * Premium subscription screen. On enable it fills the main tab and the info tab from the premium
 * settings and the big offer, sets the price state, subscribes to premium state, bank item changes
 * and purchase events, and sends its background as the character camera target. On disable it
 * disposes those subscriptions and resets the camera target. The big offer button sends the
 * offer's SKU to the payment stream, and a purchase event carrying the big offer's id opens a
 * resource popup flagged for premium.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Tools.MRGS;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using BankItem = ServerData.BankItem;


namespace UI.Screens.Bank
{
	[UiScreen(Type = ScreenType.Premium)]
	public class PremiumScreen : MonoBehaviour
	{
		[SerializeField]
		private PremiumTimer _timer;
		[SerializeField]
		private Text _bigOfferPriceLabel;

		[Header("Main tab")]
		[SerializeField]
		private Text _gemsPerDayLabel;
		[SerializeField]
		private Text _totalGemsLabel;

		[SerializeField]
		private Text _additionalConsumables;


		[Header("Info tab")]

		[SerializeField]
		private SetPhrase _gemsReward;

		[SerializeField]
		private SetPhrase _additionalConsumablesInfo;

		[SerializeField]
		private List<SetPhrase> _bigOfferDurationLabels;

		[SerializeField]
		private RawImage _backround;

		private CompositeDisposable _subscriptions;

		private Animator _animator;

		private bool _isInfo;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		private void OnEnable()
		{
			FillPremiumInformation();
			FillPriceLabels();
			var userInfo      = ServerSide.UserInfo.GetUserInfo();
			_subscriptions = new CompositeDisposable {
				userInfo.Bank.Premium.IsActive.Subscribe(OnPremiumStateChanged),
				ServerSide.UserInfo.GetUserInfo().Bank.AvailableBankItems.Subscribe(OnBankItemsChange),
				CommandsStreams.Main.Subscribe<int>("BankPayments.eventBankItemBought", OnBankItemBought)
			};
			// Sends the background RawImage together with the Premium screen type as the camera
			// target. OnDisable posts the matching reset.
			CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", _backround, ScreenType.Premium);
		}

		private void OnBankItemBought(int bankItemId)
		{
			var bigOfferBankItem     = UserInfo.GetUserInfo().Bank.Premium.BigOffer.BankItem.StorageItem;
			// Only a purchase of the big offer opens the popup. Other items bought while this
			// screen is open are ignored here.
			if (bankItemId == bigOfferBankItem.Id)
			{
				var popupArgs = new GetResourcePopupArgs();
				popupArgs.ShowPrem = true;
				UIManager.OpenScreen(ScreenType.GetResourcePopup, popupArgs, false);
			}
		}

		/// <summary>
		/// Any change to the list refills both the information and the prices, because the big
		/// offer's item and localized price are read from the user's bank on each fill.
		/// </summary>
		private void OnBankItemsChange(ReactiveListCommand command, ConsumableBankItem[] bankItems)
		{
			FillPremiumInformation();
			FillPriceLabels();
		}

		private void OnDisable()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);

			CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
		}

		[UsedImplicitly]
		public void OnBigOfferClick()
		{
			var bigOfferSku = UserInfo.GetUserInfo().Bank.Premium.BigOffer.BankItem.StorageItem.Sku;
			CommandsStreams.Main.OnNext("BankPayments.eventBuyConsumable", bigOfferSku);
		}

		[UsedImplicitly]
		public void OnInfoButtonClick()
		{
			// Switches between the main tab and the info tab through the animator's "isInfo" bool,
			// flipping the stored flag on each click.
			_isInfo = !_isInfo;
			_animator.SetBool("isInfo", _isInfo);
		}

		/// <summary>
		/// Scans the premium skills for the code "ADDITIONAL_FREE_FIGHT_ITEMS" and returns the
		/// first match's value, or 0 when there is no match.
		/// </summary>
		private int GetAdditionalGrenadesCount()
		{
			var storage     = Storage.GetStorage();
			var premiumInfo = storage.PremiumSettings;
			for (int i = 0; i < premiumInfo.Skills.Count; i++)
			{
				var skillFromList = premiumInfo.Skills[i];
				if (skillFromList.Skill.Code == "ADDITIONAL_FREE_FIGHT_ITEMS")
				{
					return skillFromList.Value;
				}
			}

			return 0;
		}

		private void FillPremiumInformation()
		{
			var storage = Storage.GetStorage();
			// Only the first daily bonus entry is used, read as money, so the list must contain at
			// least one entry.
			var firstDailyBonus = storage.PremiumSettings.DailyBonus[0].DataAsMoney();
			var gemsDailyBonus = firstDailyBonus.Data.Money;
			var bigOfferSettings = UserInfo.GetUserInfo().Bank.Premium.BigOffer.BankItem.StorageItem;
			// The day count comes from the big offer's first bonus, read as a premium duration.
			// TotalDays is a double: 30 days at 10 gems a day gives 300, and a 7.5-day duration
			// would show 75 gems while the duration labels are cast down to 7.
			var daysCount = bigOfferSettings.Bonus.First().DataAsPremium().Duration.TotalDays;
			var bigOfferTotalPriceInGems = daysCount * gemsDailyBonus;
			_gemsPerDayLabel.text = "+" + gemsDailyBonus;
			_totalGemsLabel.text = bigOfferTotalPriceInGems.ToString();
			_additionalConsumables.text = "+" + GetAdditionalGrenadesCount();
			_gemsReward.UpdatePhrase(gemsDailyBonus, bigOfferTotalPriceInGems);
			_additionalConsumablesInfo.UpdatePhrase(GetAdditionalGrenadesCount());
			foreach (var label in _bigOfferDurationLabels)
			{
				label.UpdatePhrase((int)daysCount);
			}
		}

		private void FillPriceLabels()
		{
			var userInfo = ServerSide.UserInfo.GetUserInfo();
			var premium = userInfo.Bank.Premium;
			_bigOfferPriceLabel.text = premium.BigOffer.BankItem.LocalizedPrice;
			// "isNoPrice" is set when either the small offer or the big offer still has no
			// localized price, even though only the big offer's price is written to a label.
			_animator.SetBool("isNoPrice", !premium.SmallOffer.BankItem.LocalizedPrice.IsNonEmpty() || !premium.BigOffer.BankItem.LocalizedPrice.IsNonEmpty());
		}

		private void OnPremiumStateChanged(bool isActive)
		{
			_timer.gameObject.SetActive(isActive);
		}

    }
}
