/*
 * Checks whether adding an amount of a resource to the user's stock would stay within that
 * resource's warehouse capacity. One overload takes a resource code and amount directly. The other
 * works from a drone's cargo or, for a drone with no resource code, from the money rewards it
 * carries.
 */
using ServerSide;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;
using Yarx;

namespace UI.Screens.Mine.Drones
{
    public static class WarehouseHelper
    {
        /// <summary>
        /// A positive ResourceCode means mined cargo. Otherwise the first BonusMoneyInfo in the
        /// reward list decides the result. A drone with neither returns true.
        /// </summary>
        public static bool IsEnoughCapacityInWarehouse(DroneInfo droneInfo)
        {
            var userInfo = UserInfo.GetUserInfo();
            if (droneInfo.ResourceCode > 0)
            {
                return IsEnoughCapacityInWarehouse(userInfo, droneInfo.ResourceCode, droneInfo.ResourceCount);
            }
            else
            {
                if (droneInfo.Rewards != null)
                {
                    foreach (var reward in droneInfo.Rewards.Items)
                    {
                        if (reward is BonusMoneyInfo)
                        {
                            var bonusMoney = reward as BonusMoneyInfo;
                            return IsEnoughCapacityInWarehouse(userInfo, bonusMoney.MoneyType.Code, bonusMoney.Value);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Capacity is compared with stock plus the added amount, equality allowed: capacity 100,
        /// stock 70, added 30 gives 100 ≥ 100, so true. A resource with no warehouse entry has
        /// unlimited capacity, and a missing money entry counts as zero stock.
        /// </summary>
        public static bool IsEnoughCapacityInWarehouse(UserInfo userInfo, int moneyCode, int addedCount)
        {
            var resource = userInfo.GetWarehouseResource(moneyCode.ToString());
            float capacity = resource != null ? resource.Capacity : float.MaxValue;
            var moneyCount = userInfo.Money.Find(item => item.Code == moneyCode.ToString());
            int money = moneyCount == null ? 0 : moneyCount.Count.CurrentValue;
            int expectedResourceCount = addedCount + money;
            var isEnoughtCapacity = capacity >= expectedResourceCount;
            return isEnoughtCapacity;
        }
    }
}
