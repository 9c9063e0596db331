/*
 * Takes a produced item through productionTakeItem, sending its item id.
 */
namespace ServerSide.Commands
{
  public class ProductionTakeItemCommand : GameCommandBase
  {
    public const string EVENT = "productionTakeItem";


    public ProductionTakeItemCommand(int itemId, bool showPopUp = false) : base(EVENT)
    {
      ItemId = itemId;
      ShowPopUp = showPopUp;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    [AmfProperty("itemId")]
    public int ItemId { get; private set; }

    /// <summary>
    /// Unlike ItemId, it has no AmfProperty attribute; it defaults to false.
    /// </summary>
    public bool ShowPopUp { get; private set; }
  }
}
