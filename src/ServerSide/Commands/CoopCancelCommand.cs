/*
 * Builds the parameterless "coopCancel" request; only the inherited "rc" and "sq" keys are
 * serialized.
 */
namespace ServerSide.Commands
{
    public class CoopCancelCommand : GameCommandBase
    {
        public const string EVENT = "coopCancel";
        
        public CoopCancelCommand() : base(EVENT)
        {
            
        }
        
        public override string CommandEvent => EVENT;
    }
}
