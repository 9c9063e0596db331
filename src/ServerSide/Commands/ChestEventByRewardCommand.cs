/*
 * Chest event command that also sends an objectId string; the chest id, event name and chestEvent
 * come from its base.
 */
namespace ServerSide.Commands
{
  public class ChestEventByRewardCommand : Assets.Scripts.ServerSide.Commands.ChestEventCommand
  {
    [AmfProperty( "objectId" )]
    public string ObjectId { get; private set; }

    public ChestEventByRewardCommand(int chestId, string eventName, string objectId) : base( chestId, eventName )
    {
      ObjectId = objectId;
    }
  }
}
