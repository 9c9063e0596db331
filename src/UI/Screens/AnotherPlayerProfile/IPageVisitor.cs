/*
 * Visits the main or armor page view, and can switch page.
 */
namespace UI.Screens.AnotherPlayerProfile
{
    public interface IPageVisitor
    {
        void Visit(IMainPageView view);
        void Visit(IArmorPageView view);
        void SetPage(PageType pageType);
    }
}
