/*
 * Parameterless tournamentRegister command with no fields beyond its event name.
 */
namespace ServerSide.Commands
{
  public class TournamentRegisterCommand : GameCommandBase
  {
    public const string EVENT = "tournamentRegister";

    public override string CommandEvent { get => EVENT; }

    public TournamentRegisterCommand() : base( EVENT )
    { }
  }
}
