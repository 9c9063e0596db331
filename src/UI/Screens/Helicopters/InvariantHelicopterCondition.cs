/*
 * Fills two labels with the level and maximum-rating values taken from a list of failed helicopter
 * restriction conditions.
 */
using System.Collections.Generic;
using static ServerData.RestrictionType.Restriction.ConditionStruct;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Helicopters
{
    [System.Serializable]
    public class InvariantHelicopterCondition
    {
        [SerializeField]
        private SetPhrase _levelRestrictionLabel;
        [SerializeField]
        private Text _raitingRestrictionLabel;

        public void Show(List<Condition> failedConditions)
        {
            int level = GetRestrictionValue(failedConditions, "LEVEL");
            int raiting = GetRestrictionValue(failedConditions, "RATING_MAX");

            _levelRestrictionLabel.UpdatePhrase(level);
            _raitingRestrictionLabel.text = raiting.ToString();
        }

        /// <summary>
        /// Returns the Min of the first skill restriction whose skill code matches, or 0 when none
        /// matches. For example, a failed LEVEL condition with Min 10 and no rating condition shows
        /// level 10 and rating 0. The RATING_MAX lookup also reads Min.
        /// </summary>
        private static int GetRestrictionValue(List<Condition> failedConditions, string skillName)
        {
            for (var i = 0; i < failedConditions.Count; i++)
            {
                Condition condition = failedConditions[i];
                SkillRestriction skillCondition = condition.ConditionObject as SkillRestriction;
                if (skillCondition != null && skillCondition.Skill.Code == skillName)
                {
                    return skillCondition.Min;
                }
            }

            return 0;
        }
    }
}
