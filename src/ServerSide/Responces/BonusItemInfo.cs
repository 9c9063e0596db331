/*
 * Bonus-log entry for a quantity of one inventory item. The constructor scales the server "count"
 * by the modificator and resolves the item from storage by its "id". Entries for the same item id
 * merge by summing their counts, and item entries sort by the Item's own comparison.
 */
namespace ServerSide.Responces
{
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using ServerData;

    using UnityEngine;

    public class BonusItemInfo : BonusLogItem
    {
        public BonusItemInfo(Dictionary<string, object> dict, Storage storage, float modificator = 1)
            : base(TypeE.Item)
        {
            // The scaled count is floored, e.g. count 5 with modificator 1.5 gives 7.5, which is
            // stored as 7.
            Count = Mathf.FloorToInt(JsonUtils.JsonTryGet<int>("count", dict) * modificator);
            Item = storage.Items.FindValue(item => item.Id == JsonUtils.JsonTryGet<int>("id", dict));
        }

        public Item Item { get; private set; }

        public int Count { get; private set; }

        public override bool IsSame(BonusLogItem bonusLogItem)
        {
            var oth = bonusLogItem as BonusItemInfo;
            return (oth != null) && Item.Id.Equals(oth.Item.Id);
        }

        public override bool TryUnite(BonusLogItem bonusLogItem)
        {
            if (!IsSame(bonusLogItem))
            {
                return false;
            }

            // IsSame has already confirmed the type, so this cast cannot fail. Only this entry's
            // count grows; the other entry is left unchanged.
            Count += ((BonusItemInfo)bonusLogItem).Count;
            return true;
        }

        public override int CompareTo(BonusLogItem bonusLogItem)
        {
            var comparable = bonusLogItem as BonusItemInfo;
            if (comparable != null)
            {
                return Item.CompareTo(comparable.Item);
            }

            // Against an entry of another kind, the result is -1.
            return -1;
        }
    }
}
