namespace UI.Screens.Chests
{
    /// <summary>
    /// Adaptor for items with eclusive tag to be able to view them via PopupItemViewBuilder
    /// </summary>
    public class ExclusiveItemDecorator : PopupItemShower
    {
        /// <summary>
        /// Wraps another shower and adds the exclusive label after it has drawn itself.
        /// </summary>
        public ExclusiveItemDecorator(PopupItemShower item)
        {
            _item = item;
        }

        public override Type ItemType
        {
            // Reports the wrapped shower's type, so the decorator does not change grouping or
            // state.
            get { return _item.ItemType; }
        }

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return _item.Show(viewBuilder).ShowExclusiveLabel();
        }

        private readonly PopupItemShower _item;
        private Type _itemType;
    }
}
