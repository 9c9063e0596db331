/*
 * Special offer screen for an air defence unit. InitWithContext takes a SpecialOfferInfo and
 * routes the close button to this screen's close routine. It shows the offered unit's title and
 * model through the shared air defence model view and compares defence with the user's current
 * unit. The price is refreshed whenever bank products finish loading. OnDisable undoes the shared
 * state: it releases the camera target, reselects the user's current unit and clears the close
 * callback.
 */
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Helicopters;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.SpecialOffers
{
    [UiScreen(Type = ScreenType.AirDefenceOfferScreen)]
    public class AirDefenceOfferScreen : MonoBehaviour, IInitWithContext
    {
        private const string IS_PRICE_LOADED_BOOL = "isPriceLoaded";

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private SpecialOfferPrice _price;

        [SerializeField]
        protected Text _titleLabel;

        [SerializeField]
        private RawImage _rawImage;

        [SerializeField]
        protected HelicopterStatRow _defenceStatRow;

        [SerializeField]
        private CraftItemPart _bonus;

        private CompositeDisposable _subscriptions = new CompositeDisposable();
        private SpecialOfferInfo _offerInfo;
        private readonly AirDefenceProvider _airDefenceProvider = new AirDefenceProvider();

        public void InitWithContext(object context)
        {
            CommandsStreams.Main.OnNext("CloseButton.SetCloseCallback", (System.Action) CloseScreen);
            // Drops the subscriptions from any earlier init, so repeated calls do not stack price
            // listeners.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("MrgsBankController.EventProductsLoaded", UpdatePrice)
            };

            _offerInfo = Utils.GetFromContext<SpecialOfferInfo>(context);

            // The offered unit is read from the first bonus entry, which must be an air defence
            // bonus.
            var offerAirDefence = _offerInfo.StorageOffer.Bonus[0].DataAsAirDefenseBonus()
                .AirDefenseId;
            var userAirDefence = _airDefenceProvider.GetCurrent();

            _titleLabel.text = offerAirDefence.Title;

            ScreenModelView.SetCameraTarget(_rawImage, ScreenType.AirDefenceScreen);
            // Makes the shared air defence view show the offered unit; OnDisable sends the user's
            // current unit back.
            CommandsStreams.Main.OnNext("AirDefenceScreen.OnSelect", offerAirDefence);

            // Stats are drawn a frame later through DoFrameLater; userAirDefence may be null when
            // the user has no unit.
            StartCoroutine(Utils.DoFrameLater(this, () => ShowStats(userAirDefence, offerAirDefence)));

            // Called once directly so the price is shown even if products loaded before the
            // subscription existed.
            UpdatePrice();

            ShowModification(_offerInfo.StorageOffer);
        }

        private void ShowModification(Offers offer)
        {
            if (_bonus == null)
                return;

            // Only the first item bonus counts; with none, the bonus view is hidden.
            var modification = offer.Bonus
                .Where(b => b.DataIsItem())
                .Select(b => b.DataAsItem()).FirstOrDefault();
            var hasModification = modification != null;
            _bonus.gameObject.SetActive(hasModification);
            if (hasModification)
            {
                _bonus.Initialize(modification.Id);
            }
        }

        private void ShowStats(AirDefense left, AirDefense right)
        {
            // The bar's maximum is the offered unit's minimum defence, and the shown value is the
            // user's current defence, or 0 without a unit.
            _defenceStatRow.MaxValue = right.Defense.Data.MinValue;
            _defenceStatRow.UpdateView(left != null ? left.CurrentDefense : 0,
                _defenceStatRow.MaxValue);
        }

        private void CloseScreen()
        {
            // Both screens close and the plain air defence screen reopens, so the user lands back
            // on it rather than on the offer.
            UIManager.CloseScreen(ScreenType.AirDefenceOfferScreen);
            UIManager.CloseScreen(ScreenType.AirDefenceScreen);

            UIManager.OpenScreen(ScreenType.AirDefenceScreen);
        }

        [UsedImplicitly]
        public void OnBack()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
        }

        private void CloseOffer()
        {
            UIManager.CloseScreen(ScreenType.AirDefenceOfferScreen);
        }

        [UsedImplicitly]
        public void OnBuyClick()
        {
            // Both callbacks given to BuyOffer are CloseOffer, so either one closes only the offer
            // screen.
            ItemOfferView.BuyOffer(_offerInfo, CloseOffer, CloseOffer);
        }

        [UsedImplicitly]
        public void OnHelicopterInfoClick()
        {
            UIManager.OpenScreen(ScreenType.AirDefenceStaticInfoPopupScreen, null, false, false);
        }

        private void OnDisable()
        {
            ScreenModelView.UnsetCameraTarget(ScreenType.AirDefenceScreen);
            CommandsStreams.Main.OnNext("AirDefenceScreen.OnSelect", _airDefenceProvider.GetCurrent());
            CommandsStreams.Main.OnNext("CloseButton.SetCloseCallback", (System.Action) null);

            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void UpdatePrice()
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            // The price counts as loaded once at least one bank product is available; the price
            // view is reinitialized either way.
            bool loaded = userInfo.SpecialOffers.AvailableBankProducts.Count > 0;
            _animator.SetBool(IS_PRICE_LOADED_BOOL, loaded);
            _price.Init(_offerInfo.StorageOffer, _offerInfo.IsDiscountActive);
        }
    }

}
