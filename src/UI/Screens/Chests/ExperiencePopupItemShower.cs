namespace UI.Screens.Chests
{
    /// <summary>
    /// Adaptor for experience from milestones to be able to view them via PopupItemView
    /// </summary>
    public class ExperiencePopupItemShower : PopupItemShower
    {
        /// <summary>
        /// Carries no amount; only the experience item state is set.
        /// </summary>
        public ExperiencePopupItemShower()
        {
        }

        public override Type ItemType
        {
            get { return Type.Exp; }
        }

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return viewBuilder.SetItemState(ItemType);
        }
    }
}
