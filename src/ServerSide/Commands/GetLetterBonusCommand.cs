/*
 * Claims the bonus of one letter through the getLetterBonus event, sending the given letter id
 * under the key letterId.
 */
namespace ServerSide.Commands
{
  public class GetLetterBonusCommand : GameCommandBase
  {
    public const string EVENT = "getLetterBonus";

    public GetLetterBonusCommand(string letterId) : base(EVENT)
    {
      LetterId = letterId;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    [AmfProperty("letterId")]
    public string LetterId { get; private set; }
  }
}
