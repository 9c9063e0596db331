/*
 * Persists the latest fight's game mode, mission id and victory flag in PlayerPrefs under fixed
 * keys, plus a separate terror point id, and reads them back with fallback values when keys are
 * absent. Saving fight info flushes prefs with Save, while the point id methods only set the key.
 */
namespace GamePlay
{
	using UnityEngine;

	public static class LastFightInformation
	{
		private const string PREFS_GAME_MODE = "LastFightInfo.GameMode";
		private const string PREFS_MISSION_ID = "LastFightInfo.MissionId";
		private const string PREFS_IS_VICTORY = "LastFightInfo.IsVictory";
		private const string PREFS_LAST_POINT_ID = "LastFightInfo.LastPointId";

		public static void SaveLastTerrorPointId(int lastPointId)
		{
			PlayerPrefs.SetInt(PREFS_LAST_POINT_ID, lastPointId);
		}

		public static void ClearLastTerrorPointId()
		{
			SaveLastTerrorPointId(-1);
		}

		public static int GetLastTerrorPointId()
		{
			// An absent key and a cleared value both read as -1, so callers check a single "no
			// point" value.
			return PlayerPrefs.HasKey(PREFS_LAST_POINT_ID) ? PlayerPrefs.GetInt(PREFS_LAST_POINT_ID) : -1;
		}

		public static void SaveFightInfo(LastFightInfo lastFightInfo)
		{
			// Game mode is narrowed to sbyte before storing and LoadFightInfo reverses the cast,
			// so a never-saved mode loads as (GameMode)(-1).
			PlayerPrefs.SetInt(PREFS_GAME_MODE, (sbyte)lastFightInfo.GameMode);
			PlayerPrefs.SetInt(PREFS_MISSION_ID, lastFightInfo.MissionId);
			PlayerPrefs.SetInt(PREFS_IS_VICTORY, lastFightInfo.IsVictory ? 1 : 0);
			PlayerPrefs.Save();
		}

		public static LastFightInfo LoadFightInfo()
		{
			// Missing keys load as mission -1 and a loss.
			return new LastFightInfo
			{
				GameMode = (GameMode)(sbyte)PlayerPrefs.GetInt(PREFS_GAME_MODE, -1),
				MissionId = PlayerPrefs.GetInt(PREFS_MISSION_ID, -1),
				IsVictory = PlayerPrefs.GetInt(PREFS_IS_VICTORY, 0) == 1
			};
			
		}
	}
}
