/*
 * Creates popup item views for experience, premium, stash, or an arbitrary object.
 */
namespace UI.Screens.Chests
{
    public interface IPopupItemFactory
    {
        PopupItemShower CreateExperience();
        PopupItemShower CreatePremium();
        PopupItemShower CreateStash();
        PopupItemShower CreateItem(object someObject);
    }
}
