/*
 * Buys one slot of a user store. Handle finds the store by StoreId and the item by SlotId, and
 * rejects missing or already bought items. It prices the slot with GetPriceMultiplier and GetPrice
 * and checks HasEnoughResources. It then delivers whichever of item, money or technology the slot
 * holds, spends the price, marks the slot bought and adds citadel reputation. Every outcome past
 * the type check ends in RemoveCommandCallbacks, and true is returned even for a mismatched type.
 */
using System;
using System.Collections.Generic;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using ServerSide.UserInfoComponents.Store;

namespace ServerSide.Handlers
{
    public class StoreBuyHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            if (command is StoreBuyCommand storeBuyCommand)
            {
                var userInfo = UserInfo.GetUserInfo();
                StoreController storeController = userInfo.Stores.GetStore(storeBuyCommand.StoreId);
                // An unknown slot id gives null here and is reported as an error.
                UserStoreItem itemToBuy = storeController.Items.Find(item => item.SlotId == storeBuyCommand.SlotId);
                if (itemToBuy == null)
                {
                    command.OnError("ERROR_ITEM_NOT_FOUND");
                    RemoveCommandCallbacks(command);
                    return false;
                }

                // Проверка на то купили ли мы уже этот предмет и вызов обработчика ошибки
                if (itemToBuy.IsBought.CurrentValue)
                {
                    command.OnError("ERROR_ITEM_IS_BOUGHT");
                    RemoveCommandCallbacks(command);
                    return false;
                }
                
                // The price is the slot price times the multiplier, rounded up: 99 with a 10%
                // discount gives ceil(89.1) = 90.
                int price = GetPrice(itemToBuy, GetPriceMultiplier(storeBuyCommand.StoreId, storeController), userInfo);
                // The price is charged in the slot's own PriceType currency.
                var buyMoneyCount = new UserInfo.MoneyCount(false, itemToBuy.Items.PriceType.Code.ToString(), price);
                List<UserInfo.MoneyCount> moneyCounts = new List<UserInfo.MoneyCount>{buyMoneyCount};
                // Проверка достаточно ли существующих ресурсов и вызов обработчика ошибки
                if (!userInfo.HasEnoughResources(moneyCounts))
                {
                    command.OnError("ERROR_NOT_ENOUGH_MONEY");
                    RemoveCommandCallbacks(command);
                    return false;
                }

                // Добавление предмета в инвентарь
                if (itemToBuy.Items.GetItem() != null)
                {
                    if (ShouldUpdate("items", updateKeys))
                    {
                        var itemInfo = userInfo.Items.Find(currentItem => currentItem.Item.Id == itemToBuy.Items.GetItem().Id);
                        if (itemInfo != null)
                        {
                            // An existing stack grows by Count; otherwise a new ItemInfo with that
                            // Count is added.
                            itemInfo.Count.OnNext(itemInfo.Count.CurrentValue + itemToBuy.Items.Count);
                        }
                        else
                        {
                            userInfo.Items.Add(new ItemInfo(itemToBuy.Items.GetItem(), itemToBuy.Items.Count));
                        }
                    }
                }
                // Добавление денег на счет
                else if (itemToBuy.Items.GetMoney() != null)
                {
                    if (ShouldUpdate("money", updateKeys))
                    {
                        var moneyToBuy = itemToBuy.Items.GetMoney();
                        var money = userInfo.Money.Find(m => m.Code == moneyToBuy.Code.ToString());
                        var countToAdd = itemToBuy.Items.Count;

                        // Bought money is capped at warehouse capacity: with 900 held, 300 bought
                        // and capacity 1000, the result is 1000 and 200 are not credited.
                        var result = UnityEngine.Mathf.Min(money.Count.CurrentValue + countToAdd,
                            userInfo.GetWarehouseCapacity(money.MoneyType.Code));
                        money.Count.OnNext(result); 
                    }
                }
                else if (itemToBuy.Items.GetTechnology() != null)
                {
                    if (ShouldUpdate("technology", updateKeys))
                    {
                        var technologyToBuy = itemToBuy.Items.GetTechnology();
                        var technologiesInfo = userInfo.Technologies.Find(tech => tech.Id == technologyToBuy.Id);
                        // A technology the user lacks in Technologies changes nothing, yet the
                        // purchase still completes.
                        if (technologiesInfo != null)
                        {
                            technologiesInfo.State.OnNext(UserInfo.Technology.StateE.Available);
                            technologiesInfo.StorageTech.LearningState.OnNext(ServerData.Technology.LearningStateE.Unvisited);
                        }
                    }
                }
                
                // Spending follows delivery and uses the same "money" key as money delivery.
                if (ShouldUpdate("money", updateKeys))
                {
                    userInfo.SpendMoney(moneyCounts);   
                }
                // IsBought is set regardless of updateKeys.
                itemToBuy.IsBought.OnNext(true);
                
                if (ShouldUpdate("CITADEL_REPUTATION", updateKeys))
                {
                    // Reputation rises by ReputationsForStoreOperations on every purchase,
                    // whichever store it came from.
                    int reputation = userInfo.CitadelReputation.CurrentValue + Storage.GetStorage().CitadelSettings.ReputationsForStoreOperations;
                    userInfo.CitadelReputation.OnNext(reputation);
                }
                

                command.OnSuccess(new Dictionary<string, object>());
                RemoveCommandCallbacks(command);
            }

            return true;
        }

        /// <summary>
        /// Returns 1 minus the store's percent discount. Only the citadel store, checked first, or
        /// the coop store gets a discount, so a discount of 25 gives 0.75 and any other store gives
        /// 1.
        /// </summary>
        private static float GetPriceMultiplier(int storeId, StoreController storeController)
        {
            float discount = 0;
            var storage = Storage.GetStorage();
            if (storage.CitadelSettings.Store.Id == storeId)
            {
                discount = storeController.GetDiscount(StoreController.StoreType.Citadel);
            }
            else if (storage.EconomicSettings.CoopStore.Id == storeId)
            {
                discount = storeController.GetDiscount(StoreController.StoreType.Coop);
            }

            return 1f - discount / 100f;
        }

        /// <summary>
        /// Unlike the other handlers, OnError becomes a no-op here, so errors raised afterwards are
        /// dropped without logging.
        /// </summary>
        private void RemoveCommandCallbacks(CommandBase command)
        {
            // !!! Убираем обработчики !!!
            command.OnSuccess = data => { };
            command.OnError = message => { };
        }
        
        /// <summary>
        /// priceWithDiscount receives the multiplier from GetPriceMultiplier. When the slot sells
        /// money, the rounded price is passed through userInfo.GetBuyPrice with the price currency
        /// code and the bought currency code.
        /// </summary>
        private static int GetPrice(UserStoreItem itemToBuy, float priceWithDiscount, UserInfo userInfo)
        {
            float price = UnityEngine.Mathf.Ceil(itemToBuy.Items.Price * priceWithDiscount);
            if (itemToBuy.Items.GetMoney() != null)
            {
                price = userInfo.GetBuyPrice(
                    itemToBuy.Items.PriceType.Code, 
                    itemToBuy.Items.GetMoney().Code,
                    price);
            }
            // The second ceiling rounds up any fraction that GetBuyPrice returns.
            return UnityEngine.Mathf.CeilToInt(price);
        }
    }
}
