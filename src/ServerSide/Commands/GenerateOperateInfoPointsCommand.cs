/*
 * Requests the generateOperateInfoPoints event, sending the debug flag as the integer 1 or 0
 * rather than a boolean.
 */
namespace ServerSide.Commands
{
  public class GenerateOperateInfoPointsCommand : GameCommandBase
  {
    public const string EVENT = "generateOperateInfoPoints";

    [AmfProperty("debug")]
    public int Debug { get; private set; }

    public GenerateOperateInfoPointsCommand(bool debug = false) : base(EVENT)
    {
      Debug = debug ? 1 : 0;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }
  }
}
