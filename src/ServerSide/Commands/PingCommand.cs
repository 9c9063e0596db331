/*
 * Sends the parameterless fp event, carrying only the event name and uniqid.
 */
namespace ServerSide.Commands
{
  public class PingCommand : GameCommandBase
  {
    public const string EVENT = "fp";


    public PingCommand() : base(EVENT)
    {}

    public override string CommandEvent
    {
      get { return EVENT; }
    }
  }
}
