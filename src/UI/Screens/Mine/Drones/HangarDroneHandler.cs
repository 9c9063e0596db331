/*
 * Handles a click on the hangar. If any drone holds resources, it collects them; otherwise it
 * opens the screen configured in the base class. Before collecting, it adds up each resource type
 * across drones that need unloading and checks the totals against warehouse capacity. If anything
 * would overflow, a popup offers two choices: collect everything, or collect only the drones that
 * still fit. The partial choice sorts drones per resource type by load, largest first, and picks
 * them in that order while the warehouse has room.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Tasks;
using Yarx;

namespace UI.Screens.Mine.Drones
{
    public class HangarDroneHandler : OpenScreenOnClick
    {
        protected override void PerformClickAction()
        {
            var userInfo = UserInfo.GetUserInfo();
            var hasDronesWithResources = userInfo.Drones.HasDronesWithResources();

            // The base screen opens only when there is nothing to collect.
            if (hasDronesWithResources)
            {
                var hasOverflowWarehouse = HasOverflowWarehouse(userInfo);
                if (hasOverflowWarehouse)
                {
                    ShowWarehouseNotification();
                    return;
                }

                CollectAllResources();
            }
            else
            {
                base.PerformClickAction();
            }
        }

        /// <summary>
        /// Totals are per resource code because several drones can bring the same resource: two
        /// drones with 40 of code 3 are checked as 80 against that resource's capacity.
        /// </summary>
        private bool HasOverflowWarehouse(UserInfo userInfo)
        {
            var resourcesInfo = new Dictionary<int, int>();
            foreach (var droneInfo in userInfo.Drones.DroneInfos)
            {
                if (!droneInfo.IsNeedUnload)
                {
                    continue;
                }

                // AddValue accumulates into the existing key, so drones with the same code add up.
                resourcesInfo.AddValue(droneInfo.ResourceCode, droneInfo.ResourceCount);
            }

            foreach (var keyValue in resourcesInfo)
            {
                var moneyCode = keyValue.Key;
                var countResources = keyValue.Value;
                var isEnough = WarehouseHelper.IsEnoughCapacityInWarehouse(userInfo, moneyCode, countResources);
                if (!isEnough)
                {
                    return true;
                }
            }

            return false;
        }

        private void ShowWarehouseNotification()
        {
            var phrasesDict = AdminInfo.WarehouseLimitPhrases["Drone"];
            // Yes collects everything regardless of overflow; No collects only the drones that
            // fit.
            var popup = new PopupArgs(CollectAllResources, CollectDronesThatNotOverflowWarehouse,
                phrasesDict["title"], phrasesDict["content"])
            {
                ButtonYesPhrase = phrasesDict["yes"],
                ButtonNoPhrase = phrasesDict["no"]
            };

            UIManager.OpenScreen(ScreenType.PopupScreen, popup);
        }

        private void CollectAllResources()
        {
            // Collect-all gets null here, while the partial path passes explicit drone ids.
            var command = new DroneCollectAllCommand(null);
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        private void CollectDronesThatNotOverflowWarehouse()
        {
            var userInfo = UserInfo.GetUserInfo();
            var sortedDronesByMoneyCode = GetSortedDronesByMoneyCode(userInfo);
            var noOverflowDrones = GetDronesThatNotOverflowWarehouse(sortedDronesByMoneyCode, userInfo);
            // No command is sent when not even one drone fits.
            if (noOverflowDrones.Count > 0)
            {
                var command = new DroneCollectAllCommand(noOverflowDrones.ToArray());
                CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
            }
        }

        /// <summary>
        /// Greedy fill per resource code, with drones already sorted largest first. A drone is
        /// skipped if it would push the stock over capacity, and later, smaller drones can still
        /// fit. With capacity 100, stock 60 and loads 30, 20, 10: 30 fits (90), 20 is skipped
        /// (110), and 10 fits (100).
        /// </summary>
        private static List<int> GetDronesThatNotOverflowWarehouse(
            Dictionary<int, List<DroneInfo>> sortedDronesByMoneyCode, UserInfo userInfo)
        {
            var result = new List<int>();
            foreach (var keyValue in sortedDronesByMoneyCode)
            {
                var moneyCode = keyValue.Key;
                var drones = keyValue.Value;
                var resource = userInfo.GetWarehouseResource(moneyCode.ToString());
                // A resource with no warehouse entry gets an unlimited capacity, so all its drones
                // are taken.
                var capacity = resource != null ? resource.Capacity : float.MaxValue;
                var moneyCount = userInfo.Money.Find(item => item.Code == moneyCode.ToString());
                var money = moneyCount == null ? 0 : moneyCount.Count.CurrentValue;
                foreach (var drone in drones)
                {
                    var expectedResourceCount = money + drone.ResourceCount;
                    if (capacity >= expectedResourceCount)
                    {
                        result.Add(drone.Id);
                        // Later drones of the same code are checked against the stock including
                        // the drones already picked.
                        money = expectedResourceCount;
                    }
                }
            }

            return result;
        }

        private static Dictionary<int, List<DroneInfo>> GetSortedDronesByMoneyCode(UserInfo userInfo)
        {
            var sortedDronesByMoneyCode = new Dictionary<int, List<DroneInfo>>();
            foreach (var drone in userInfo.Drones.DroneInfos)
            {
                if (!drone.IsNeedUnload)
                {
                    continue;
                }

                if (!sortedDronesByMoneyCode.ContainsKey(drone.ResourceCode))
                {
                    sortedDronesByMoneyCode[drone.ResourceCode] = new List<DroneInfo>();
                }

                sortedDronesByMoneyCode[drone.ResourceCode].Add(drone);
            }

            foreach (var moneyCodeDrones in sortedDronesByMoneyCode.Values)
            {
                // The comparison is reversed so each list is in descending ResourceCount order,
                // which the greedy fill relies on.
                moneyCodeDrones.Sort((a, b) => b.ResourceCount.CompareTo(a.ResourceCount));
            }

            return sortedDronesByMoneyCode;
        }
    }
}
