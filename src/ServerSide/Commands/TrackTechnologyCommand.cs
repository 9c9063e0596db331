/*
 * Builds a command whose event string is "watchTechnology" and whose payload is one technology id,
 * sent as "technologyId".
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class TrackTechnologyCommand : GameCommandBase
    {
        public const string EVENT = "watchTechnology";

        public TrackTechnologyCommand(int techId) : 
            base("watchTechnology")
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
