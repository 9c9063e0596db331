namespace UI.Screens.Chests
{
    /// <summary>
    /// Decorator for PopupItemViewBuilder
    /// Makes PopupItemViewBuilder to calculate dependent data at view creation stage
    /// </summary>
    public class ForceCalculationDecorator : PopupItemShower
    {
        /// <summary>
        /// Wraps another shower and asks the builder to compute dependent data when the view is
        /// created.
        /// </summary>
        public ForceCalculationDecorator(PopupItemShower item)
        {
            _item = item;
        }

        public override Type ItemType
        {
            get { return _item.ItemType; }
        }

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return _item.Show(viewBuilder).SetForceCalculation();
        }

        private readonly PopupItemShower _item;
        /// <summary>
        /// Unused; ItemType always comes from the wrapped shower.
        /// </summary>
        private Type _itemType;
    }
}
