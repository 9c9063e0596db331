/*
 * Turns a skill code and value into display text from the skill's benefit phrase in Storage,
 * logging an error when the phrase is missing.
 */
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public static class BenefitHelper
    {
        public static string GetSkillPhrase(string skillCode, int skillValue, Storage storage)
        {
            var skill = storage.GetSkill(skillCode);
            if (skill != null && skill.BenefitPhrase != null)
            {
                if (skill.Code.StartsWith("DEPTH_LEVEL"))
                {
                    // DEPTH_LEVEL values are 1-based: value 3 reads the third mine level, and the
                    // phrase shows its DepthMax instead of the value.
                    var levelSettings = storage.MinesSettings.Levels.ElementAtOrDefault(skillValue - 1);
                    if (levelSettings == null)
                    {
                        Debug.LogError("levelSettings null, check settings");
                        return string.Empty;
                    }

                    return Utils.F(skill.BenefitPhrase.Text, levelSettings.DepthMax);
                }

                return Utils.F(skill.BenefitPhrase.Text, skillValue);
            }

            var msg = Utils.F("(Unknown Skill.BenefitPhrase) {0} = {1}", skillCode, skillValue);
            Debug.LogError(msg);
            // Returns the fallback message itself, passed through Utils.F once more.
            return Utils.F(msg, skillValue);
        }
    }
}
