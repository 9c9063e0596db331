/*
 * Sends the parameterless pvpLeave event, with only the event name and the inherited uniqid.
 */
namespace ServerSide.Commands
{
  public class PvpLeaveGroupCommand : GameCommandBase
  {
    public const string EVENT = "pvpLeave";


    public PvpLeaveGroupCommand() : base(EVENT)
    {}

    public override string CommandEvent
    {
      get { return EVENT; }
    }
  }
}
