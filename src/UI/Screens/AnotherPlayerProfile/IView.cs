/*
 * A view that can show the page of a given type.
 */
namespace UI.Screens.AnotherPlayerProfile
{
    public interface IView
    {
        void ShowPage(PageType pageType);
    }
}
