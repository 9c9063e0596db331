/*
 * Drives a LegacyAnimator "isNew" flag that is true while any special offer has an active discount
 * and Active status. The flag is recomputed whenever the user's offer list changes or the special
 * offers screen closes, and the subscriptions that trigger this exist only while the component is
 * enabled.
 */
using Common.LegacyAnimator;
using ServerSide;
using Yarx;

#region

using Assets.Scripts.Common;
using UnityEngine;

#endregion

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// The animator is fetched in Awake, so it must be on the same GameObject; this attribute makes
    /// sure it is.
    /// </summary>
    [RequireComponent(typeof(global::Common.LegacyAnimator.LegacyAnimator))]
    public class OffersTerminalHudController : MonoBehaviour
    {
        private global::Common.LegacyAnimator.LegacyAnimator _animator;
        private CompositeDisposable _subscriptions;

        #region Base Implementation

        private void Awake()
        {
            _animator = GetComponent<global::Common.LegacyAnimator.LegacyAnimator>();
        }

        private void OnEnable()
        {
            var userInfo = UserInfo.GetUserInfo();
            // Both subscriptions are created on every enable and disposed on disable, so a
            // disabled HUD receives no updates until it is enabled again and the next event
            // arrives.
            _subscriptions = new CompositeDisposable
            {
                userInfo.SpecialOffers.Offers.Subscribe(OnOffersChanged),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        #endregion

        #region Events

        private void OnOffersChanged(Yarx.Subjects.ReactiveListCommand listCommand, ServerSide.UserInfoComponents.SpecialOfferInfo[] offers)
        {
            UpdateHud();
        }

        /// <summary>
        /// Only closing the special offers screen triggers a refresh; other screens are ignored.
        /// </summary>
        private void OnScreenClosed(ScreenType screenType)
        {
            if (screenType == ScreenType.SpecialOffers)
            {
                UpdateHud();
            }
        }
        #endregion


        #region Methods
        private void UpdateHud()
        {
            var userInfo = UserInfo.GetUserInfo();
            bool readyToShow = false;
            foreach(var offer in userInfo.SpecialOffers.Offers)
            {

                // The flag is OR-ed over all offers, so one qualifying offer is enough, and an
                // empty list leaves it false.
                readyToShow |= offer.IsDiscountActive && offer.Status.CurrentValue == ServerSide.UserInfoComponents.SpecialOfferInfo.StatusType.Active;
            }
            _animator.SetBool("isNew", readyToShow);
        }

        #endregion
    }
}
