/*
 * Helpers for skill numbers. Get picks a recommended value by skill code and returns -1 for
 * unknown codes. SkillsUtils reads a skill's base value from the user settings.
 */
using JetBrains.Annotations;
using ServerData;

namespace UI.Screens.PlayerProfile
{
    public static class SkillsExtention
    {
        public static int Get(this Levels.RecommendedSkillValues recommendedSkillValues, string skillType)
        {
            switch (skillType)
            {
                case "DPS":
                    return recommendedSkillValues.DPS;
                case "HP":
                    return recommendedSkillValues.HP;
                case "PSIPOWER":
                    return recommendedSkillValues.PSIPOWER;
                case "MASTERY":
                    return recommendedSkillValues.MASTERY;
                case "LEADERSHIP":
                    return recommendedSkillValues.LEADERSHIP;
                default:
                    return -1;
            }
        }
    }

    public static class SkillsUtils
    {
        public static int GetStartValue(string code)
        {
            var storage = Storage.GetStorage();
            // Looks up the parameter whose skill code matches; when none exists the start value is
            // 0.
            var parameters = storage.UserSettings.SkillsParameters.Find(p => p.Skill.Code == code);
            return parameters != null 
                ? parameters.BaseValue
                : 0;
        }
        
        /// <summary>
        /// Same lookup as GetStartValue, but returns a float and falls back to 100 instead of 0, so
        /// a missing code gives 100f.
        /// </summary>
        public static float GetBaseValue(string code)
        {
            var storage = Storage.GetStorage();
            var parameters = storage.UserSettings.SkillsParameters.Find(p => p.Skill.Code == code);
            return parameters != null 
                ? parameters.BaseValue
                : 100;
        }
    }
}
