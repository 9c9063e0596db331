/*
 * A page view names its page type, and the generic form also takes its presenter.
 */
namespace UI.Screens.AnotherPlayerProfile
{
    public interface IPageView
    {
        PageType PageType { get; }
    }

    public interface IPageView<TPresenter> : IPageView
    {
        void SetPresenter(TPresenter pagePresenter);
    }
}
