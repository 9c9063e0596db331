/*
 * Citadel store screen that, on top of the base pooled grid, ties slots to population tiers from
 * CitadelSettings.Populations. Sorting the tiers by StoreSlots gives each slot id the population
 * that unlocks it. That map orders the cells and locks the unbought cells that the player's
 * current citadel population does not yet reach. After each item update the store discount is
 * applied again to every shown cell, and static helpers report the unlocked slot count and open
 * the screen for a recipe.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerSide;
using ServerSide.UserInfoComponents.Store;
using Yarx.Subjects;
using Storage = ServerData.Storage;

namespace UI.Screens.FightPrepare.Coop.Shop
{
    [UiScreen(Type = ScreenType.CitadelShop)]
    public class CitadelStore : BaseStoreScreen, IInitWithContext
    {
        private UserInfo _userInfo;
        private Storage _storage;

        /// <summary>
        /// Maps a slot id to the population needed to unlock it. It is filled in InitWithContext
        /// before the base Initialize can trigger any sorting.
        /// </summary>
        private readonly Dictionary<int, int> _populationBySlotId = new Dictionary<int, int>();

        public void InitWithContext(object context)
        {
            _userInfo = UserInfo.GetUserInfo();
            _storage = Storage.GetStorage();
            var store = _storage.CitadelSettings.Store;
            InitializeSlotsPopulation();
            Initialize(_userInfo, _storage, store);
        }

        /// <summary>
        /// Walks the tiers by ascending StoreSlots and fills ids from 1 up to each tier's
        /// StoreSlots, so a slot gets the first tier that covers it. For example, tiers (3 slots,
        /// population 10) and (5 slots, population 20) map slots 1-3 to 10 and slots 4-5 to 20.
        /// </summary>
        private void InitializeSlotsPopulation()
        {
            var populations = _storage.CitadelSettings.Populations;
            populations.Sort((a, b) => a.StoreSlots.CompareTo(b.StoreSlots));
            var storeSlot = 1;
            foreach (var populationsItem in populations)
            {
                for (; storeSlot <= populationsItem.StoreSlots; storeSlot++)
                {
                    _populationBySlotId[storeSlot] = populationsItem.Population;
                }
            }
        }

        private void UpdateItemsLockState(IList<StoreItem> storeItems)
        {
            var userInfo = UserInfo.GetUserInfo();
            var storage = Storage.GetStorage();
            var curPopulationValue = userInfo.CitadelPopulation.CurrentValue;

            var populations = storage.CitadelSettings.Populations;
            populations.Sort((a, b) => a.StoreSlots.CompareTo(b.StoreSlots));

            // Upper slot bound of the previous tier; each tier covers the slot ids above it up to
            // its own StoreSlots.
            var startSlotId = 0;
            foreach (var populationsItem in populations)
            {
                var isLocked = populationsItem.Population > curPopulationValue;
                foreach (var storeItem in storeItems)
                {
                    var storeItemSlotId = storeItem.UserStoreItem.SlotId;
                    // Bought cells are skipped and keep their lock state. With the tiers above and
                    // a population of 15, slots 1-3 unlock and unbought slots 4-5 lock, showing
                    // 20.
                    if (storeItemSlotId > startSlotId && storeItemSlotId <= populationsItem.StoreSlots && !storeItem.UserStoreItem.IsBought.CurrentValue)
                    {
                        storeItem.MarkAsLocked(isLocked, populationsItem.Population);
                    }
                }

                startSlotId = populationsItem.StoreSlots;
            }
        }

        /// <summary>
        /// Orders by Group first. Within a group, if both slots' unlock populations are within the
        /// current population, it orders by Items.Order; otherwise it orders by unlock population,
        /// so reachable cells come before locked ones. Every shown slot id must be in the
        /// population map, or the lookup throws.
        /// </summary>
        protected override int ItemsComparer(StoreItem item1, StoreItem item2)
        {
            var useStoreItem1 = item1.UserStoreItem;
            var useStoreItem2 = item2.UserStoreItem;
            var groupComparison = useStoreItem1.Items.Group.CompareTo(useStoreItem2.Items.Group);
            if (groupComparison == 0)
            {
                var maxValidSlotId = _userInfo.CitadelPopulation.CurrentValue;
                var populationById1 = _populationBySlotId[useStoreItem1.SlotId];
                var populationById2 = _populationBySlotId[useStoreItem2.SlotId];
                if (populationById1 <= maxValidSlotId && populationById2 <= maxValidSlotId)
                {
                    return useStoreItem1.Items.Order.CompareTo(useStoreItem2.Items.Order);
                }
                return populationById1.CompareTo(populationById2);
            }
            return groupComparison;
        }

        protected override void OnItemsUpdated(ReactiveListCommand command, UserStoreItem[] items)
        {
            base.OnItemsUpdated(command, items);

            // Cells taken from the pool start at full price, so the discount is applied again to
            // all used cells, not only the new ones.
            var discount = _storeController.GetDiscount(StoreController.StoreType.Citadel);
            foreach (var storeItem in _storeItemsPool.UsedItems)
            {
                storeItem.UpdatePrice(discount);
            }

            UpdateItemsLockState(_storeItemsPool.UsedItems);
        }

        /// <summary>
        /// Number of store slots the player's citadel population unlocks.
        /// </summary>
        public static int GetUnlockedSlotsCount()
        {
            var population = UserInfo.GetUserInfo().CitadelPopulation.CurrentValue;
            var unlockedSlots = 0;
            // Takes the largest StoreSlots among the tiers the population reaches, in any order,
            // and returns 0 if none is reached. A population of 15 with the tiers above gives 3.
            foreach (var populationsItem in Storage.GetStorage().CitadelSettings.Populations)
            {
                if (populationsItem.Population <= population && populationsItem.StoreSlots > unlockedSlots)
                {
                    unlockedSlots = populationsItem.StoreSlots;
                }
            }
            return unlockedSlots;
        }

        /// <summary>
        /// Slots unlock by population, not by citadel fights, so no fight index unlocks one: -1.
        /// </summary>
        public static int GetNextCitadelFightIndexToUnlockSlot()
        {
            return -1;
        }

        /// <summary>
        /// Opens the store for a recipe whose pieces it sells, closing the top screen first when
        /// asked.
        /// </summary>
        public static void OpenWithRecipe(ServerData.ItemRecipes recipe, bool closeTopScreen)
        {
            if (closeTopScreen)
            {
                UIManager.CloseScreen(UIManager.GetTopScreen());
            }
            UIManager.OpenScreen(ScreenType.CitadelShop, Utils.WrapToContext(recipe), true);
        }
    }
}
