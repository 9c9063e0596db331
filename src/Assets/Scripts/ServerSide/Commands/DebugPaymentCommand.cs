/*
 * Builds the "debugMakePayment" request carrying a rate id and a platform string, both sent as
 * strings when CommandBase serializes the attributed properties.
 */
using ServerSide.Commands;

namespace Assets.Scripts.ServerSide.Commands
{
    public class DebugPaymentCommand : GameCommandBase
    {
        public const string EVENT = "debugMakePayment";
        
        public DebugPaymentCommand(string rateId, string platrorm) : base(EVENT)
        {
            RateId = rateId;
            Platrorm = platrorm;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("rateId")]
        public string RateId { get; private set; }
        /// <summary>
        /// The Platrorm property supplies the value of the "platform" key.
        /// </summary>
        [AmfProperty("platform")]
        public string Platrorm { get; private set; }
    }
}
