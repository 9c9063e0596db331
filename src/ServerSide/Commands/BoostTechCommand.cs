/*
 * Builds the "accelerateTechnology" request; the technology id passed in is sent under the
 * "technologyId" key.
 */
namespace ServerSide.Commands
{
    public class BoostTechCommand : GameCommandBase
    {
        public const string EVENT = "accelerateTechnology";

        public BoostTechCommand(int techId) : base(EVENT)
        {
            TechnologyId = techId;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("technologyId")]
        public int TechnologyId { get; private set; }
    }
}
