/*
 * Offer button that works in one of three modes, chosen by OfferAdapter.OfferType: premium, daily
 * gems reward, or a single special offer. Init(OfferAdapter, bool) drops earlier subscriptions,
 * sets animator state and runs the setup for that mode. In simple-offer mode it subscribes to the
 * offer's status, and Update counts down the discount every frame. When the offer is Completed or
 * Rewarded, or its discount stops being active, MarkExpired sets IsExpired, posts
 * EVENT_OFFER_EXPIRED on the main command stream and clears _offerInfo. OnClick routes on the same
 * type.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide.UserInfoComponents;
using UI.Screens.Mail;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.SpecialOffers
{
	[RequireComponent(typeof(Animator))]
	public class SpecialOfferWidget : SpecialOfferIcon
	{
		/// <summary>
		/// MarkExpired posts this same string on CommandsStreams.Main.
		/// </summary>
		public const string EVENT_OFFER_EXPIRED = "SpecialOfferWidget.EventOfferExpired";

		[SerializeField]
		private Text _timerLabel;

		[SerializeField]
		private Text _gemsCount;

		private Animator _animator;

		private SpecialOfferInfo _offerInfo;

		/// <summary>
		/// Holds the current offer's status subscription. It is disposed by the adapter Init and in
		/// OnDestroy.
		/// </summary>
		private CompositeDisposable _subscriptions;

		public OfferAdapter OfferAdapter { get; private set; }

		public bool IsExpired { get; private set; }

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnEnable()
		{
			if (OfferAdapter != null)
			{
				// Applies RewardState again each time the widget is enabled, but only after an
				// adapter has been set.
				_animator.SetInteger("RewardState", (int)OfferAdapter.OfferType);
			}
		}

		private void InitPremium()
		{
			// A null _offerInfo makes Update skip the countdown and expiry checks.
			_offerInfo = null;
			_image.gameObject.SetActive(value: true);
			_image.sprite = Tools.AtlasManager.Load(Storage.GetStorage().PremiumSettings.PremimOfferIcon);
		}

		public override void Init(SpecialOfferInfo offerInfo)
		{
			// The status subscription is created before base.Init. On the adapter path, the
			// previous set was already disposed at the start of Init(OfferAdapter, bool).
			_subscriptions = new CompositeDisposable
			{
				offerInfo.Status.Subscribe(OnStatusChanged)
			};
			_offerInfo = offerInfo;
			base.Init(offerInfo);
		}

		public void InitDailyReward()
		{
			_offerInfo = null;
			foreach (ServerData.Bonus item in Storage.GetStorage().PremiumSettings.DailyBonus)
			{
				if (!item.DataIsMoney())
				{
					continue;
				}
				ServerData.Money.MoneyStruct data = item.DataAsMoney().Data;
				// Uses the first money bonus whose type code prints as "2". If none matches, the
				// image and gem count keep their current values.
				if (data.MoneyType.Code.ToString() == "2")
				{
					LoadImage(data.MoneyType.RewardPicture);
					_gemsCount.text = "+" + data.Money;
					break;
				}
			}
		}

		public void Init(OfferAdapter offer, bool shouldShowAppearance)
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
			OfferAdapter = offer;
			_animator.SetInteger("RewardState", (int)offer.OfferType);
			// is1st comes directly from the caller's shouldShowAppearance flag.
			_animator.SetBool("is1st", shouldShowAppearance);
			switch (offer.OfferType)
			{
			case OfferButtonType.Premium:
				InitPremium();
				break;
			case OfferButtonType.DailyGemsReward:
				InitDailyReward();
				break;
			case OfferButtonType.SimpleOffer:
				Init(Utils.GetFromContext<SpecialOfferInfo>(offer.Context));
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		private void OnStatusChanged(SpecialOfferInfo.StatusType status)
		{
			// Completed and Rewarded both count as expiry. Every other status is ignored.
			if (status == SpecialOfferInfo.StatusType.Completed || status == SpecialOfferInfo.StatusType.Rewarded)
			{
				MarkExpired();
			}
		}

		private void Update()
		{
			if (_offerInfo != null)
			{
				if (_offerInfo.IsDiscountActive)
				{
					_timerLabel.text = Utils.ToHoursMinutesTimerString(_offerInfo.DiscountTimeLeft);
				}
				else
				{
					// An inactive discount also expires the widget, whatever the offer's status
					// is.
					MarkExpired();
				}
			}
		}

		private void MarkExpired()
		{
			IsExpired = true;
			CommandsStreams.Main.OnNext("SpecialOfferWidget.EventOfferExpired");
			// Clearing _offerInfo stops Update from firing MarkExpired again on every later frame.
			_offerInfo = null;
		}

		[UsedImplicitly]
		public void OnClick()
		{
			switch (OfferAdapter.OfferType)
			{
			case OfferButtonType.Premium:
				UIManager.OpenScreen(ScreenType.Premium);
				break;
			case OfferButtonType.DailyGemsReward:
				PremiumController.ReceiveDailyPremium();
				break;
			case OfferButtonType.SimpleOffer:
				_offerInfo.OpenDetailsScreen();
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
	}
}
