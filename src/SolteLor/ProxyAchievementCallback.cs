/*
 * Lets Java report the result of a single achievement operation to C# delegates. Java invokes
 * onSuccess or onError by name on this AndroidJavaProxy. Each method wraps its arguments, turning
 * a Java exception into a SolteLorException, and hands an iterator to DoOnMainThread, so the
 * stored delegate runs there rather than inside the Java call.
 */
using UnityEngine;
using System.Collections;
namespace SolteLor
{
    class ProxyAchievementCallback : AndroidJavaProxy
    {
        private MCSGoogleGamesAchievements.AchievementCallback _onSuccess;
        private MCSGoogleGamesAchievements.AchievementErrorCallback _onError;

        public ProxyAchievementCallback (MCSGoogleGamesAchievements.AchievementCallback onSuccess, MCSGoogleGamesAchievements.AchievementErrorCallback onError) : base ("com.my.soltelor.MCSGoogleGamesAchievements$AchievementCallback")
		{
			this._onSuccess = onSuccess;
			this._onError = onError;
		}
		
		/// <summary>
		/// These lowercase names must match the Java interface methods, because the proxy
		/// dispatches by method name.
		/// </summary>
		public void onSuccess (string achievementId)
		{
            Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnSuccess(achievementId));
		}
		
		public void onError (string achievementId, AndroidJavaObject exception)
		{
			SolteLorExceptionAndroidImpl impl = new SolteLorExceptionAndroidImpl (exception);
			Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnError(achievementId, new SolteLorException(impl)));
		}
		
		private IEnumerator OnSuccess (string achievementId)
		{
			this._onSuccess(achievementId);
			yield return null;
		}
		
		private IEnumerator OnError (string achievementId, SolteLorException exception)
		{
			this._onError(achievementId, exception);
			yield return null;
		}
    }
}
