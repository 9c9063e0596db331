/*
 * Shows special-offer buttons from a widget pool, either at once or through a queue that shows one
 * animated button per timeout. ShowWithAnimation and ForceShow both skip offers that are already
 * on screen or waiting. Update is not called from inside this class. Each time its timeout has
 * passed, it takes the highest-ranked queued offer by OffersComparer and shows it, then re-sorts
 * every visible widget and releases those beyond the first four. Two offers count as the same when
 * OfferType and Context match, which is how duplicates are rejected and how RemoveOffer finds what
 * to drop.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.Screens.Common;
using ServerSide.Time;
using UnityEngine;

namespace UI.Screens.SpecialOffers
{
    public class OfferButtonShower
    {
        private const int MAX_OFFERS_SHOWN = 4;

        private readonly MonoBehaviourPool<SpecialOfferWidget> _offersPool;

        /// <summary>
        /// Offers waiting to be shown; the order of this list does not matter, because each pick
        /// re-ranks it with the comparer.
        /// </summary>
        private readonly List<OfferAdapter> _showingQueue = new List<OfferAdapter>();

        private readonly float _showingTimeout;

        /// <summary>
        /// Starts at float.MinValue so the first Update after construction shows a queued offer
        /// without waiting a full timeout.
        /// </summary>
        private float _lastItemShowingTime = float.MinValue;

        private OffersComparer _offerComparer = new OffersComparer();

        public OfferButtonShower(MonoBehaviourPool<SpecialOfferWidget> offersPool, float showingTimeout)
        {
            _showingTimeout = showingTimeout;
            _offersPool = offersPool;
        }

        public void ShowWithAnimation(OfferAdapter offer)
        {
            if (IsShown(offer))
                return;

            _showingQueue.Add(offer);
        }

        [UsedImplicitly]
        public void ForceShow(OfferAdapter offer)
        {
            if (IsShown(offer))
                return;

            // Bypasses the queue, the appearance animation and the re-sort, so a forced button can
            // exceed the four-button limit until the next queued show trims the list.
            Show(offer, false);
        }

        public void HideAll()
        {
            _offersPool.ReleaseAll();
        }

        public void RemoveOffer(OfferAdapter offer)
        {
            // Only the first match in the pool and the first match in the queue are removed; the
            // IsShown checks keep duplicates out of both.
            var itemToRelease =
                _offersPool.UsedItems.FirstOrDefault(shownOffer => IsEqualOffer(offer, shownOffer.OfferAdapter));

            if (itemToRelease != null)
            {
                _offersPool.Release(itemToRelease);
            }

            var itemToRemove = _showingQueue.FirstOrDefault(shownOffer => IsEqualOffer(shownOffer, offer));
            if (itemToRemove != null)
            {
                _showingQueue.Remove(itemToRemove);
            }
        }

        [UsedImplicitly]
        public void Update()
        {
            // Shows at most one offer per call, and only after more than _showingTimeout has
            // passed, so several queued offers appear one interval apart rather than together.
            if (_lastItemShowingTime + _showingTimeout < GameTime.Time && _showingQueue.Count > 0)
            {
                _lastItemShowingTime = GameTime.Time;
                ShowNextOffer();
            }
        }

        private void Show(OfferAdapter offer, bool shouldShowAppearance)
        {
            var newWidget = _offersPool.Take();
            newWidget.Init(offer, shouldShowAppearance);
            offer.MarkAsShown();
        }

        private void ShowNextOffer()
        {
            // Descending order puts first the offer that compares greatest: the latest StartTime
            // or, among simple offers with the same time, the lowest Order.
            var toShow = _showingQueue.OrderByDescending(someOffer => someOffer, _offerComparer)
                .First();

            Show(toShow, true);

            // Runs after the new widget is taken, so that widget is ranked with the rest and is
            // itself released if it ranks fifth or lower.
            UpdateSortingAndHideRedundant();

            _showingQueue.Remove(toShow);
        }

        private void UpdateSortingAndHideRedundant()
        {
            var usedWidgets =
                _offersPool.UsedItems.OrderByDescending(button => button, _offerComparer).ToList();

            // Widgets ranked 0 to 3 get sibling indices 0 to 3; with six used widgets, the next
            // loop releases the last two.
            for (int i = 0; i < Mathf.Min(MAX_OFFERS_SHOWN, usedWidgets.Count); i++)
            {
                usedWidgets[i].transform.SetSiblingIndex(i);
            }

            for (int i = MAX_OFFERS_SHOWN; i < usedWidgets.Count; i++)
            {
                _offersPool.Release(usedWidgets[i]);
            }
        }

        private bool IsShown(OfferAdapter offer)
        {
            return _offersPool.UsedItems.Any(item => IsEqualOffer(offer, item.OfferAdapter)) ||
                   _showingQueue.Any(shownOffer => IsEqualOffer(shownOffer, offer));
        }

        private static bool IsEqualOffer(OfferAdapter offer, OfferAdapter otherOffer)
        {
            return offer.OfferType == otherOffer.OfferType && offer.Context == otherOffer.Context;
        }

        public void HideAllExpired()
        {
            // Widgets are gathered first and released afterwards, so UsedItems is not changed
            // while it is being enumerated.
            var toRelease = new List<SpecialOfferWidget>();
            if (_offersPool.UsedItems != null && _offersPool.UsedItems.Count > 0)
                foreach (var widget in _offersPool.UsedItems)
                    if (widget.IsExpired)
                        toRelease.Add(widget);

            _offersPool.Release(toRelease);
        }
    }
}
