/*
 * Command carrying a recipe id; BuyItemMergeHandler looks the recipe up in storage by this id to
 * apply the merge.
 */
namespace ServerSide.Commands
{
  public class BuyItemMerge : GameCommandBase
  {
    public const string EVENT = "buyItemMerge";

    public override string CommandEvent { get => EVENT; }

    [AmfProperty( "recipeId" )]
    public int RecipeId { get; private set; }

    public BuyItemMerge( int recipeId ) : base( EVENT ) 
    {
      RecipeId = recipeId;
    }
  }
}
