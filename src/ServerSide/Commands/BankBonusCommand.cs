/*
 * Builds the "bankVideoBonus" request for one bank item, sent as the integer key "bankItemId"
 * alongside the inherited "rc" and "sq".
 */
namespace ServerSide.Commands
{
    public class BankBonusCommand : GameCommandBase
    {
        public const string EVENT = "bankVideoBonus";
        
        public BankBonusCommand(int bankItemId) : base(EVENT)
        {
            BankItemId = bankItemId;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("bankItemId")]
        public int BankItemId { get; private set; }
    }
}
