/*
 * Records the last selected weapon through the lastSelectedWeaponSet event, sending only its item
 * id under itemId.
 */
namespace ServerSide.Commands
{
  public class LastSelectedWeaponSetCommand : GameCommandBase
  {
    public const string EVENT = "lastSelectedWeaponSet";

    [AmfProperty("itemId")]
    public int ItemId { get; private set; }

    public LastSelectedWeaponSetCommand(int itemId) : base(EVENT)
    {
      ItemId = itemId;
    }

    public override string CommandEvent
    {
      get { return EVENT; }
    }
  }
}
