/*
 * Sends the itemSet event with one item id under the key itemId; no other data is included.
 */
namespace ServerSide.Commands
{
  public class ItemSetCommand : GameCommandBase
  {
    public const string EVENT = "itemSet";

    [AmfProperty("itemId")]
    public int ItemId { get; private set; }

    public ItemSetCommand(int itemId) : base(EVENT)
    {
      ItemId = itemId;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }
  }
}
