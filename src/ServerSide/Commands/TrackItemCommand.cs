/*
 * Sends an item id under the watchItem event; TrackItemHandler uses that id to mark the matching
 * weapon as tracked.
 */
namespace ServerSide.Commands
{
  public class TrackItemCommand : GameCommandBase
  {
    public TrackItemCommand( int itemId ) : base(EVENT) 
    {
      ItemId = itemId;
    }

    public const string EVENT = "watchItem";

    public override string CommandEvent => EVENT;

    [AmfProperty( "itemId" )]
    public int ItemId { get; private set; }
  }
}
