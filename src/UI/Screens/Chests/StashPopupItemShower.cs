/*
 * Shows a stash item by setting only the stash item state; it gives no icon, count or information
 * popup.
 */
using ServerSide;

namespace UI.Screens.Chests
{
    public class StashPopupItemShower : PopupItemShower
    {
        public StashPopupItemShower()
        {
        }

        public override Type ItemType => Type.Stash;
        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return viewBuilder.SetItemState(ItemType);
        }
    }
}
