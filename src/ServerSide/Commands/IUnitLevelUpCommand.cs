/*
 * Command data for levelling up a unit, given by its id.
 */
namespace ServerSide.Commands
{
    public interface IUnitLevelUpCommand
    {
        int UnitId { get; }
    }
}
