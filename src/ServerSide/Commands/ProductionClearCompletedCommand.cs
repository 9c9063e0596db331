/*
 * Sends the parameterless productionClearCompleted event, carrying only the event name and the
 * inherited uniqid.
 */
namespace ServerSide.Commands
{
  public class ProductionClearCompletedCommand : GameCommandBase
  {
    public const string EVENT = "productionClearCompleted";


    public ProductionClearCompletedCommand() : base(EVENT)
    {}

    public override string CommandEvent
    {
      get { return EVENT; }
    }
  }
}
