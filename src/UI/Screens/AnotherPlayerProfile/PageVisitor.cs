/*
 * Builds one presenter per visited page view, registers it under the view's PageType and hands it
 * back to the view. SetPage switches the active presenter, calling ExitPage on the old one before
 * EnterPage on the new one. Dispose exits the current page and then disposes every registered
 * presenter.
 */
using System.Collections.Generic;

namespace UI.Screens.AnotherPlayerProfile
{
    public class PageVisitor : IPageVisitor
    {
        private readonly AnotherPlayerProfileData _userData;

        private readonly Dictionary<PageType, IPagePresenter> _presenters = new Dictionary<PageType, IPagePresenter>();

        private IPagePresenter _currentPresenter;

        public PageVisitor(AnotherPlayerProfileData userData)
        {
            _userData = userData;
        }

        public void Visit(IMainPageView view)
        {
            var presenter = new MainPagePresenter(view, _userData);
            // Keyed by page type, so visiting a second view of the same type replaces the earlier
            // presenter in the map.
            _presenters[view.PageType] = presenter;
            view.SetPresenter(presenter);
        }

        public void Visit(IArmorPageView view)
        {
            var presenter = new ArmorPagePresenter(view, _userData);
            _presenters[view.PageType] = presenter;
            view.SetPresenter(presenter);
        }

        public void SetPage(PageType pageType)
        {
            if (_currentPresenter != null)
                _currentPresenter.ExitPage();
            // The page type must have been visited first; an unknown key makes the dictionary
            // indexer throw KeyNotFoundException.
            _currentPresenter = _presenters[pageType];
            _currentPresenter.EnterPage();
        }

        public void Dispose()
        {
            if (_currentPresenter != null) 
                _currentPresenter.ExitPage();

            foreach (var presenter in _presenters.Values)
            {
                presenter.Dispose();
            }
        }
    }
}
