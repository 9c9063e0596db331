using System;
using Assets.Scripts.Common;
using Common.Scheduler;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UI.Screens.Mail;
using UnityEngine;
using Yarx;

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// The offer buttons of the base screen: a widget for each active offer whose discount runs,
    /// revealed one at a time by the shower, and released once its offer ends; the premium offer
    /// and the premium's daily gems while their state says so.
    /// </summary>
    public class OfferButtonsController : MonoBehaviour
    {
        [SerializeField] private SpecialOfferWidget _offerButton;
        [SerializeField] private RectTransform _offerButtonsParent;
        [SerializeField] private float _showingTimeout;

        private OfferButtonShower _offerButtonShower;
        private PremiumButtonStateController _premiumState;
        private ChestEventButtonStateController _chestEventState;
        private CompositeDisposable _subscriptions;
        private IDisposable _chestEventSubscription;
        private IDisposable _eventsSubscription;

        /// <summary>
        /// The chest event's end is told from Awake to OnDestroy, so the chest screens over the
        /// base screen hear it while this row is hidden.
        /// </summary>
        private void Awake()
        {
            _offerButtonShower = new OfferButtonShower(new MonoBehaviourPool<SpecialOfferWidget>(_offerButton, _offerButtonsParent), _showingTimeout);
            var scheduler = SchedulerBehaviour.GetScheduler();
            _premiumState = new PremiumButtonStateController(Storage.GetStorage().Settings.DayStartOffset, scheduler, UserInfo.GetUserInfo().PremiumInfo);
            _chestEventState = new ChestEventButtonStateController(scheduler);
            _chestEventSubscription = _chestEventState.ShouldShowChestEventOffer.Subscribe((active, wasActive) =>
            {
                if (wasActive && !active)
                {
                    CommandsStreams.Main.OnNext("OfferButtonsController.ChestEventFinished");
                }
            });
            _eventsSubscription = CommandsStreams.Main.Subscribe(UserEvents.EVENT_EVENTS_UPDATED, _chestEventState.TryUpdateChestEventState);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _eventsSubscription);
            Utils.DisposeAndSetNull(ref _chestEventSubscription);
            Utils.DisposeAndSetNull(ref _chestEventState);
            Utils.DisposeAndSetNull(ref _premiumState);
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(ServerSide.UserInfoComponents.SpecialOffers.EVENT_OFFERS_UPDATED, UpdateOffers),
                CommandsStreams.Main.Subscribe(SpecialOfferWidget.EVENT_OFFER_EXPIRED, _offerButtonShower.HideAllExpired),
                _premiumState.ShouldShowPremiumOffer.Subscribe(show => Show(new OfferAdapter(OfferButtonType.Premium, null, DateTime.MinValue), show)),
                _premiumState.ShouldShowDailyBonus.Subscribe(show => Show(new OfferAdapter(OfferButtonType.DailyGemsReward, null, DateTime.MinValue),
                    show && PremiumController.ShouldShowDailyReward()))
            };
            UpdateOffers();
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Update()
        {
            _offerButtonShower.Update();
        }

        /// <summary>
        /// The offer itself is the button's context, so the same offer is never queued twice. Helicopter
        /// offers have their own button.
        /// </summary>
        private void UpdateOffers()
        {
            foreach (SpecialOfferInfo offer in UserInfo.GetUserInfo().SpecialOffers.Offers)
            {
                Show(new OfferAdapter(OfferButtonType.SimpleOffer, offer, offer.StartTime), offer.IsActive && offer.IsDiscountActive && !OffersUtils.IsHelicopterBonus(offer));
            }
        }

        private void Show(OfferAdapter offerButton, bool show)
        {
            if (show)
            {
                _offerButtonShower.ShowWithAnimation(offerButton);
            }
            else
            {
                _offerButtonShower.RemoveOffer(offerButton);
            }
        }
    }
}
