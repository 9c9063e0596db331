/*
 * Builds the "coopSearch" request for a terror id and a fight index, both sent as integer keys
 * named after the properties.
 */
namespace ServerSide.Commands
{
    public class CoopSearchCommand : GameCommandBase
    {
        public const string EVENT = "coopSearch";
        
        public CoopSearchCommand(int terrorId, int fightIndex) : base(EVENT)
        {
            TerrorId = terrorId;
            FightIndex = fightIndex;
        }
        public override string CommandEvent => EVENT;

        [AmfProperty("terrorId")]
        public int TerrorId { get; private set; }

        [AmfProperty("fightIndex")]
        public int FightIndex { get; private set; }
    }
}
