/*
 * Orders offers by start time, and when two simple offers start at the same time, their storage
 * offer Order breaks the tie. Widgets are compared through their offer adapters.
 */
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using System.Collections.Generic;

namespace UI.Screens.SpecialOffers
{
	public class OfferButtonsComparer : IComparer<SpecialOfferWidget>, IComparer<OfferAdapter>
	{
		public int Compare(SpecialOfferWidget x, SpecialOfferWidget y)
		{
			return this.Compare(x.OfferAdapter, y.OfferAdapter);
		}

		public int Compare(OfferAdapter x, OfferAdapter y)
		{
			int startTimeComparison = x.StartTime.CompareTo(y.StartTime);
			// Both offers must be SimpleOffer for the tie-break. Any other pair with equal start
			// times keeps a result of 0.
			if (startTimeComparison == 0 && x.OfferType == y.OfferType && y.OfferType == OfferButtonType.SimpleOffer)
			{
				SpecialOfferInfo xOfferInfo = Utils.GetFromContext<SpecialOfferInfo>(x.Context);
				SpecialOfferInfo yOfferInfo = Utils.GetFromContext<SpecialOfferInfo>(y.Context);
				ServerData.Offers xStorageOffer = xOfferInfo.StorageOffer;
				ServerData.Offers yStorageOffer = yOfferInfo.StorageOffer;
				return xStorageOffer.Order.CompareTo(yStorageOffer.Order);
			}
			return startTimeComparison;
		}
	}
}
