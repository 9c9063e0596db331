/*
 * Shows a recipe piece in a reward popup through the item that the recipe builds. It takes the
 * first recipe listing this piece, then uses that outcome's icon and the recipe's shown grade.
 * Whether the user already has the outcome decides the count label and the screen the popup opens.
 */
using System.Linq;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Assets.Scripts.Common;

namespace UI.Screens.Chests
{
    public class PiecePopupItemShower : PopupItemShower
    {
        private readonly ServerSide.UserInfoComponents.ItemInfo _itemInfo;

        public PiecePopupItemShower(ServerSide.UserInfoComponents.ItemInfo item)
        {
            _itemInfo = item;
        }

        /// <summary>
        /// Builds the item info from the bonus id and count.
        /// </summary>
        public PiecePopupItemShower(ServerData.Bonus.BonusItem bonusItem)
        {
            var itemId = bonusItem.Id;
            var count = bonusItem.Count;
            _itemInfo = new ServerSide.UserInfoComponents.ItemInfo(itemId, count);
        }

        public PiecePopupItemShower(ServerData.Item item, int count)
        {
            _itemInfo = new ServerSide.UserInfoComponents.ItemInfo(item, count);
        }

        public override Type ItemType
        {
            get { return Type.Piece; }
        }

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            Storage storage = Storage.GetStorage();
            var recipes = storage.ItemRecipes.Values;
            var recipe =
                recipes.FirstOrDefault(someRecipe => someRecipe.Items.Any(piece => piece.Key.Id == _itemInfo.Item.Id));

            Sprite spriteToLoad = recipe.OutcomeItem.LoadSprite();

            WeaponsClass showedGrade = recipe.GetShowedGrade();

            var userInfo = UserInfo.GetUserInfo();
            var hasOutcomeItem = userInfo.HasItemAnywhere(recipe.OutcomeItem);
            int currentPiecesCount = recipe.GetCurrentRequiredItemsCount();
            int minimalPiecesCount = recipe.GetRequiredItemsCount();

            // For example, with 3 of 5 pieces the label reads "3/5" while the outcome is missing,
            // and just "3" once it is owned.
            string pieceLabel = hasOutcomeItem
                ? currentPiecesCount.ToString()
                : currentPiecesCount + "/" + minimalPiecesCount;

            ScreenType infoMode = hasOutcomeItem ? ScreenType.ItemInfoPopup : ScreenType.ArmorOfferScreen;

            var itemInfo = recipe.OutcomeItem.CreateItemInfo();
            itemInfo.Recipe = recipe;
            // An owned outcome sends the recipe, its current count and the item to the item info
            // popup. Otherwise a fresh item info tied to the recipe goes to the offer screen.
            var context = hasOutcomeItem
                ? Utils.WrapToContext(recipe, recipe.GetCurrentRequiredItemsCount(),
                    recipe.OutcomeItem)
                : Utils.WrapToContext(itemInfo, recipe.OutcomeItem);

            // The count animation uses the rewarded piece count, not the recipe totals.
            int currentMoney = _itemInfo.Count.CurrentValue;
            return viewBuilder.SetItemState(ItemType)
                .SetIcon(spriteToLoad)
                .SetGrade(showedGrade)
                .SetCurrentCountCalculation(currentMoney)
                .SetTotalLabel(pieceLabel)
                .SetInformationScreen(infoMode, context);
        }
    }
}
