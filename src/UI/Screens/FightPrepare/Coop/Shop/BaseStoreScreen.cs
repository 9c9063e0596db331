/*
 * Drives a pooled grid of store slots for one server-side store. Initialize binds a
 * StoreController's reactive Items, NextUpdate and UpdatesTodayCount streams to the grid, the
 * refresh-time label and the reset price. Item changes arrive as ReactiveListCommand batches that
 * take cells from the pool or release them, and the cells are then re-sorted by sibling index.
 * Server requests go out through CommandsStreams with a loader shown until either callback fires,
 * and a per-frame check asks for items again when the controller needs an update and no request is
 * pending. Subclasses override Initialize, OnItemsUpdated and ItemsComparer to add pricing and
 * ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents.Store;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Storage = ServerData.Storage;
using Store = ServerData.Store;

namespace UI.Screens.FightPrepare.Coop.Shop
{
    public class BaseStoreScreen : MonoBehaviour
    {
        private const string REFRESH_TEXT_ID = "CoopRefreshText";

        [SerializeField] private RectTransform _grid;
        [SerializeField] private StoreItem _item;
        [SerializeField] private Text _title;
        [SerializeField] private Text _nextUpdate;
        [SerializeField] private ResourceItem _updatePrice;

        /// <summary>
        /// Created in Awake, so Awake must have run before Initialize, whose first step clears the
        /// pool.
        /// </summary>
        protected MonoBehaviourPool<StoreItem> _storeItemsPool;
        /// <summary>
        /// Cells now on screen, kept in display order, so that Remove can find a cell by slot id
        /// and UpdateOrder can sort them.
        /// </summary>
        private readonly List<StoreItem> _shownItems = new List<StoreItem>();
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// True from sending a command until its success or error callback runs. It stops Update
        /// from sending a new items request every frame while one is still in flight.
        /// </summary>
        private bool _isWaitingResponse;

        protected StoreController _storeController;
        private Storage _storage;
        protected Store _store;
        private UserInfo _userInfo;
        private Store.ResetPricePrice _resetPrice;
        /// <summary>
        /// Latest updates-today count, kept so that UpdateStore checks the same price that the
        /// button shows.
        /// </summary>
        private int _updatesCount;

        private void Awake()
        {
            _storeItemsPool = new MonoBehaviourPool<StoreItem>(_item, _grid, 12);
        }

        /// <summary>
        /// Must run each time the screen is bound to a store, because OnDisable drops the
        /// subscriptions and only a new call subscribes again.
        /// </summary>
        protected virtual void Initialize(UserInfo userInfo, Storage storage, Store store)
        {
            // Releases cells left over from a previous store before subscribing to the new one.
            ClearItems();
            _userInfo = userInfo;
            _storage = storage;
            _store = store;
            var storeId = _store.Id;
            _storeController = _userInfo.Stores.GetStore(storeId);

            _title.text = _store.Title;
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                _storeController.Items.Subscribe(OnItemsUpdated),
                _storeController.NextUpdate.Subscribe(UpdateAutoRefreshTimeLabel),
                _storeController.UpdatesTodayCount.Subscribe(UpdateResetPrice)
            };

            // Asks the server for items when the controller has none yet or is due for a refresh.
            if (_storeController.IsEmpty || _storeController.IsNeedUpdate)
            {
                GetItems();
            }
        }

        private void UpdateResetPrice(int updatesCount)
        {
            _updatesCount = updatesCount;
            _resetPrice = _store.ResetPrice;
            var money = GetResetPrice(updatesCount);
            _updatePrice.Initialize(_resetPrice.MoneyType.Code, money);
        }

        /// <summary>
        /// The price grows linearly with today's refreshes: with Money 10, Step 5 and 2 updates
        /// today, the price is 10 + 5 * 2 = 20.
        /// </summary>
        private int GetResetPrice(int updatesCount)
        {
            return _resetPrice.Money + _resetPrice.Step * updatesCount;
        }

        private void UpdateAutoRefreshTimeLabel(DateTime time)
        {
            _nextUpdate.text = _storage
                .GetPhrase(REFRESH_TEXT_ID)
                .F(time.ToShortTimeString());                
        }

        /// <summary>
        /// Both callbacks are set before the command is posted, so the loader is hidden and the
        /// waiting flag is cleared whether the server answers with success or with an error.
        /// </summary>
        private void SendCommandWithLoader(GameCommandBase commandToSend)
        {
            LoaderScreenController.ShowLoader(this);
            commandToSend.OnSuccess = data => OnReceiveResponseFromServer();
            commandToSend.OnError = error => OnReceiveResponseFromServer();
            _isWaitingResponse = true;
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", commandToSend);
        }
        
        [UsedImplicitly]
        public void UpdateStore()
        {
            // Checks the balance against the same price shown on the refresh button; if the
            // balance is short, no command is sent.
            var moneyCount = new UserInfo.MoneyCount(
                showInList: false, 
                code: _resetPrice.MoneyType.Code.ToString(),
                count: GetResetPrice(_updatesCount));
            var moneyCounts = new List<UserInfo.MoneyCount> { moneyCount };
            if (!_userInfo.CheckEnoughMoney(moneyCounts))
            {
                return;
            }
            
            var command = new StoreUpdateCommand(_storeController.Id);
            SendCommandWithLoader(command);
        }

        public void GetItems()
        {
            var command = new StoreItemsCommand(_storeController.Id);
            SendCommandWithLoader(command);
        }

        private void OnReceiveResponseFromServer()
        {
            _isWaitingResponse = false;
            LoaderScreenController.HideLoader(this);
        }

        /// <summary>
        /// Add-type commands take one cell per new item and then re-sort all cells. Remove matches
        /// cells by SlotId, releases the ones it finds and leaves the rest in order. Clear releases
        /// every cell, and any other command throws.
        /// </summary>
        protected virtual void OnItemsUpdated(ReactiveListCommand command, UserStoreItem[] items)
        {
            switch (command)
            {
                case ReactiveListCommand.NewList:
                case ReactiveListCommand.Add:
                case ReactiveListCommand.AddRange:
                case ReactiveListCommand.NewElements:
                    for (int i = 0; i < items.Length; i++)
                    {
                        UserStoreItem item = items[i];
                        StoreItem reusableItem = _storeItemsPool.Take();
                        reusableItem.Initialize(_storeController.Id, item);
                        _shownItems.Add(reusableItem);
                    }
                    UpdateOrder();
                    break;
                case ReactiveListCommand.Remove:
                    for (int i = 0; i < items.Length; i++)
                    {
                        UserStoreItem item = items[i];
                        StoreItem shownStoreItem = _shownItems.FirstOrDefault(shownItem => shownItem.UserStoreItem.SlotId == item.SlotId);
                        if (shownStoreItem != null)
                        {
                            _storeItemsPool.Release(shownStoreItem);
                            _shownItems.Remove(shownStoreItem);
                        }
                    }
                    break;
                case ReactiveListCommand.Clear:
                    ClearItems();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(command), command, null);
            }
        }

        private void ClearItems()
        {
            _storeItemsPool.ReleaseAll();
            _shownItems.Clear();
        }
        
        /// <summary>
        /// Sorting the list does not change the layout on its own, so each cell's sibling index is
        /// set to its list position and the grid draws in that order.
        /// </summary>
        private void UpdateOrder()
        {
            _shownItems.Sort(ItemsComparer);
            for (int i = 0; i < _shownItems.Count; i++)
            {
                StoreItem item = _shownItems[i];
                item.transform.SetSiblingIndex(i);
            }
        }

        protected virtual int ItemsComparer(StoreItem item1, StoreItem item2)
        {
            return Utils.CompareByOrderFromSmallToBig(item1.UserStoreItem.Items.Order, item2.UserStoreItem.Items.Order);
        }

        /// <summary>
        /// Runs every frame and returns early until Initialize has set a controller.
        /// </summary>
        public void Update()
        {
            if (_storeController == null)
            {
                return;
            }
            if (!_isWaitingResponse && _storeController.IsNeedUpdate)
            {
                GetItems();
            }
        }

        protected virtual void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
