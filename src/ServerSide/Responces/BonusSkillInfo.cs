/*
 * Bonus-log entry that changes a skill value. The constructor reads the scaled "value", resolves
 * the skill by its "skill" code, and maps the "func" string to FuncE, which says how the value is
 * applied. Entries merge only when both the skill and the function match, by summing their values.
 * Skill entries sort by skill id.
 */
namespace ServerSide.Responces
{
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using ServerData;

    using UnityEngine;

    public class BonusSkillInfo : BonusLogItem
    {
        public enum FuncE
        {
            Add,
            Set,
            Min,
            Max,
        }

        public BonusSkillInfo(Dictionary<string, object> dict, Storage storage, float modificator = 1)
            : base(TypeE.Skill)
        {
            // For example, value 3 with modificator 0.5 gives 1.5, which is floored to 1.
            Value = Mathf.FloorToInt(JsonUtils.JsonGetIntAlways("value", dict, 0) * modificator);
            Skill = storage.Skills.FindValue(skill => skill.Code == dict["skill"] as string);
            // Any other or missing "func" string leaves Func at its default, FuncE.Add.
            switch (JsonUtils.JsonGetString("func", dict))
            {
                case "add":
                    Func = FuncE.Add;
                    break;
                case "set":
                    Func = FuncE.Set;
                    break;
                case "min":
                    Func = FuncE.Min;
                    break;
                case "max":
                    Func = FuncE.Max;
                    break;
            }
        }

        public int Value { get; private set; }

        public Skill Skill { get; private set; }

        public FuncE Func { get; private set; }

        public override bool IsSame(BonusLogItem bonusLogItem)
        {
            var oth = bonusLogItem as BonusSkillInfo;
            // Matching on Func as well keeps, for example, a set and an add for the same skill as
            // separate entries.
            return (oth != null) && Skill.Equals(oth.Skill) && Func.Equals(oth.Func);
        }

        public override bool TryUnite(BonusLogItem bonusLogItem)
        {
            if (!IsSame(bonusLogItem))
            {
                return false;
            }

            // Values are summed for every Func kind.
            Value += ((BonusSkillInfo)bonusLogItem).Value;
            return true;
        }

        public override int CompareTo(BonusLogItem bonusLogItem)
        {
            var comparable = bonusLogItem as BonusSkillInfo;
            if (comparable != null)
            {
                return Skill.Id.CompareTo(comparable.Skill.Id);
            }

            // Against an entry of another kind, the result is -1.
            return -1;
        }
    }
}
