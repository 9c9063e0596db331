/*
 * Speeds up production in one slot, sending the slot id under slotId with the event name held in
 * EVENT.
 */
namespace ServerSide.Commands
{
  public class ProductionAccelerateCommand : GameCommandBase
  {
    public const string EVENT = "productionAcceletate";


    public ProductionAccelerateCommand(int slotId) : base(EVENT)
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
