/*
 * Abstract contract for achievement operations, each asynchronous: the methods return void and
 * report through a success or error delegate instead of a return value. Every per-achievement
 * operation comes in two overloads, one taking an MCSAchievement wrapper and one a bare id string,
 * so a subclass must implement both. Listing and showing report failures through the plain error
 * delegate, while per-achievement calls use the achievement error delegate.
 */
using UnityEngine;

namespace SolteLor
{
	#region Implementation

	public abstract class MCSGoogleGamesAchievementsImpl
	{
		public abstract void GetList(bool forceLoad, MCSGoogleGamesAchievements.AchievementListCallback onSuccess, MCSGoogleGamesAchievements.ErrorCallback onError);
		public abstract void Increment(MCSAchievement achievement, int steps, MCSGoogleGamesAchievements.AchievementCallback onSuccess, MCSGoogleGamesAchievements.AchievementErrorCallback onError);
		public abstract void Increment(string achievementId, int steps, MCSGoogleGamesAchievements.AchievementCallback onSuccess, MCSGoogleGamesAchievements.AchievementErrorCallback onError);
		public abstract void Reveal(MCSAchievement achievement, MCSGoogleGamesAchievements.AchievementCallback onSuccess, MCSGoogleGamesAchievements.AchievementErrorCallback onError);
		public abstract void Reveal(string achievementId, MCSGoogleGamesAchievements.AchievementCallback onSuccess, MCSGoogleGamesAchievements.AchievementErrorCallback onError);
		public abstract void SetSteps(MCSAchievement achievement, int steps, MCSGoogleGamesAchievements.AchievementCallback onSuccess, MCSGoogleGamesAchievements.AchievementErrorCallback onError);
		public abstract void SetSteps(string achievementId, int steps, MCSGoogleGamesAchievements.AchievementCallback onSuccess, MCSGoogleGamesAchievements.AchievementErrorCallback onError);
		/// <summary>
		/// ShowAll takes no success delegate, so only failures come back to the caller.
		/// </summary>
		public abstract void ShowAll(MCSGoogleGamesAchievements.ErrorCallback onError);
		public abstract void Unlock(MCSAchievement achievement, MCSGoogleGamesAchievements.AchievementCallback onSuccess, MCSGoogleGamesAchievements.AchievementErrorCallback onError);
		public abstract void Unlock(string achievementId, MCSGoogleGamesAchievements.AchievementCallback onSuccess, MCSGoogleGamesAchievements.AchievementErrorCallback onError);
	}

	#endregion
}
