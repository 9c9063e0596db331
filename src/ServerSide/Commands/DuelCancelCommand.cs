
/*
 * Parameterless duelCancel command that carries no data beyond its event name.
 */
namespace ServerSide.Commands
{
  public class DuelCancelCommand : GameCommandBase 
  {
    public const string EVENT = "duelCancel";

    public override string CommandEvent {
      get => EVENT;
    }

    public DuelCancelCommand() : base( EVENT ) 
    {}
  }
}
