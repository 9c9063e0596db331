/*
 * Shows reward tiles in a popup built from the context given to InitWithContext. Bonus items are
 * added at once. Further tiles are added one per EVENT_SHOW_NEXT, starting from OnShowFirstItem.
 * The order is technologies first, then money resources, then premium, stash and experience tiles
 * if the arguments request them. Money is sorted by type order unless the title is Stash. When
 * this popup's screen closes, each technology is queued as its own new-technology screen. A click
 * sends the back command and runs the close callback taken from the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using static CommandsStreams;
using JetBrains.Annotations;
using ServerData;
using static ServerData.Bonus;
using static ServerData.Money;
using Tools;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens
{
    [UiScreen(Type = ScreenType.GetResourcePopup)]
    public class GetResourcePopup : MonoBehaviour, IInitWithContext
    {
        [SerializeField, NotNull]
        private ContainerManager _itemsContainer;
        [SerializeField, NotNull]
        private Animator _animator;

        private const string TITLE_STATE = "TitleState";

        private Yarx.CompositeDisposable _subscriptions;
        private List<MoneyStruct> _resources;
        [CanBeNull]
        private List<Technology> _technologies;
        [CanBeNull]
        private List<BonusItem> _bonusItems;
        private Action _onCloseAction;
        /// <summary>
        /// This is the index in _resources of the next money tile to add.
        /// </summary>
        private int _currentItem;
        private bool _showStash;
        private bool _showPremium;
        private bool _showExp;
        /// <summary>
        /// This subscription lives from Awake to OnDestroy, unlike _subscriptions, which lives from
        /// InitWithContext to OnDisable.
        /// </summary>
        private IDisposable _closeScreenSubscribe;
        private Dictionary<int, int> _currentMoney;

        /// <summary>
        /// Each of these flags lets its extra tile appear at most once, even if EVENT_SHOW_NEXT
        /// arrives again after the end.
        /// </summary>
        private bool _stashShown;
        private bool _expShown;
        private bool _premShown;
        private bool _techShowed;

        private void Awake()
        {
            _closeScreenSubscribe = CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed);
        }

        public void InitWithContext(object context)
        {
            _itemsContainer.Clear();
            _currentItem = 0;
            // Every flag is reset and the container is cleared, so a new call starts from an empty
            // sequence.
            _showPremium = _showStash = _showExp = _expShown = _premShown = _stashShown = _techShowed = false;

            var args = context.GetFromContext<GetResourcePopupArgs>();
            if (args != null)
            {
                SetAnimator(TITLE_STATE, args.Title);
                _showStash = args.ShowStash;
                _showExp = args.ShowExp;
                _showPremium = args.ShowPrem;
            }
            else
            {
                SetAnimator(TITLE_STATE, ResourcePopupTitle.None);
            }

            _onCloseAction = context.GetFromContext<Action>();

            _resources = context.GetFromContext<List<MoneyStruct>>();
            _technologies = context.GetFromContext<List<Technology>>();

            _bonusItems = context.GetFromContext<List<BonusItem>>();

            _currentMoney = context.GetFromContext<Dictionary<int, int>>();

            // Bonus items are added all at once rather than one per event.
            ShowItems(_bonusItems);

            // Without a money list, a single MoneyStruct from the context is wrapped in a new
            // list. The list is therefore never null when OnShowNextItem reads its Count.
            if (_resources == null)
            {
                var money = context.GetFromContext<MoneyStruct>();
                _resources = new List<MoneyStruct>();
                if (money != null)
                {
                    _resources.Add(money);
                }
            }

            // Stash rewards keep their given order; all other rewards are sorted ascending by
            // MoneyType.Ord.
            if (!IsStash(args))
            {
                _resources.Sort((a, b) => a.MoneyType.Ord.CompareTo(b.MoneyType.Ord));
            }

            // Each tile's EVENT_SHOW_NEXT drives the next step. OnDisable disposes this
            // subscription.
            _subscriptions = new Yarx.CompositeDisposable
                {
                    CommandsStreams.Main.Subscribe(GetResourceItem.EVENT_SHOW_NEXT, OnShowNextItem)
                };
        }

        private static bool IsStash([CanBeNull]GetResourcePopupArgs args)
        {
            return args != null && args.Title == ResourcePopupTitle.Stash;
        }

        private void OnScreenClosed(ScreenType screen)
        {
            if (screen != ScreenType.GetResourcePopup)
                return;

            // Technology screens are queued only after this popup closes. The list is then
            // dropped, so a second close queues nothing.
            if (_technologies != null && _technologies.Count > 0)
            {
                UIManager.FlowScreens(_technologies.Select(t => new UIManager.FlowScreenItem(ScreenType.NewTechnologyPopup, Utils.WrapToContext(t))));
            }

            _technologies = null;
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
            _onCloseAction.SafeInvoke();
        }
        
        [UsedImplicitly]
        public void OnShowFirstItem()
        {
            // Starts the sequence and is invoked implicitly.
            OnShowNextItem();
        }

        private void OnShowNextItem()
        {
            // On the first step all technologies are added, then the method recurses once to add
            // the first money tile in the same step. _techShowed blocks further recursion. With
            // two resources, step 1 adds the technologies and resource 0, step 2 adds resource 1,
            // and step 3 adds the extras.
            if (_currentItem == 0 && NeedShowTech())
            {
                ShowTechnologies(_technologies);
                OnShowNextItem();
            }
            else if (_currentItem <= _resources.Count - 1)
            {
                ShowCurrentItem();
                _currentItem++;
            }
            else
            {
                // Once the resources run out, all requested extra tiles are added together in the
                // order premium, stash, experience.
                ShowPremiumIfNeed();
                ShowStashIfNeeded();
                ShowExpIfNeeded();
            }
        }

        private void ShowCurrentItem()
        {
            if (_currentItem < _resources.Count)
            {
                var view = _itemsContainer.AddPrefabItem().GetComponent<GetResourceItem>();
                // The final money tile is the one that stops the counting sound.
                var isLast = _currentItem == _resources.Count - 1;
                view.Init(_resources[_currentItem], _currentMoney, isLast);
            }
        }

        private bool NeedShowTech()
        {
            return !_techShowed && _technologies != null && _technologies.Count > 0;
        }

        private void ShowStashIfNeeded()
        {
            if (_showStash && !_stashShown)
            {
                _stashShown = true;
                var view = _itemsContainer.AddPrefabItem().GetComponent<GetResourceItem>();
                view.InitAsStash();
            }
        }

        private void ShowExpIfNeeded()
        {
            if (_showExp && !_expShown)
            {
                _expShown = true;
                var view = _itemsContainer.AddPrefabItem().GetComponent<GetResourceItem>();
                view.InitAsExp();
            }
        }

        private void ShowPremiumIfNeed()
        {
            if (_showPremium && !_premShown)
            {
                _premShown = true;
                var view = _itemsContainer.AddPrefabItem().GetComponent<GetResourceItem>();
                view.InitAsPremium();
            }
        }

        private void ShowTechnologies(List<Technology> technologies)
        {
            _techShowed = true;

            if (_technologies != null)
            {
                foreach (var technology in technologies)
                {
                    var view = _itemsContainer.AddPrefabItem().GetComponent<GetResourceItem>();
                    view.Init(technology);
                }
            }
        }

        private void ShowItems(List<BonusItem> bonusItems)
        {
            if (_bonusItems == null)
                return;

            foreach (var bonusItem in bonusItems)
            {
                var view = _itemsContainer.AddPrefabItem().GetComponent<GetResourceItem>();
                view.Init(bonusItem);
            }
        }

        private void SetAnimator(string name, object state)
        {
            _animator.SetInteger(name, (int)state);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _closeScreenSubscribe);
        }
    }

    /// <summary>
    /// Optional popup settings read from the context. When they are absent, the title is None and
    /// no extra tiles are shown.
    /// </summary>
    public class GetResourcePopupArgs
    {
        public ResourcePopupTitle Title;
        public bool ShowStash;
        public bool ShowExp;
        public bool ShowPrem;
    }
}
