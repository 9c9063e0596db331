/*
 * Keeps a reactive list of production entries matched to the storage items that are visible in
 * production for the current user. The list is rebuilt whenever technologies, production slots,
 * completed production, inventory items, weapons or armors change. Selection arrives as an item id
 * on the main command stream, and SelectedItem turns each id into the matching entry. When
 * completed items are added, a take command is sent to the server for each one. Dispose ends every
 * subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;
using Debug = UnityEngine.Debug;

namespace UI.Screens.WeaponProduction
{
    public sealed class ProductionManager : IDisposable
    {
        public const string EVENT_SELECT_PRODUCTION_ITEM = "ProductionManager.SelectProductionItem";

        private readonly Storage _storage;
        private readonly UserInfo _userInfo;
        private readonly ProductionInfo _productionInfo;
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Holds the id from the last selection event. It starts at -1 until any selection event
        /// arrives.
        /// </summary>
        private readonly UnityBehavior<int> _selectedItemId = new UnityBehavior<int>(-1);

        public ProductionManager()
        {
            ProductionItems = new ReactiveList<ProductionItem>();

            // The lookup runs again on each id emission, so it searches the list as it is at that
            // moment, not as it was at construction.
            SelectedItem = _selectedItemId.Select(id => ProductionItems.Find(item => item.Id == id));

            _storage = Storage.GetStorage();
            _userInfo = UserInfo.GetUserInfo();
            _productionInfo = _userInfo.ProductionInfo;

            // The handlers read _storage, _userInfo and _productionInfo, so those fields are
            // assigned before any subscription is made.
            _subscriptions = new CompositeDisposable
            {
                _userInfo.Technologies.Subscribe(OnTechnologiesUpdate),
                _productionInfo.Slots.Subscribe(OnSlotsUpdate),
                _productionInfo.CompleteProducedItems.Subscribe(OnProducedItemsUpdate),
                _userInfo.Items.Subscribe(OnItemsUpdate),
                _userInfo.AllWeapons.Subscribe(OnWeaponsUpdate),
                _userInfo.Armors.Subscribe(OnArmorsUpdate),
                CommandsStreams.Main.Subscribe<int>(EVENT_SELECT_PRODUCTION_ITEM, OnProductionItemSelect)
            };
        }

        public ReactiveList<ProductionItem> ProductionItems
        {
            get;
            private set;
        }

        public IUnityObservable<ProductionItem> SelectedItem
        {
            get;
            private set;
        }

        /// <summary>
        /// Each entry recounts itself. This runs after any change that can alter owned or completed
        /// quantities.
        /// </summary>
        private void UpdateProducedItemsCount()
        {
            foreach (var item in ProductionItems)
            {
                item.UpdateCount();
            }
        }

        private void OnProductionItemSelect(int itemId)
        {
            _selectedItemId.OnNext(itemId);
        }

        private void OnItemsUpdate(ReactiveListCommand command, ItemInfo[] items)
        {
            UpdateItems();
            UpdateProducedItemsCount();
        }

        /// <summary>
        /// Counts are refreshed first for every command. Only an Add triggers taking the new items,
        /// and any other command rebuilds the list instead.
        /// </summary>
        private void OnProducedItemsUpdate(ReactiveListCommand command, ProductionInfo.ProducedItem[] items)
        {
            UpdateProducedItemsCount();

            if (command == ReactiveListCommand.Add)
            {
                foreach (var item in items)
                {
                    TakeItem(item.ItemId);
                }
            }
            else
            {
                UpdateItems();
            }
        }

        private void OnWeaponsUpdate(ReactiveListCommand command, WeaponInfo[] weaponInfos)
        {
            UpdateItems();
            UpdateProducedItemsCount();
        }

        private void OnArmorsUpdate(ReactiveListCommand command, ArmorInfo[] armorInfos)
        {
            UpdateItems();
            UpdateProducedItemsCount();
        }

        private void OnSlotsUpdate(ReactiveListCommand command, ProductionInfo.Slot[] slots)
        {
            UpdateItems();
        }

        private void OnTechnologiesUpdate(ReactiveListCommand command, UserInfo.Technology[] technologies)
        {
            UpdateItems();
        }

        /// <summary>
        /// Diffs the current entries against the freshly filtered storage items, so surviving
        /// entries are reused rather than recreated. For example, with entries for A and B and
        /// visible items B and C, B is struck from both lists, C is added as a new entry, and A is
        /// removed.
        /// </summary>
        private void UpdateItems()
        {
            List<Item> items = _storage.Items.Values.Where(i => i.IsVisibleInProduction(_userInfo)).ToList();

            // Starts as every current entry; entries whose item is still visible are taken off in
            // the loop below.
            List<ProductionItem> itemsToRemove = ProductionItems.ToList();
            foreach (var productionItem in ProductionItems)
            {
                if (items.Contains(productionItem.Item) == false)
                {
                    continue;
                }
            
                items.Remove(productionItem.Item);
                itemsToRemove.Remove(productionItem);
            }

            ProductionItems.AddRange(items.Select(i => new ProductionItem(i, SelectedItem)));
            ProductionItems.RemoveAll(i => itemsToRemove.Contains(i));

            // States are refreshed for all entries, including kept ones, because slots or
            // technologies may have changed without changing which items are visible.
            foreach (ProductionItem productionItem in ProductionItems)
            {
                productionItem.UpdateState(_userInfo);
            }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Nothing is sent unless the production info reports a completed unit for this id. Success
        /// is ignored and errors are only logged.
        /// </summary>
        private void TakeItem(int itemId)
        {
            if (_productionInfo.IsAnyProduced(itemId) == false)
            {
                return;
            }

            ProductionTakeItemCommand takeCommand = new ProductionTakeItemCommand(itemId, false)
            {
                OnSuccess =  _ => {},
                OnError = Debug.LogError
            };
       
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", takeCommand);     
        }
    }
}
