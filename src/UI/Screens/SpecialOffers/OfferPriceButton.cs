using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// Buy button of an offer; shows the discount price while the discount is active.
    /// </summary>
    public class OfferPriceButton : MonoBehaviour
    {
        [SerializeField] private SpecialOfferPrice _price;

        public void Initialize(SpecialOfferInfo offerInfo)
        {
            _price.Init(offerInfo.StorageOffer, offerInfo.IsDiscountActive);
        }
    }
}
