/*
 * Ranks offers, given as widgets, adapters or server offer info, by start time and breaks ties
 * with the storage offer's Order.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide.UserInfoComponents;

namespace UI.Screens.SpecialOffers
{
    public class OffersComparer : IComparer<SpecialOfferWidget>, IComparer<OfferAdapter>, IComparer<SpecialOfferInfo>
    {
        public int Compare(SpecialOfferWidget x, SpecialOfferWidget y)
        {
            return Compare(x.OfferAdapter, y.OfferAdapter);
        }

        public int Compare(OfferAdapter x, OfferAdapter y)
        {
            // A StartTime tie is broken only when both adapters are SimpleOffer, since only those
            // are read as carrying a SpecialOfferInfo context; all other ties return 0.
            var compareStartTime = x.StartTime.CompareTo(y.StartTime);
            if (compareStartTime == 0 && x.OfferType == y.OfferType && y.OfferType == OfferButtonType.SimpleOffer)
            {
                var xInfo = x.Context.GetFromContext<SpecialOfferInfo>();
                var yInfo = y.Context.GetFromContext<SpecialOfferInfo>();
                var xStorage = xInfo.StorageOffer;
                var yStorage = yInfo.StorageOffer;
                // The operands are swapped, so a lower Order compares as greater: Order 1 against
                // Order 3 gives 1, and a descending sort puts it first.
                var compareOrderNumber = yStorage.Order.CompareTo(xStorage.Order);
                return compareOrderNumber;
            }

            return compareStartTime;
        }

        public int Compare(SpecialOfferInfo x, SpecialOfferInfo y)
        {
            // Unlike the adapter overload, every StartTime tie here falls through to Order.
            var compareStartTime = x.StartTime.CompareTo(y.StartTime);
            if (compareStartTime == 0)
            {
                var xStorage = x.StorageOffer;
                var yStorage = y.StorageOffer;
                var compareOrderNumber = yStorage.Order.CompareTo(xStorage.Order);
                return compareOrderNumber;
            }
            return compareStartTime;
        }
    }
}
