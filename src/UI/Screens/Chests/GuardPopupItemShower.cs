/*
 * Shows a guard bonus in a reward popup by marking the view with the Guard state, setting the
 * guard's duration, and linking the shield info screen with no context object.
 */
namespace UI.Screens.Chests
{
    public class GuardPopupItemShower : PopupItemShower
    {
        private readonly ServerData.Bonus.Guard _guardInfo;

        public GuardPopupItemShower(ServerData.Bonus.Guard guardInfo)
        {
            _guardInfo = guardInfo;
        }

        public override Type ItemType
        {
            get { return Type.Guard; }
        }

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            return viewBuilder.SetItemState(ItemType).SetDuration(_guardInfo.Duration).SetInformationScreen(ScreenType.ShieldInfo, null);
        }
    }
}
