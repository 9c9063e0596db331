/*
 * Completes a queued production slot immediately in exchange for premium currency. Handle finds
 * the slot by id and prices the time still left through AdminInfo.GetTimeCost. It checks the
 * shortfall with GetMissingMoney, then spends the money, grants the item and drops the slot, each
 * step gated by its ShouldUpdate key. Once handling ends, OnError is switched to Unity's error
 * log.
 */
using System.Collections.Generic;
using ServerData;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using Yarx.Subjects;
using static ServerData.UserInfoExtensions;


namespace ServerSide.Handlers
{
    public class ProductionAccelerateHandler : BaseHandler
    {
        public const string ERROR_NOT_ENOUGH_MONEY = "ERROR_ACCELERATE_TECHNOLOGY_NOT_ENOUGH_MONEY";

        public override bool Handle(CommandBase command, HashSet<string> updateKeys)
        {
            bool res = false;
            if (command is ProductionAccelerateCommand productionAccelerateCommand)
            {
                var userInfo = UserInfo.GetUserInfo();
                var userInfoSlots = userInfo.ProductionInfo.Slots;
                var product = userInfoSlots.Find(slot => slot.Id == productionAccelerateCommand.SlotId);

                // An unknown slot id returns false without calling OnError and without replacing
                // any callback.
                if (product == null)
                {
                    return false;
                }
                

                // Time is counted from the later of now and the slot's start, so a slot waiting
                // behind others pays only its own duration: a start 10 minutes ahead and an end 40
                // minutes ahead are charged for 30 minutes, not 40.
                var startTime = TimeManager.Get().Now < product.StartTime ? product.StartTime : TimeManager.Get().Now;

                var premiumCountA = AdminInfo.GetTimeCost(product.EndTime - startTime);
                var premiumA = new UserInfo.MoneyCount(false, CashTypes.code.ToString(), premiumCountA);
                
                List<UserInfo.MoneyCount> moneyCounts =
                    new List<UserInfo.MoneyCount>{premiumA};
                
                var missingMoney = userInfo.GetMissingMoney(moneyCounts);

                // Any non-empty shortfall list blocks the purchase, and nothing is spent or
                // granted.
                if (missingMoney.Count > 0)
                {
                    productionAccelerateCommand.OnError(ERROR_NOT_ENOUGH_MONEY);
                }
                else
                {
                    if (ShouldUpdate("money", updateKeys))
                    {
                        userInfo.SpendMoney(moneyCounts);
                    }
                    if (ShouldUpdate("items", updateKeys))
                    {
                        // The produced item is added before the slot is removed, and both happen
                        // under the "items" key.
                        userInfo.AddItem(Storage.GetStorage().Items[product.ItemId], 1);
                        userInfo.ProductionInfo.Remove(product);
                    }

                    productionAccelerateCommand.OnSuccess(new Dictionary<string, object>());
                    res = true;
                }

                // OnSuccess is replaced only when it is null, so a success callback that is
                // already set stays attached, while OnError is always replaced.
                if (productionAccelerateCommand.OnSuccess == null) productionAccelerateCommand.OnSuccess = data => { };
                productionAccelerateCommand.OnError = UnityEngine.Debug.LogError;
            }
            else
            {
                UnityEngine.Debug.Log("Miss much command type");
            }


            return res;
        }
    }
}
