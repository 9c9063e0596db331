/*
 * Hosts the other player's profile as a row of pages that the user steps through with left and
 * right buttons. InitWithContext must run first. It creates the presenter and a visitor built from
 * the profile data, lets every page accept the visitor, and indexes pages by type. It then sorts
 * the types into navigation order and opens the requested page through both the presenter and the
 * visitor. ShowPage sets button interactability from the page's position and drives the animator.
 * The view can also apply the CoreGameplay scene's light probes while shown, and restores the
 * previously active scene's probes when disabled.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarx.Subjects;

namespace UI.Screens.AnotherPlayerProfile
{
    [UiScreen(Type = ScreenType.AnotherPlayerProfile)]
    public class AnotherPlayerProfileView : MonoBehaviour, IView, IInitWithContext
    {
        [SerializeField]
        UnityEngine.UI.Button _leftButton;
        [SerializeField]
        UnityEngine.UI.Button _rightButton;
        [SerializeField]
        Animator _animator;
        [SerializeField]
        List<PageView> _pageViews;

        Dictionary<PageType, PageView> _pageViewsDictionary = new Dictionary<PageType, PageView>();
        List<PageType> _pageTypes;

        IPresenter _presenter;
        PageView _currentPage;
        PageVisitor _pageVisitor;
        bool _applyLightprobes;
        bool _restoreLightprobes;
        Scene _cachedScene;

        public void InitWithContext(object context)
        {
            var userInfoContext = Utils.GetFromContext<AnotherPlayerProfileContext>(context);

            if (userInfoContext == null)
            {
                Debug.LogError("Context is null");
                return;
            }

            // _applyLightprobes only gates the switch below. _restoreLightprobes tells OnDisable
            // to reapply the probes of the scene that was active before.
            _applyLightprobes = _restoreLightprobes = userInfoContext.ApplyLightprobes;
            if (_applyLightprobes)
            {
                _cachedScene = SetLightProbes("CoreGameplay");
            }

            _presenter = new Presenter(this);
            _pageVisitor = new PageVisitor(userInfoContext.UserData);

            foreach (var page in _pageViews)
            {
                page.AcceptVisitor(_pageVisitor);
                // A later page with the same PageType replaces an earlier one in the dictionary,
                // but every page in the list has still accepted the visitor.
                _pageViewsDictionary[page.PageType] = page;
            }

            // Navigation order is the ascending order of the enum values, not the order of pages
            // in the inspector list. For example, types 2, 0 and 5 give the order 0, 2, 5.
            _pageTypes = _pageViewsDictionary.Keys.OrderBy(value => value).ToList();

            // Removing listeners first keeps repeated initialization from stacking handlers that
            // would move several pages per press.
            _leftButton.onClick.RemoveAllListeners();
            _leftButton.onClick.AddListener(ToPreviousPage);

            _rightButton.onClick.RemoveAllListeners();
            _rightButton.onClick.AddListener(ToNextPage);

            _presenter.SetPage(userInfoContext.PageToShow);
            _pageVisitor.SetPage(userInfoContext.PageToShow);
        }

        public void ShowPage(PageType pageType)
        {
            if (!_pageTypes.Contains(pageType))
            {
                return;
            }

            var pageIndex = _pageTypes.IndexOf(pageType);

            // At index 0 the left button is disabled, and at the last index the right one is. With
            // three pages, index 1 enables both.
            ToggleLeftButtonInteractability(pageIndex != 0);
            ToggleRightButtonInteractability(pageIndex != _pageTypes.Count - 1);


            _currentPage = _pageViewsDictionary[pageType];

            _animator.SetInteger("ScreenState", (int)pageType);
        }

        void OnDisable()
        {
            if (_restoreLightprobes)
            {
                // Started on a separate runner because coroutines on an object that is being
                // disabled do not keep running.
                Singleton<Network.DoOnMainThread>.Instance.StartCoroutine(LightProbesContainer.SetLightProbesRoutine(_cachedScene));
            }

            Utils.DisposeAndSetNull(ref _pageVisitor);
        }

        void ToggleLeftButtonInteractability(bool interactable)
        {
            _leftButton.interactable = interactable;
        }

        void ToggleRightButtonInteractability(bool interactable)
        {
            _rightButton.interactable = interactable;
        }

        void ToPreviousPage()
        {
            var pageType = _currentPage.PageType;

            ToPage(_pageTypes.IndexOf(pageType) - 1);
        }

        void ToNextPage()
        {
            var pageType = _currentPage.PageType;

            ToPage(_pageTypes.IndexOf(pageType) + 1);
        }

        /// <summary>
        /// Out-of-range indices, such as -1 from the first page, are ignored, so the buttons cannot
        /// leave the list.
        /// </summary>
        void ToPage(int pageIndex)
        {
            if (pageIndex >= 0 && pageIndex < _pageTypes.Count)
            {
                _presenter.SetPage(_pageTypes[pageIndex]);
                _pageVisitor.SetPage(_pageTypes[pageIndex]);
            }
        }

        Scene SetLightProbes(string sceneName)
        {
            var additiveScene = SceneManager.GetSceneByName(sceneName);
            return SetLightProbes(additiveScene);
        }

        /// <summary>
        /// Returns the scene that was active before the switch, which OnDisable later uses to
        /// restore its probes. The given scene's probes are applied by a coroutine on this object.
        /// </summary>
        Scene SetLightProbes(Scene scene)
        {
            var currentScene = SceneManager.GetActiveScene();
            StartCoroutine(LightProbesContainer.SetLightProbesRoutine(scene));
            return currentScene;
        }
    }
}
