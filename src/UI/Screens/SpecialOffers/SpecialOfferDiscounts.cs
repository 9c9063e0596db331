/*
 * Works out whether an offer has a discount and how large it is. When a discount SKU is set, it
 * uses the prices of the available bank products; otherwise it uses the offer's own price lists.
 */
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using Tools.MRGS;
using UnityEngine;

namespace UI.Screens.SpecialOffers
{
    public static class SpecialOfferDiscounts
    {
        public static bool HasDiscount(Offers offer)
        {
            var userInfo = UserInfo.GetUserInfo();
            var bankData = userInfo.SpecialOffers.AvailableBankProducts;

            // With a discount SKU, both it and the base SKU must be among the available bank
            // products; otherwise there is no discount, even if local prices exist.
            if (offer.DiscountSku.IsNonEmpty())
            {
                var hasDiscountSKU = bankData.Any(item => item.Sku == offer.DiscountSku);
                var hasOriginSKU = bankData.Any(item => item.Sku == offer.Sku);
                if (hasOriginSKU && hasDiscountSKU)
                {
                    return true;
                }
            }
            else if (offer.DiscountPrice.Count > 0 && offer.Price.Count > 0)
            {
                /*Offer with local discount considered valid*/
                return true;
            }

            return false;
        }

        public static int GetDiscount(Offers offer)
        {
            var userInfo = UserInfo.GetUserInfo();
            var bankData = userInfo.SpecialOffers.AvailableBankProducts;

            // Both start at 1, so an offer with no usable prices yields 1 - 1/1 = 0 percent.
            float discountPriceMicros = 1;
            float priceMicros = 1;
            if (offer.DiscountSku.IsNonEmpty())
            {
                SpecialOfferBankItem discountItem = bankData.Find(item => item.Sku == offer.DiscountSku);
                SpecialOfferBankItem sourceItem = bankData.Find(item => item.Sku == offer.Sku);
                if (sourceItem != null && discountItem != null)
                {
                    discountPriceMicros = discountItem.PriceMicros;
                    priceMicros = sourceItem.PriceMicros;
                }
            }
            else if (offer.DiscountPrice.Count > 0 && offer.Price.Count > 0)
            {
                discountPriceMicros = offer.DiscountPrice[0].Data.Money;
                priceMicros = offer.Price[0].Data.Money;
            }

            var real = 1 - discountPriceMicros / priceMicros;
            // The fraction is floored: 5,000,000 base and 3,990,000 discount micros give 0.202,
            // reported as 20.
            return Mathf.FloorToInt(real * 100);
        }
    }
}
