/*
 * Names the main page presenter, adding no members to IPagePresenter.
 */
namespace UI.Screens.AnotherPlayerProfile
{
    public interface IMainPagePresenter : IPagePresenter
    {
    }
}
