/*
 * Sends the parameterless pvpSearch event; FreePvpSearchCommand extends it with a freeFight field.
 */
namespace ServerSide.Commands
{
  public class PvpSearchCommand : GameCommandBase
  {
    public const string EVENT = "pvpSearch";


    public PvpSearchCommand() : base(EVENT)
    {}

    public override string CommandEvent
    {
      get { return EVENT; }
    }
  }
}
