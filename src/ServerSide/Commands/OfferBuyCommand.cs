/*
 * Buys an offer through the offerBuy event, sending the offer id under offerId and nothing else
 * besides the inherited uniqid.
 */
namespace ServerSide.Commands
{
    public class OfferBuyCommand : GameCommandBase
    {
        public const string EVENT = "offerBuy";

        [AmfProperty("offerId")]
        public int OfferId { get; private set; }

        public OfferBuyCommand(int offerId) : base(EVENT)
        {
            OfferId = offerId;
        }

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
