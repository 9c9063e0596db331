/*
 * Buys an item through the itemBuy event, sending the item id and the count exactly as passed,
 * with no range checks here.
 */
namespace ServerSide.Commands
{
  public class ItemBuyCommand : GameCommandBase
  {
    public const string EVENT = "itemBuy";

    [AmfProperty("itemId")]
    public int ItemId { get; private set; }

    [AmfProperty("count")]
    public int Count { get; private set; }

    public ItemBuyCommand(int itemId, int count) : base(EVENT)
    {
      ItemId = itemId;
      Count = count;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }
  }
}
