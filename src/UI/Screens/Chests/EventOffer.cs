/*
 * Base view for a purchasable event bank offer. UpdateSlot stores the bank item, shows its
 * localized price and syncs the animator. The animator is synced again on every events update
 * while enabled and after a purchase attempt. It marks a price that has not loaded and whether the
 * active chest event already lists the item's id among its payments.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using Tools.MRGS;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.Chests
{
    public class EventOffer : MonoBehaviour
    {
        protected ConsumableBankItem _bankItem;

        [SerializeField]
        protected Text _priceLabel;

        [SerializeField]
        private Animator _animator;

        private const string IS_PURCHASED_ANIMATION = "isPurchased";
        private const string IS_PRICE_NOT_LOADED = "isPriceNotLoaded";
        private static readonly int IsPriceNotLoaded = Animator.StringToHash("isPriceNotLoaded");
        private static readonly int IsPurchased = Animator.StringToHash("isPurchased");

        private CompositeDisposable _subscriptions;

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("Events.EventsUpdated", UpdateAnimator)
            };
        }

        /// <summary>
        /// Virtual so subclasses can add their own labels; they call base to keep the price and
        /// animator in sync.
        /// </summary>
        public virtual void UpdateSlot(ConsumableBankItem bankItem)
        {
            _bankItem = bankItem;

            _priceLabel.text = _bankItem.LocalizedPrice;

            UpdateAnimator();
        }

        /// <summary>
        /// An empty localized price sets isPriceNotLoaded; when no chest event is active, the
        /// purchased flag is left as it was.
        /// </summary>
        private void UpdateAnimator()
        {
            if (_animator == null || _bankItem.StorageItem == null)
            {
                return;
            }

            _animator.SetBool(IsPriceNotLoaded, _bankItem.LocalizedPrice.IsEmpty());

            var events = UserInfo.GetUserInfo().Events;
            if (!events.HasActiveChestEvents)
            {
                return;
            }

            var payments = events.ActiveChestEvent.Payments;
            var isPurchased = payments.Contains(_bankItem.StorageItem.Id);
            _animator.SetBool(IsPurchased, isPurchased);
        }

        [UsedImplicitly]
        public virtual void OnBuyClick()
        {
            CommandsStreams.Main.OnNext(
                "BankPayments.eventBuyConsumableWithCallbacl",
                _bankItem.StorageItem.Sku,
                new Action<bool>(_ =>
                {
                    UpdateAnimator();
                }),
                PaymentContext.Common
            );
        }

        private void OnDisable()
        {
            // Ends the events subscription made in OnEnable.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
