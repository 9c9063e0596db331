
/*
 * Parameterless duelStart command carrying nothing but its event name.
 */
namespace ServerSide.Commands
{
  public class DuelStartCommand : GameCommandBase 
  {
    public const string EVENT = "duelStart";

    public override string CommandEvent {
      get => EVENT;
    }

    public DuelStartCommand() : base( EVENT ) 
    {}
  }
}
