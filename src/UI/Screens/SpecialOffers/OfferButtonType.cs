/*
 * Special offer button kinds, numbered 0 to 2 in declared order.
 */
namespace UI.Screens.SpecialOffers
{
    public enum OfferButtonType
    {
        Premium,
        DailyGemsReward,
        SimpleOffer,
    }
}
