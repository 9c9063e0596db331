/*
 * Shows rewards one at a time in a single popup item view. Initialize stores the showers and a
 * completion callback, and ShowRewards starts at the first one. Each PopupItemView.eventShowNext
 * command moves to the next reward; after the last one, the view is hidden and the callback runs.
 * Changes to IsShowing are broadcast on EVENT_SHOW_FLYING_REWARDS once showing has started.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UI.Screens.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.Chests
{
    /// <summary>
    /// Popup reward controller, which shows rewards one by one
    /// </summary>
    public class FlyingRewardsController : MonoBehaviour
    {
        public const string EVENT_SHOW_FLYING_REWARDS = "FlyingRewardsController.ShowFlyingRewards";

        [SerializeField]
        private PopupItemView _flyingItem;

        private List<PopupItemShower> _items;

        private CompositeDisposable _subsriptions;

        public UnityBehavior<bool> IsShowing = new UnityBehavior<bool>(false);

        private int _nextItemIndex;

        private Action _onAllItemsShown;

        /// <summary>
        /// Blocks the IsShowing broadcast until ShowRewards has run; OnDisable clears it again.
        /// </summary>
        private bool _showingStarted;

        private void OnEnable()
        {
            _subsriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("PopupItemView.eventShowNext", OnShowNextItem),
                IsShowing.Subscribe(_ =>
                {
                    if (_showingStarted)
                    {
                        CommandsStreams.Main.OnNext(EVENT_SHOW_FLYING_REWARDS, IsShowing.CurrentValue);
                    }
                })
            };
        }

        public void Initialize(List<PopupItemShower> rewards, Action onAllItemsShown)
        {
            _flyingItem.gameObject.SetActive(false);
            _onAllItemsShown = onAllItemsShown;
            _items = rewards;
        }

        public void ShowRewards()
        {
            _showingStarted = true;
            _nextItemIndex = 0;
            IsShowing.OnNext(true);
            _flyingItem.gameObject.SetActive(true);
            OnShowNextItem();
        }

        /// <summary>
        /// Ends showing early; the callback only runs if showing was still active, so it is not
        /// called a second time.
        /// </summary>
        public void FinishShowing()
        {
            if (IsShowing.CurrentValue)
            {
                IsShowing.OnNext(false);
                _flyingItem.gameObject.SetActive(false);
                _onAllItemsShown.SafeInvoke();
            }
        }

        private void OnShowNextItem()
        {
            if (IsShowing.CurrentValue)
            {
                // A single reward is not shown: with Count 1 at index 0 the else branch ends
                // showing at once.
                var showingMultipleItems = _items.Count > 1;

                if (_nextItemIndex < _items.Count && showingMultipleItems)
                {
                    _items[_nextItemIndex].Show(_flyingItem, this);
                    _flyingItem.GetComponent<Animator>().SetTrigger("show");
                }
                else
                {
                    IsShowing.OnNext(false);
                    _flyingItem.gameObject.SetActive(false);
                    _onAllItemsShown.SafeInvoke();
                }
            }
            // Incremented even when not showing, so a stray next-item command only moves the
            // index.
            _nextItemIndex++;
        }

        public void OnDisable()
        {
            // Cleared before IsShowing is set to false, so disabling does not broadcast the
            // change.
            _showingStarted = false;
            IsShowing.OnNext(false);
            BuyChestHelper.SwitchShowingRewards(false);
            Utils.DisposeAndSetNull(ref _subsriptions);
        }
    }
}
