/*
 * Queues an item for production through productionAdd, sending the item id and the caller-supplied
 * start time, both passed through unchanged.
 */
namespace ServerSide.Commands
{
  public class ProductionAddCommand : GameCommandBase
  {
    public const string EVENT = "productionAdd";

    public ProductionAddCommand(int itemId, int startTime) : base(EVENT)
    {
      ItemId = itemId;
      StartTime = startTime;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    [AmfProperty("itemId")]
    public int ItemId { get; private set; }

    [AmfProperty("startTime")]
    public int StartTime { get; private set; }
  }
}
