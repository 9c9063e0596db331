/*
 * Accepts a PvP invite by sending pvpSearch, the same event as PvpSearchCommand, plus a groupId.
 */
namespace ServerSide.Commands
{
  public class PvpAcceptInviteCommand : GameCommandBase
  {
    public const string EVENT = "pvpSearch";

    public PvpAcceptInviteCommand(int groupId) : base(EVENT)
    {
      GroupId = groupId;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    [AmfProperty("groupId")]
    public int GroupId { get; private set; }
  }
}
