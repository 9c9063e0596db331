/*
 * Stores the last chosen consumables through lastConsumablesSet; the caller's array is kept by
 * reference and sent as items.
 */
namespace ServerSide.Commands
{
  public class LastConsumablesSetCommand : GameCommandBase
  {
    public const string EVENT = "lastConsumablesSet";

    [AmfProperty("items")]
    public int[] Items { get; private set; }

    public LastConsumablesSetCommand(int[] array) : base(EVENT)
    {
      Items = array;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }
  }
}
