/*
 * Wraps a storage item with a reactive owned count. For infinite grenades, TotalCount adds the
 * user's "ADDITIONAL_FREE_FIGHT_ITEMS" skill on top of that count, and sorting defers to the
 * item's own ordering.
 */
using Assets.Scripts.Common;
using ServerData;
using System.Collections.Generic;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class ItemInfo : BaseComponentInfo, System.IComparable<ItemInfo>
    {
        public readonly UnityBehavior<int> Count;

        public ItemInfo(ServerData.Item item, int count = 0)
        {
            Item = item;
            Count = new UnityBehavior<int>(count);
        }

        public ItemInfo(ServerData.Item item, Dictionary<string, object> data)
        {
            Item = item;
            // Reads "count" through the dictionary indexer, so data without that key throws
            // KeyNotFoundException.
            Count = new UnityBehavior<int>(Utils.ConvertToInt(data["count"]));
        }

        /// <summary>
        /// Each get on a bonus-eligible item builds a new combined stream that re-emits whenever
        /// the count or the skill changes. For example, a count of 2 with a skill of 1 yields 3.
        /// </summary>
        public IUnityObservable<int> TotalCount
        {
            get
            {
                if (Item.Infinite && Item.IsGrenade())
                {
                    UserInfo userInfo = UserInfo.GetUserInfo();
                    UnityBehavior<int> bonus = userInfo.GetSkill("ADDITIONAL_FREE_FIGHT_ITEMS");
                    return Observable.CombineLatest<int>((c1, c2) => c1 + c2, Count, bonus);
                }
                return Count;
            }
        }

        public int CompareTo(ItemInfo other)
        {
            return Item.CompareTo(other.Item);
        }
    }
}
