/*
 * Lookups over the user's special offers and over the storage offer table, mostly classifying an
 * offer by its first bonus.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using System.Linq;

namespace UI.Screens.SpecialOffers
{
    public static class OffersUtils
    {
        /// <summary>
        /// Returns null when no active offer qualifies; with the default minLevel of -1, any
        /// helicopter with a level of 0 or more passes.
        /// </summary>
        public static SpecialOfferInfo GetHelicopterOffer(int minLevel = -1)
        {
            var userInfo = UserInfo.GetUserInfo();
            var offers = userInfo.SpecialOffers.Offers;
            var helicopterOffer = offers.FirstOrDefault(offer => IsHelicopterBonus(offer, minLevel) && IsActiveOffer(offer));
            return helicopterOffer;
        }

        public static bool IsActiveOffer(SpecialOfferInfo info)
        {
            return info.Status.CurrentValue == SpecialOfferInfo.StatusType.Active;
        }

        public static bool IsHelicopterBonus(SpecialOfferInfo info, int minLevel = -1)
        {
            // Offers without storage data or bonuses are never helicopter offers; only the first
            // bonus is inspected, so a helicopter in a later slot is ignored.
            if (info.StorageOffer == null || info.StorageOffer.Bonus.Count == 0)
            {
                return false;
            }

            var bonus = info.StorageOffer.Bonus[0];
            var isHelicopter = bonus.DataIsHelicopterBonus();
            if (isHelicopter)
            {
                var helicopter = bonus.DataAsHelicopterBonus().HelicopterId;
                // The comparison is strict: minLevel 2 accepts level 3 but not level 2.
                return isHelicopter && helicopter.Level > minLevel;
            }

            return false;
        }

        /// <summary>
        /// Returns the first active offer whose first bonus is an air defence, or null.
        /// </summary>
        public static SpecialOfferInfo GetAirDefenceOffer()
        {
            var offers = UserInfo.GetUserInfo().SpecialOffers.Offers;
            // The checks run left to right, so StorageOffer is known to be non-null before its
            // bonus list is read.
            return offers.FirstOrDefault(offer => IsActiveOffer(offer) && offer.StorageOffer != null &&
                                                  offer.StorageOffer.Bonus.Count > 0 &&
                                                  offer.StorageOffer.Bonus[0].DataIsAirDefenseBonus());
        }

        /// <summary>
        /// Returns the first storage offer that gives the item, or null.
        /// </summary>
        public static Offers FindOfferByItem(Item item)
        {
            // Unlike the other lookups, this scans every bonus, not just the first, and reads the
            // storage table rather than the user's offers, so no status is checked.
            return Storage.GetStorage().Offers.Values.FirstOrDefault(offer =>
                offer.Bonus.Any(bonus => bonus.DataIsItem() && bonus.DataAsItem().Id == item));
        }
    }
}
