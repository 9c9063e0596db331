/*
 * Command named buyBaseSlot that carries one slot id, set in the constructor and read-only
 * afterwards.
 */
namespace ServerSide.Commands
{
  public class BuyBaseSlotCommand : GameCommandBase
  {
    public const string EVENT = "buyBaseSlot";

    public override string CommandEvent { get => EVENT; }

    [AmfProperty( "slotId" )]
    public int SlotId { get; private set; }

    public BuyBaseSlotCommand( int slotId ) : base( EVENT )
    {
      SlotId = slotId;
    }
  }
}
