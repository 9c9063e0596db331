/*
 * Carries a leaderboard score list, or an error tagged with its leaderboard id, from Java to C#
 * delegates. The Java list is not converted item by item here. MCSLeaderboardScoreListAndroidImpl
 * wraps the Java object as a whole, and that wrapper reaches the success delegate through
 * DoOnMainThread.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace SolteLor
{
    class ProxyGetScoreListCallback : AndroidJavaProxy
    {
        private MCSGoogleGamesLeaderboards.GetScoreListCallback _onSuccess;
        private MCSGoogleGamesLeaderboards.LeaderboardErrorCallback _onError;

        public ProxyGetScoreListCallback (MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError) : base ("com.my.soltelor.MCSGoogleGamesLeaderboards$GetScoreListCallback")
		{
			this._onSuccess = onSuccess;
			this._onError = onError;
		}
		
		public void onSuccess (AndroidJavaObject scores)
		{
			MCSLeaderboardScoreListAndroidImpl impl = new MCSLeaderboardScoreListAndroidImpl (scores);
            Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnSuccess (new MCSLeaderboardScoreList (impl)));
		}
		
		/// <summary>
		/// The leaderboard id passes through unchanged, next to the SolteLorException built from
		/// the Java exception.
		/// </summary>
		public void onError (string leaderboardId, AndroidJavaObject exception)
		{
			SolteLorExceptionAndroidImpl impl = new SolteLorExceptionAndroidImpl (exception);
			Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnError(leaderboardId, new SolteLorException(impl)));
		}
		
		private IEnumerator OnSuccess (MCSLeaderboardScoreList scores)
		{
			this._onSuccess(scores);
			yield return null;
		}
		
		private IEnumerator OnError (string leaderboardId, SolteLorException exception)
		{
			this._onError(leaderboardId, exception);
			yield return null;
		}
    }
}
