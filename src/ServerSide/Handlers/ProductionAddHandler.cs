/*
 * Queues a new production slot for a storage item after checking that the user can pay its
 * ProducePrice. Slots form a chain. A new slot starts when the latest slot ends, or at the
 * command's unix StartTime when the queue is empty, and it lasts the item's ProduceTime. Creating
 * the slot is gated by the "production" key and spending by the "money" key. On both outcomes the
 * callbacks are finally swapped for a no-op success and a logging error.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx.Subjects;
using TimeManager = ServerSide.UserInfoComponents.TimeManager;

namespace ServerSide.Handlers
{
    public class ProductionAddHandler : BaseHandler
    {
        public const string ERROR_NOT_ENOUGH_MONEY = "ERROR_PRODUCTION_NOT_ENOUGH_MONEY";

        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            bool handled = false;
            if (command is ProductionAddCommand productionAddCommand)
            {
                var userInfo = UserInfo.GetUserInfo();
                var userInfoSlots = userInfo.ProductionInfo.Slots;
                var storageItem = Storage.GetStorage().Items[productionAddCommand.ItemId];

                var moneyData = UserInfo.MoneyCount.CreateFromServerMoneyCounts(storageItem.ProducePrice, 0);
                if (!userInfo.CheckEnoughMoney(moneyData))
                {
                    productionAddCommand.OnError(ERROR_NOT_ENOUGH_MONEY);
                }
                else
                {
                    if (ShouldUpdate("production", updateKeys))
                    {
                        // The id scan starts from 0, so the first slot gets id 1. With ids 2 and 5
                        // present the new id is 6, and gaps left by removed slots are not reused.
                        int maxId = 0;
                        for (int i = 0; i < userInfoSlots.Count; ++i)
                        {
                            if (userInfoSlots[i].Id > maxId)
                            {
                                maxId = userInfoSlots[i].Id;
                            }
                        }

                        // The start is the maximum EndTime over all slots, not the end of the last
                        // list entry: with slots ending in 20 and 50 minutes, the new slot starts
                        // in 50 minutes.
                        var time =  userInfoSlots.Count == 0 ? Utils.CreateFromUnixTime(productionAddCommand.StartTime) : userInfoSlots.Max(slot => slot.EndTime);
                            
                        userInfoSlots.Add(new ProductionInfo.Slot
                        {
                            Id = ++maxId,
                            ItemId = storageItem.Id,
                            StartTime = time,
                            EndTime = time.Add(storageItem.ProduceTime)
                        });
                    }

                    if (ShouldUpdate("money", updateKeys))
                    {
                        // Money is taken after the slot is queued, and under a separate key, so
                        // either change can happen without the other.
                        userInfo.SpendMoney(moneyData);
                    }

                    // OnSuccess runs before the callbacks are replaced.
                    productionAddCommand.OnSuccess(new Dictionary<string, object>());
                    handled = true;
                }

                // Unlike the accelerate handler, OnSuccess is overwritten unconditionally.
                productionAddCommand.OnSuccess = data => { }; 
                productionAddCommand.OnError = Debug.LogError;
            }
            else
            {
                Debug.Log("Missmatch command type");
            }

            return handled;
        }
    }
}
