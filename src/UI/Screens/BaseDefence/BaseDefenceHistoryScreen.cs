/*
 * Scrolling screen listing the player's base defence history, newest first. Awake takes the
 * reactive item list once. While enabled, every list change rebuilds the adapter from a sorted
 * snapshot. UpdateItem binds each visible row to its entry and to a profile button for the
 * attacker. Disabling marks every entry as viewed before dropping the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UI.Screens.AnotherPlayerProfile;
using UIExtension.Controllers;
using UnityEngine;
using Yarx.Subjects;
using Common.Scheduler;
using ServerSide;
using ServerData;

namespace UI.Screens.BaseDefence
{
    [UiScreen(Type = ScreenType.BaseDefenceHistory)]
    public class BaseDefenceHistoryScreen : VirtualList
    {
        private ReactiveList<BaseDefenceHistory.BaseDefenceHistoryItem> _items;

        private IDisposable _itemsSubscription;
        private Storage _storage;

        protected override void Awake()
        {
            base.Awake();
            _storage = Storage.GetStorage();
            _items = UserInfo.GetUserInfo().BaseDefenceHistory.BaseDefenceHistoryItems;
        }

        private void OnEnable()
        {
            // The subscription lives only while the screen is enabled; OnDisable disposes it.
            _itemsSubscription = _items.Subscribe(OnItemsChanged);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Pushing true into each IsViewed updates any view subscribed to that entry's viewed
            // state, so leaving the screen counts all entries as seen.
            foreach (var item in _items)
                item.IsViewed.OnNext(true);
            Utils.DisposeAndSetNull(ref _itemsSubscription);
        }

        private void OnItemsChanged(ReactiveListCommand command, BaseDefenceHistory.BaseDefenceHistoryItem[] items)
        {
            // A fresh adapter is built on every change because each adapter holds its own sorted
            // copy and never sees later list changes.
            SetAdapter(new BaseDefenceHistoryItemsAdapter(_items));
        }

        protected override void UpdateItem(GameObject go, object data)
        {
            var item = data as BaseDefenceHistory.BaseDefenceHistoryItem;
            go.GetComponent<BaseDefenceHistoryScreenItem>().Init(_storage, item);
            // The attacker id is passed as text together with the first-mission flag of the entry.
            go.GetComponent<ShowAnotherPlayerProfileButton>().Initialize(item.AttackerId.ToString(), item.IsFirstMission);
        }

        /// <summary>
        /// Snapshot adapter over the history, sorted once at construction.
        /// </summary>
        private sealed class BaseDefenceHistoryItemsAdapter : IAdapter
        {
            private readonly List<BaseDefenceHistory.BaseDefenceHistoryItem> _items;

            public BaseDefenceHistoryItemsAdapter(ReactiveList<BaseDefenceHistory.BaseDefenceHistoryItem> items)
            {
                // Descending AttackTime puts the newest attack at index 0.
                _items = items.OrderByDescending(i => i.AttackTime).ToList();
            }

            public int GetCount()
            {
                return _items.Count;
            }

            public object GetItem(int index)
            {
                return _items[index];
            }

            public int GetIndex(object item)
            {
                // Returns -1 when the object is not in this snapshot.
                return _items.IndexOf(item as BaseDefenceHistory.BaseDefenceHistoryItem);
            }
        }
    }
}
