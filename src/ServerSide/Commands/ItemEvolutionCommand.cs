/*
 * Requests evolution of an item, keeping only the Id of the given IItemInfo; ItemEvolutionHandler
 * consumes this command.
 */
using UI.Screens.PlayerProfile;

namespace ServerSide.Commands
{
  public class ItemEvolutionCommand : GameCommandBase
  {
    public ItemEvolutionCommand( IItemInfo info ) : base( EVENT )
    {
      ItemId = info.Id;
    }

    public const string EVENT = "itemEvolution";

    public override string CommandEvent => EVENT;

    [AmfProperty( "itemId" )]
    public int ItemId { get; private set; }
  }
}
