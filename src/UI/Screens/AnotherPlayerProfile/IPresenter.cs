/*
 * A presenter that can be told which page to set.
 */
namespace UI.Screens.AnotherPlayerProfile
{
    public interface IPresenter
    {
        void SetPage(PageType pageType);
    }
}
