/*
 * Decides whether a user meets a restriction by testing its conditions against the user's state:
 * technologies, reactor level, statistics, skills, missions, completed dialogs and language. Only
 * the first restriction in a list is ever used. Its CheckType chooses between all conditions
 * passing (and) and any one passing (or). The IsSatisfied methods record the failing condition in
 * FirstFailedCondition, which GetFailedCondition then reads. GetAllFailedConditions instead tests
 * every condition, whatever the check type.
 */
using System.Collections.Generic;
using System.Linq;
using ServerData;
using UnityEngine;

namespace ServerSide
{
    public class RestrictionChecker
    {
        private readonly UserInfo _userInfo;

        /// <summary>
        /// Reused on every call, so a list returned earlier is cleared and refilled by the next
        /// GetAllFailedConditions call.
        /// </summary>
        private List<Condition> _lastFailedConditions = new List<Condition>();

        public RestrictionChecker(UserInfo userInfo)
        {
            _userInfo = userInfo;
        }

        /// <summary>
        /// Set as a side effect of the IsSatisfied methods. The and path writes it only on failure
        /// and never resets it, so it can keep an old value after a success. GetFailedCondition
        /// hides that by returning null whenever the check passes.
        /// </summary>
        public Condition FirstFailedCondition { get; private set; }

        /// <summary>
        /// Collects every failing condition of the first restriction and ignores the and/or mode.
        /// For example, with conditions A (passes) and B (fails), the list holds only B, even under
        /// or.
        /// </summary>
        public List<Condition> GetAllFailedConditions(List<RestrictionType> restrictions)
        {
            _lastFailedConditions.Clear();
            if (restrictions.Count == 0)
            {
                return _lastFailedConditions;
            }

            // Any restrictions after index 0 are never checked.
            var conditions = restrictions[0].Data.Conditions;

            for (var i = 0; i < conditions.Count; i++)
            {
                if (!CheckCondition(conditions[i]))
                {
                    _lastFailedConditions.Add(Condition.Create(conditions[i]));
                }
            }

            return _lastFailedConditions;
        }

        public Condition GetFailedCondition(List<RestrictionType> restrictions)
        {
            return IsSatisfied(restrictions) ? null : FirstFailedCondition;
        }

        /// <summary>
        /// An empty list counts as satisfied.
        /// </summary>
        public bool IsSatisfied(List<RestrictionType> restrictions)
        {
            return restrictions.Count == 0 || IsSatisfied(restrictions[0].Data);
        }

        /// <summary>
        /// Any CheckType other than or is treated as and.
        /// </summary>
        public bool IsSatisfied(RestrictionType.Restriction restriction)
        {
            var isOr = restriction.CheckType == RestrictionType.Restriction.ConditionCheckTypesE.or;
            return isOr ? IsSatisfiedOrCondition(restriction) : IsSatisfiedAndCondition(restriction);
        }

        /// <summary>
        /// Stops at the first failing condition. An empty condition list passes.
        /// </summary>
        private bool IsSatisfiedAndCondition(RestrictionType.Restriction restriction)
        {
            var conditions = restriction.Conditions;
            for (var i = 0; i < conditions.Count; i++)
            {
                if (!CheckCondition(conditions[i]))
                {
                    FirstFailedCondition = Condition.Create(conditions[i]);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true at the first passing condition, and otherwise records the earliest failure.
        /// An empty condition list fails and leaves FirstFailedCondition null.
        /// </summary>
        public bool IsSatisfiedOrCondition(RestrictionType.Restriction restriction)
        {
            FirstFailedCondition = null;
            var conditions = restriction.Conditions;
            for (var i = 0; i < conditions.Count; i++)
            {
                if (CheckCondition(conditions[i]))
                {
                    return true;
                }
                if (FirstFailedCondition == null)
                {
                    FirstFailedCondition = Condition.Create(conditions[i]);
                }
            }

            return false;
        }

        /// <summary>
        /// Tries each condition kind in a fixed order and applies Invert to the result. A condition
        /// of none of these kinds returns false before Invert is applied, so inverting it does not
        /// make it pass.
        /// </summary>
        public bool CheckCondition(RestrictionType.Restriction.ConditionStruct condition)
        {
            var conditionResult = false;
            if (condition.ConditionIsTechnology())
            {
                conditionResult = CheckTechnologyCondition(condition.ConditionAsTechnology());
            }
            else if (condition.ConditionIsBuilding())
            {
                conditionResult = CheckBuildingCondition(condition.ConditionAsBuilding());
            }
            else if (condition.ConditionIsStat())
            {
                conditionResult = CheckStatCondition(condition.ConditionAsStat());
            }
            else if (condition.ConditionIsSkill())
            {
                conditionResult = CheckSkillCondition(condition.ConditionAsSkill());
            }
            else if (condition.ConditionIsMission())
            {
                conditionResult = CheckMissionCondition(condition.ConditionAsMission());
            }
            else if (condition.ConditionIsDialog())
            {
                conditionResult = CheckDialogCondition(condition.ConditionAsDialog());
            }
            else if (condition.ConditionIsLang())
            {
                conditionResult = CheckLanguageCondition(condition.ConditionAsLang());
            }
            else
            {
                Debug.LogWarning("TODO: Not supported condition type" + condition.Condition);
                return false;
            }

            return condition.Invert ? !conditionResult : conditionResult;
        }

        /// <summary>
        /// Passes when the user's completed dialogs include the referenced dialog id.
        /// </summary>
        private bool CheckDialogCondition(RestrictionType.Restriction.ConditionStruct.DialogRestriction condition)
        {
            var dialog = condition.Id;
            return _userInfo.CompletedDialogs.IsCompleted(dialog.Id);
        }

        private bool CheckLanguageCondition(RestrictionType.Restriction.ConditionStruct.LangRestriction condition)
        {
            var lang = condition.Lang;
            return true;
        }

        /// <summary>
        /// A technology passes only if the user has it and its state is Learned. A missing entry
        /// fails.
        /// </summary>
        private bool CheckTechnologyCondition(RestrictionType.Restriction.ConditionStruct.TechnologyRestriction condition)
        {
            var technologyId = condition.Technology.Id;
            var userTech = _userInfo.Technologies.FirstOrDefault(tech => tech.Id == technologyId);
            var technologyConditionIsSatisfied = userTech != null &&
                                                 userTech.State.CurrentValue == UserInfo.Technology.StateE.Learned;
            return technologyConditionIsSatisfied;
        }

        /// <summary>
        /// Compares the minimum level only for the reactor type. Any other building type passes.
        /// </summary>
        private bool CheckBuildingCondition(RestrictionType.Restriction.ConditionStruct.BuildingRestriction restriction)
        {
            if (restriction.Type == RestrictionType.Restriction.ConditionStruct.BuildingRestriction.BuildingTypesE.reactor)
            {
                var reactor = _userInfo.Buildings.ReactorController.Reactor;
                return restriction.LevelMin <= reactor.Level.CurrentValue;
            }

            return true;
        }

        /// <summary>
        /// The statistic is looked up by its type name in lower camel case together with the object
        /// id as a string. Its value is then checked against the min and max bounds.
        /// </summary>
        private bool CheckStatCondition(RestrictionType.Restriction.ConditionStruct.StatRestriction restriction)
        {
            var camelCase = Assets.Scripts.Common.Utils.ToLowerCamelCase(restriction.StatisticType.ToString());
            // The object id is read through the view of the statistic's own type.
            var statObject = restriction.StatIsKillBot()
                ? restriction.StatAsKillBot().ObjectId.Id.ToString()
                : restriction.StatAsKillUnit().ObjectId.Id.ToString();
            var stat = _userInfo.Statistics[camelCase, statObject];
            return CheckBounds(stat.CurrentValue, restriction.Min, restriction.Max);
        }

        private bool CheckSkillCondition(RestrictionType.Restriction.ConditionStruct.SkillRestriction restriction)
        {
            var skillValue = _userInfo.GetSkill(restriction.Skill.Code).CurrentValue;
            return CheckBounds(skillValue, restriction.Min, restriction.Max);
        }

        /// <summary>
        /// Needs a progress entry for the mission and a current fight index of at least Fight. For
        /// example, with Fight = 3 the check fails at index 2 and passes at index 3.
        /// </summary>
        private bool CheckMissionCondition(RestrictionType.Restriction.ConditionStruct.MissionRestriction restriction)
        {
            var mission = restriction.Id;
            var requiredTimes = restriction.Fight;
            return _userInfo.Missions.Any(missionProgress => missionProgress.Id == mission.Id) &&
                   !(mission.GetCurrentFightIndex(_userInfo) < requiredTimes);
        }

        /// <summary>
        /// Bounds are inclusive, and -1 as max means no upper limit. Min 3, max 0 becomes
        /// unbounded, so 5 passes. Min 0, max 0 keeps max at 0, so only 0 passes. Min 2, max 5
        /// rejects 6.
        /// </summary>
        private bool CheckBounds(int value, int min, int max)
        {
            if (max == 0 && min > 0)
            {
                max = -1; // Means INFINITY
            }

            if (value < min)
            {
                return false; // value is less then min value
            }

            if (max != -1 && value > max)
            {
                return false; // value is bigger then max value
            }

            return true;
        }
    }
}
