/*
 * Builds a popup's item list from the context it is opened with, keeping the raw order and using a
 * popup item factory, then shows every item at once. The remaining handlers are event hooks:
 * AnimateItems runs the default scroll movement, and back sends the back command.
 */
using JetBrains.Annotations;
using UI.Screens.Chests;
using UIExtension.Mono;
using UnityEngine;

namespace UI.Screens.SpecialOffers
{
    [UiScreen(Type = ScreenType.GetMultiOfferPopup)]
    public class GetMultiOfferPopup : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private PopupItemsController _itemsController;

        public void InitWithContext(object context)
        {
            var itemsCreator = new ContextRawOrderItemsCreator(new PopupItemFactory(ScreenType.GetMultiOfferPopup));
            var items = itemsCreator.CreateFromContext(context);
            
            _itemsController.Initialize(items);
            _itemsController.ShowAllImmediate();
        }

        [UsedImplicitly]
        public void OnShowFirstItem()
        {
        }

        [UsedImplicitly]
        public void AnimateItems()
        {
            GetComponent<ListItemsMovement>().PerformMovementDefaultScrolls();
        }

        [UsedImplicitly]
        public void OnBackClick()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
        }
    }
}
