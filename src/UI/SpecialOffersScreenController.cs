/*
 * Shows pending special offers one after another. An offer is a candidate while it is active and
 * not yet shown. ShouldSkipScreen is true when a screen other than Base is on top, or when no
 * candidate exists. The flow coroutine waits until its last offer screen is gone and no new-item
 * popup is on top. It then opens the highest-ranked candidate, leaving out helicopter bonuses, and
 * waits until that screen is on top. OnScreenClosed starts this flow on the main-thread coroutine
 * runner unless skipping applies.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Network;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.SpecialOffers;
using UnityEngine;

namespace UI
{
    public class SpecialOffersScreenController : AbstractScreenController
    {
        private ScreenType _screenType = ScreenType.GlobeScreen;
        /// <summary>
        /// Popups that take precedence: the flow pauses while any of them is the top screen.
        /// </summary>
        private readonly List<ScreenType> _screenTypes = new List<ScreenType>()
        {
            ScreenType.NewTechnologyPopup,
            ScreenType.NewCompanionPopup,
            ScreenType.NewQuestItemPopup
        };

        protected override ScreenType TargetScreenType
        {
            get { return _screenType; }
        }

        protected override IEnumerator FlowScreens(UserInfo userInfo)
        {
            return FlowOfferScreens(userInfo);
        }

        protected override bool ShouldSkipScreen(UserInfo userInfo)
        {
            var result = UIManager.GetTopScreen() != ScreenType.Base ||
                         !userInfo.SpecialOffers.Offers
                             .Where(info => info.IsActive)
                             .Where(CheckOffer)
                             .Any();

            return result;
        }
        
        private bool CheckOffer(SpecialOfferInfo offer)
        {
            return !offer.WasShown;
        }

        private IEnumerator FlowOfferScreens(UserInfo userInfo)
        {
            ScreenType screen = ScreenType.None;
            while (true)
            {
                // Waits for the previously opened offer screen to close and for any listed popup
                // to leave the top before choosing the next offer.
                while (UIManager.GetOpenedScreens().Contains(screen) || _screenTypes.Contains(UIManager.GetTopScreen()))
                {
                    yield return null;
                }
                
                var offerInfo = userInfo.SpecialOffers.Offers
                    .Where(info => info.IsActive && CheckOffer(info) && !OffersUtils.IsHelicopterBonus(info, -1))
                    .OrderByDescending(offer => offer, new OffersComparer())
                    .FirstOrDefault();

                if (offerInfo == null)
                {
                    yield break;
                }

                // A None result means no screen was opened, and the flow ends there instead of
                // retrying.
                screen = offerInfo.OpenDetailsScreen();

                if (screen == ScreenType.None)
                {
                    yield break;
                }
                
                // Waiting for the screen to reach the top lets the next pass's wait see it as
                // opened, so another offer is not picked at once.
                while (UIManager.GetTopScreen() != screen)
                {
                    yield return null;
                }

                yield return null;
            }
        }

        protected override void OnScreenClosed()
        {
            var userInfo = UserInfo.GetUserInfo();
            if (userInfo != null && !ShouldSkipScreen(userInfo))
            {
                Singleton<DoOnMainThread>.Instance.StartCoroutine(FlowOfferScreens(userInfo));
            }
        }
    }
}
