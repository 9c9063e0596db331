/*
 * Builds the "baseDefenseUnitLevelUp" request for one unit id, sent under "unitId"; the payload
 * matches the create command, and only the event string tells them apart.
 */
namespace ServerSide.Commands
{
    public class BaseDefenceUnitLevelUpCommand : GameCommandBase, IUnitLevelUpCommand
    {
        public const string EVENT = "baseDefenseUnitLevelUp";
        
        public BaseDefenceUnitLevelUpCommand(int unitId) : base(EVENT)
        {
            UnitId = unitId;
        }

        public override string CommandEvent => EVENT;
        
        [AmfProperty("unitId")]
        public int UnitId { get; private set; }
    }
}
