/*
 * Receives achievement-list results from Java through an AndroidJavaProxy and passes them to C#
 * delegates. The success path converts the Java list into a List<MCSAchievement> immediately,
 * during the Java call, and only the delegate call is handed to DoOnMainThread as an iterator. The
 * error path wraps the Java exception in a SolteLorException and defers it the same way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace SolteLor
{
    class ProxyAchievementListCallback : AndroidJavaProxy
    {
        private MCSGoogleGamesAchievements.AchievementListCallback _onSuccess;
        private MCSGoogleGamesAchievements.ErrorCallback _onError;

        public ProxyAchievementListCallback (MCSGoogleGamesAchievements.AchievementListCallback onSuccess, MCSGoogleGamesAchievements.ErrorCallback onError) : base ("com.my.soltelor.MCSGoogleGamesAchievements$AchievementListCallback")
		{
			this._onSuccess = onSuccess;
			this._onError = onError;
		}
		
		public void onSuccess (AndroidJavaObject achievements)
		{
            // Walks the Java list by index; a size of 0 yields an empty list, never null.
            int size = achievements.Call<int>("size");
			List<MCSAchievement> achievementsList = new List<MCSAchievement> ();
			for (int i = 0; i < size; i++) {
				AndroidJavaObject achievement = achievements.Call<AndroidJavaObject> ("get", i);
				MCSAchievementAndroidImpl impl = new MCSAchievementAndroidImpl (achievement);
				achievementsList.Add (new MCSAchievement (impl));
			}
            Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnSuccess(achievementsList));
		}
		
		public void onError (AndroidJavaObject exception)
		{
			SolteLorExceptionAndroidImpl impl = new SolteLorExceptionAndroidImpl (exception);
			Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnError (new SolteLorException(impl)));
		}
		
		/// <summary>
		/// Runs the delegate on the first step, then finishes after a single yield.
		/// </summary>
		private IEnumerator OnSuccess (List<MCSAchievement> achievements)
		{
			this._onSuccess(achievements);
			yield return null;
		}
		
		private IEnumerator OnError (SolteLorException exception)
		{
			this._onError(exception);
			yield return null;
		}
    }
}
