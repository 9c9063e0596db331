using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UnityEngine;
using Yarx;

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// The offer buttons of the base screen: a widget for each active offer whose discount runs,
    /// revealed one at a time by the shower, and released once its offer ends.
    /// </summary>
    public class OfferButtonsController : MonoBehaviour
    {
        [SerializeField] private SpecialOfferWidget _offerButton;
        [SerializeField] private RectTransform _offerButtonsParent;
        [SerializeField] private float _showingTimeout;

        private OfferButtonShower _offerButtonShower;
        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            _offerButtonShower = new OfferButtonShower(new MonoBehaviourPool<SpecialOfferWidget>(_offerButton, _offerButtonsParent), _showingTimeout);
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(ServerSide.UserInfoComponents.SpecialOffers.EVENT_OFFERS_UPDATED, UpdateOffers),
                CommandsStreams.Main.Subscribe(SpecialOfferWidget.EVENT_OFFER_EXPIRED, _offerButtonShower.HideAllExpired)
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
                var offerButton = new OfferAdapter(OfferButtonType.SimpleOffer, offer, offer.StartTime);
                if (offer.IsActive && offer.IsDiscountActive && !OffersUtils.IsHelicopterBonus(offer))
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
}
