/*
 * Finishes a quest through the questFinish event, sending the given quest id under questId and
 * nothing more.
 */
namespace ServerSide.Commands
{
  public class QuestFinishCommand : GameCommandBase
  {
    public const string EVENT = "questFinish";

    public QuestFinishCommand(int questId) : base(EVENT)
    {
      QuestId = questId;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    [AmfProperty("questId")]
    public int QuestId { get; private set; }
  }
}
