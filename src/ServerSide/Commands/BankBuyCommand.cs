/*
 * Builds the "bankBuy" purchase request holding one price id, which CommandBase's attribute-driven
 * writer serializes under "priceId".
 */
namespace ServerSide.Commands
{
    public class BankBuyCommand : GameCommandBase
    {
        public const string EVENT = "bankBuy";
        
        public BankBuyCommand(int priceId) : base(EVENT)
        {
            PriceId = priceId;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("priceId")]
        public int PriceId { get; private set; }
    }
}
