/*
 * Static lookups into the storage level tables: the experience needed for the maximum regular and
 * scientific levels, and the user's experience after a gain, held between zero and the regular
 * cap.
 */
using ServerData;

using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay.BattleHUD
{
    public static class ExperienceHelper
    {
        public static int GetMaxExperience()
        {
            var storage = Storage.GetStorage();
            var maxLevel = storage.UserSettings.MaxLevel;
            // Finds the level entry equal to the configured maximum level and returns its
            // experience threshold.
            var levelThreshold = Utils.FindValue(storage.Levels, (ServerData.Levels value) => value.Level == maxLevel);

            return levelThreshold.Exp;
        }

		public static int GetMaxScienceExperience()
		{
			var storage = Storage.GetStorage();
			var maxLevel = storage.UserSettings.MaxScientificLevel;
			var levelThreshold = Utils.FindValue(storage.ScientificLevels, (ServerData.ScientificLevels value) => value.Level == maxLevel);

			return levelThreshold.Exp;
		}

		public static int GetIncreasedExperienceWithClamp(int receivedExperience)
        {
            var maxExperience = GetMaxExperience();
            var currentExperience = ServerSide.UserInfo.GetUserInfo().Exp.CurrentValue;
            var increasedExperience = Mathf.RoundToInt(currentExperience + receivedExperience);

            // With 900 current, 200 received and a cap of 1000, the result is 1000; a negative sum
            // returns 0.
            return Mathf.Clamp(increasedExperience, 0, maxExperience);
        }
    }
}
