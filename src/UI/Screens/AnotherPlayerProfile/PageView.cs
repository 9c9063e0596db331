/*
 * Base MonoBehaviours for profile pages: each carries an inspector-set PageType and accepts a
 * visitor, and the generic form keeps the presenter handed to it.
 */
using Assets.Scripts.Common;
using ServerSide.Commands;
using UI.Screens.PlayerProfile;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    public abstract class PageView : MonoBehaviour, IPageView
    {
        [SerializeField] private PageType _pageType;

        public PageType PageType => _pageType;

        public abstract void AcceptVisitor(IPageVisitor visitor);
    }

    public abstract class PageView<TPresenter> : PageView, IPageView<TPresenter>
    {
        /// <summary>
        /// Stays null until SetPresenter runs, which PageVisitor calls when it visits the view.
        /// </summary>
        protected TPresenter _pagePresenter;

        public void SetPresenter(TPresenter pagePresenter)
        {
            _pagePresenter = pagePresenter;
        }
    }
}
