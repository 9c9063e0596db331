/*
 * Shows a craft item through the base item adapter, then adds a grade taken from the item's class.
 */
using ServerData;
using ServerSide.UserInfoComponents;

namespace UI.Screens.Chests
{
    /// <summary>
    /// Player craft item adapter
    /// </summary>
    public class CraftPopupItemShower : ItemPopupItemShower
    {
        /// <summary>
        /// The bonus's Id serves as the Item both for the base adapter and for the grade lookup.
        /// </summary>
        public CraftPopupItemShower(Bonus.BonusItem bonusItem)
            : base(bonusItem.Id)
        {
            _item = bonusItem.Id;
        }

        /// <summary>
        /// Here the grade comes from the ItemInfo's Item.
        /// </summary>
        public CraftPopupItemShower(ItemInfo itemInfo) : base(itemInfo)
        {
            _item = itemInfo.Item;
        }

        public override Type ItemType
        {
            get { return Type.CraftItem; }
        }
        
        private readonly Item _item;

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            var gradeViewBuilder = base.Show(viewBuilder);
            return gradeViewBuilder.SetGrade(_item.Class());
        }
    }
}
