/*
 * Starts studying a technology through the studyTechnology event, sending the technology id and
 * the caller-supplied start time as integers.
 */
namespace ServerSide.Commands
{
  public class LearnTechCommand : GameCommandBase
  {
    public const string EVENT = "studyTechnology";

    public LearnTechCommand(int techId, int startTime) : base(EVENT)
    {
      StartTime = startTime;
      TechnologyId = techId;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    [AmfProperty("technologyId")]
    public int TechnologyId { get; private set; }

    [AmfProperty("startTime")]
    public int StartTime { get; private set; }
  }
}
