/*
 * Builds a command whose event string is "completeTechnology" and whose payload is one technology
 * id, sent as "technologyId".
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class TechCompleteCommand : GameCommandBase
    {
        public const string EVENT = "completeTechnology";

        public TechCompleteCommand(int techId) : 
            base("completeTechnology")
        {
            TechnologyId = techId;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("technologyId")]
        public int TechnologyId { get; private set; }
    }
}
