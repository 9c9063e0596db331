/*
 * Builds the parameterless "baseGetFightConfig" request, so only the inherited "rc" and "sq" keys
 * are sent.
 */
namespace ServerSide.Commands
{
    public class BaseGetFightConfigCommand : GameCommandBase
    {
        public const string EVENT = "baseGetFightConfig";
        
        public BaseGetFightConfigCommand() : base(EVENT)
        {
            
        }
        public override string CommandEvent => EVENT;
    }
}
