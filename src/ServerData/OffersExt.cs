/*
 * Helpers that pick a store SKU from a list of offer payment types and test a payment type against
 * a SKU for Android or iOS.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerData
{
    public static class OffersExt
    {
		public static string GetSku<T>(this List<T> paymentList) where T : IOfferBankPaymentType
		{
			// Takes the first payment type flagged as Android. When there is none, the method
			// returns an empty string.
			var type = paymentList.Find(item => item.PaymentTypesIsAndroid());

			return type == null 
				? string.Empty 
				: type.AndroidRateId();
		}

		public static bool HasSku(this IOfferBankPaymentType paymentType, string sku)
		{
			// Matches only against the rate id of the platform the payment type is flagged for.
			return (paymentType.PaymentTypesIsAndroid() && paymentType.AndroidRateId() == sku) || 
				   (paymentType.PaymentTypesIsIos() && paymentType.IosRateId() == sku);
		}
    }
}
