/*
 * Bonus-log entry for an amount of one money type. The dictionary constructor fills three amounts,
 * each scaled by the modificator: Value from the integer "money" field, PreciseValue from the
 * float "sum" field, and UnconstrainedValue as PreciseValue floored. The second constructor sets
 * the amounts directly. Entries of the same MoneyType merge by adding only Value.
 */
namespace ServerSide.Responces
{
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using ServerData;

    using UnityEngine;

    public class BonusMoneyInfo : BonusLogItem
    {
        public BonusMoneyInfo(Dictionary<string, object> dict, Storage storage, float modificator = 1)
            : base(TypeE.Money)
        {
            // For example, money 10 with modificator 1.25 gives 12.5, which is floored to 12.
            Value = Mathf.FloorToInt(JsonUtils.JsonGetIntAlways("money", dict, 0) * modificator);
            PreciseValue = JsonUtils.JsonGetFloat("sum", dict, 0) * modificator;
            // Derived from the scaled float, e.g. a sum of 3 with modificator 2.6 gives 7.8, which
            // is floored to 7.
            UnconstrainedValue = Mathf.FloorToInt(PreciseValue);
            PrevValue = null;
            var moneyTypeCode = JsonUtils.JsonGetInt("moneyType", dict);
            // The money type is resolved by matching its Code against the "moneyType" field.
            MoneyType = storage.MoneyTypes.FindValue(moneyType => moneyType.Code == moneyTypeCode);
        }

        /// <summary>
        /// This constructor leaves PreciseValue at 0 and PrevValue null.
        /// </summary>
        public BonusMoneyInfo(MoneyType moneyType, int value, int unconstrainedValue)
            : base(TypeE.Money)
        {
            MoneyType = moneyType;
            Value = value;
            UnconstrainedValue = unconstrainedValue;
        }

        public int? PrevValue { get; set; }

        public int Value { get; private set; }

        public int UnconstrainedValue { get; set; }

        public float PreciseValue { get; set; }

        public MoneyType MoneyType { get; private set; }

        public override bool IsSame(BonusLogItem bonusLogItem)
        {
            var oth = bonusLogItem as BonusMoneyInfo;
            return (oth != null) && MoneyType.Equals(oth.MoneyType);
        }

        public override bool TryUnite(BonusLogItem bonusLogItem)
        {
            if (!IsSame(bonusLogItem))
            {
                return false;
            }

            // Only Value accumulates. UnconstrainedValue and PreciseValue keep this entry's own
            // figures after a merge.
            Value += ((BonusMoneyInfo)bonusLogItem).Value;
            return true;
        }

        public override int CompareTo(BonusLogItem bonusLogItem)
        {
            var comparable = bonusLogItem as BonusMoneyInfo;
            if (comparable != null)
            {
                return MoneyType.CompareTo(comparable.MoneyType);
            }

            // Against an entry of another kind, the result is -1.
            return -1;
        }
    }
}
