/*
 * Sends the parameterless reactorCollect event; ReactorCollectHandler processes this command type
 * against local user data.
 */
namespace ServerSide.Commands
{
    public class ReactorCollectCommand : GameCommandBase
    {
        public const string EVENT = "reactorCollect";

        public ReactorCollectCommand() : base(EVENT)
        {}

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
