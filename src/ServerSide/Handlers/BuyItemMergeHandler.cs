/*
 * Applies a BuyItemMerge to local user data: it spends the recipe's first ingredient and its buy
 * price, then adds the outcome items. It reports success with an empty dictionary, then replaces
 * both callbacks with empty delegates so a later invocation does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;

namespace ServerSide.Handlers
{
  public class BuyItemMergeHandler : BaseHandler
  {
    public override bool Handle( CommandBase command, HashSet<string> updateKeys )
    {
      var serverCommand = command as BuyItemMerge;
      var userInfo = UserInfo.GetUserInfo();
      var storage = Storage.GetStorage();

      var recipe = storage.ItemRecipes[ serverCommand.RecipeId ];
      // Only the first ingredient entry is read. For example, a recipe needing 3 of item A,
      // applied with A at count 5, leaves A at 2.
      var requiredItem = recipe.Items.First().Key;
      var requiredCount = recipe.Items.First().Value;

      var itemInfoToSpend = userInfo.Items.Find( itemInfo => itemInfo.Item == requiredItem );
      itemInfoToSpend.Count.OnNext( itemInfoToSpend.Count.CurrentValue - requiredCount );
      userInfo.SpendMoney( UserInfo.MoneyCount.CreateFromServerMoneyCounts( recipe.BuyPrice, 0 ) );

      var resultItem = recipe.OutcomeItem;
      var resultCount = recipe.OutcomeCount;
      var itemInfoToAdd = userInfo.Items.Find( itemInfo => itemInfo.Item == resultItem );
      // An outcome item the user lacks first gets a new entry at count 0, so a merge yielding 1
      // leaves it at 1.
      if ( itemInfoToAdd == null )
      {
        itemInfoToAdd = new ItemInfo( resultItem, 0 );
        userInfo.Items.Add( itemInfoToAdd );
      }
      itemInfoToAdd.Count.OnNext( itemInfoToAdd.Count.CurrentValue + resultCount );
      
      serverCommand.OnSuccess( new Dictionary<string, object>() );
      RemoveCommandCallbacks( serverCommand );

      return true;
    }

    void RemoveCommandCallbacks( CommandBase command )
    {
      command.OnSuccess = delegate ( Dictionary<string, object> data ) { };
      command.OnError = delegate ( string message ) { };
    }
  }
}
