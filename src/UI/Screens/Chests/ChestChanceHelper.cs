/*
 * Estimates, as a percentage, how likely a chest reward item is to drop. GetDropChance turns each
 * min/max range into its midpoint and takes the group's share of the reward queue. It multiplies
 * that by the item's share of its group's weight, and for the super queue also by how often super
 * rewards appear. GetGroupWeight supplies that weight from shared storage, counting only items the
 * current user can get.
 */
using System.Collections.Generic;
using System.Linq;
using ServerData;
using static ServerData.Chests;
using ServerSide;
using UnityEngine;

namespace UI.Screens.Chests
{
    /// <summary>
    /// Helper class for calculating chance of chest rewards
    /// </summary>
    public static class ChestChanceHelper
    {
        /// <summary>
        /// Sums the weights of items in groupId whose inclusive level range holds the user's
        /// current level and whose restrictions pass; it returns 0 if none match.
        /// </summary>
        private static float GetGroupWeight(RestrictionChecker restrictionChecker, string groupId)
        {
            var weight = 0.0f;
            var storage = Storage.GetStorage();
            var userLevel = UserInfo.GetUserInfo().Level.CurrentValue;

            foreach (var chestItemPair in storage.ChestItems)
            {
                var isSuitableLevel = chestItemPair.Value.LevelMin <= userLevel && userLevel <= chestItemPair.Value.LevelMax;
                if (chestItemPair.Value.Group != groupId || !isSuitableLevel)
                    continue;

                if (restrictionChecker.IsSatisfied(chestItemPair.Value.Restrictions))
                    weight += chestItemPair.Value.Weight;
            }

            return weight;
        }

        /// <summary>
        /// Calculates chance of item drop
        /// </summary>
        /// <param name="restrictionChecker">Restriction checker</param>
        /// <param name="allGroups">All group items</param>
        /// <param name="group">Group item</param>
        /// <param name="item">Chest item</param>
        /// <param name="rollSuperQueue">Super queue roll info</param>
        /// <param name="countSuperRewards">Super rewards count</param>
        /// <param name="currentQueueLength">Current queue length</param>
        /// <param name="normalQueueLength">Normal queue length</param>
        /// <param name="isNormalQueue">Normal queue flag</param>
        /// <param name="isLastGroup">Last group flag</param>
        /// <returns>Drop chance</returns>
        public static float GetDropChance(RestrictionChecker restrictionChecker, IEnumerable<IGroupItem> allGroups, IGroupItem group, ChestItems item, RollEvery rollSuperQueue, 
            RollEverySuper countSuperRewards, int currentQueueLength, int normalQueueLength, bool isNormalQueue, bool isLastGroup)
        {
            var countCurrentSuperCount = (countSuperRewards.Min + countSuperRewards.Max)/2f;
            // Average super rewards per average roll interval, e.g. a super count of 1 to 3 and a
            // roll every 8 to 12 gives 2 / 10 = 0.2.
            var chanceShowingSuperReward = 1.0f*countCurrentSuperCount/((rollSuperQueue.Min + rollSuperQueue.Max)/2f);
            var currentGroupSize = 0.0f;
            if (isLastGroup)
            {
                // The last group takes whatever queue length the other groups' midpoints leave,
                // clamped at 0: a queue of 10 with other groups of 3 to 3 and 3 to 5 leaves 10 - 7
                // = 3.
                var otherGroupSize = allGroups.Where(someGroup => (someGroup != group)).Sum(someGroup => (someGroup.Min + someGroup.Max) / 2f);
                currentGroupSize = Mathf.Max(0, currentQueueLength - otherGroupSize);
            }
            else
            {
                currentGroupSize = (@group.Min + @group.Max)/2f;
            }
            var chanceToLast = currentGroupSize/currentQueueLength;
            if (isNormalQueue && isLastGroup)
            {
                // In the normal queue the last group gives up the slots taken by super rewards, so
                // 3 / 10 = 0.3 becomes 0.3 - 0.2 / 10 = 0.28.
                chanceToLast -= chanceShowingSuperReward/currentQueueLength;
            }
            // An item of weight 5 in a group weighing 20 gives 0.25, so the item chance becomes
            // 0.25 * 0.28 = 0.07, returned as 7.
            var chanceToItem = item.Weight/GetGroupWeight(restrictionChecker, item.Group);
            var chanceOfItemInGroup = chanceToItem*chanceToLast;
            if (!isNormalQueue)
            {
                // Super queue items are further scaled by super appearances per normal queue
                // length, e.g. 0.2 / 10 = 0.02.
                chanceOfItemInGroup *= chanceShowingSuperReward/normalQueueLength;
            }
            return chanceOfItemInGroup*100;
        }
        
    }
}
