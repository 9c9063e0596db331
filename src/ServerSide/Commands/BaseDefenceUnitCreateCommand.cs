/*
 * Builds the "baseDefenseUnitCreate" request for one unit id; it has the same IUnitLevelUpCommand
 * payload as the level-up command and differs only in its event name.
 */
namespace ServerSide.Commands
{
    public class BaseDefenceUnitCreateCommand : GameCommandBase, IUnitLevelUpCommand
    {
        public const string EVENT = "baseDefenseUnitCreate";
        
        public BaseDefenceUnitCreateCommand(int unitId) : base(EVENT)
        {
            UnitId = unitId;
        }

        public override string CommandEvent => EVENT;
        
        [AmfProperty("unitId")]
        public int UnitId { get; private set; }
    }
}
