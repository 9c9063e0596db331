/*
 * Top-level profile presenter that only forwards a page switch to its view's ShowPage.
 */
namespace UI.Screens.AnotherPlayerProfile
{
    public class Presenter : IPresenter
    {
        private IView _view;
        public Presenter(IView view)
        {
            _view = view;
        }
        
        public void SetPage(PageType pageType)
        {
            _view.ShowPage(pageType);
        }
    }
    
}
