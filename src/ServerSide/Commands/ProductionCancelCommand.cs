/*
 * Cancels production in one slot through the productionCancel event, sending only the slot id
 * under slotId.
 */
namespace ServerSide.Commands
{
  public class ProductionCancelCommand : GameCommandBase
  {
    public const string EVENT = "productionCancel";


    public ProductionCancelCommand(int slotId) : base(EVENT)
    {
      SlotId = slotId;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }

    [AmfProperty("slotId")]
    public int SlotId { get; private set; }
  }
}
