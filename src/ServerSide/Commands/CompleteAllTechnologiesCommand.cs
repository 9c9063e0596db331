/*
 * Parameterless command whose only content is the completeAllTechnologies event name, passed to
 * the base and returned by CommandEvent.
 */
namespace ServerSide.Commands
{
  public class CompleteAllTechnologiesCommand : GameCommandBase
  {
    public const string EVENT = "completeAllTechnologies";

    public override string CommandEvent {
      get => EVENT;
    }

    public CompleteAllTechnologiesCommand() : base(EVENT)
    { }
  }
}
