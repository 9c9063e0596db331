/*
 * Carries a single leaderboard score, or an error tagged with its leaderboard id, from Java back
 * to C# delegates. Java calls onSuccess or onError by name. The score is wrapped as an
 * MCSLeaderboardScore and the exception as a SolteLorException before the delegate call is queued
 * on DoOnMainThread.
 */
using UnityEngine;
using System.Collections;
namespace SolteLor
{
    class ProxyGetScoreCallback : AndroidJavaProxy
    {
        private MCSGoogleGamesLeaderboards.GetScoreCallback _onSuccess;
        private MCSGoogleGamesLeaderboards.LeaderboardErrorCallback _onError;

        public ProxyGetScoreCallback (MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError) : base ("com.my.soltelor.MCSGoogleGamesLeaderboards$GetScoreCallback")
		{
			this._onSuccess = onSuccess;
			this._onError = onError;
		}
		
		public void onSuccess (AndroidJavaObject score)
		{
		    Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnSuccess (new MCSLeaderboardScore (new MCSLeaderboardScoreAndroidImpl (score))));
		}
		
		/// <summary>
		/// The leaderboard id is passed through unchanged, so the error delegate can tell which
		/// board failed.
		/// </summary>
		public void onError (string leaderboardId, AndroidJavaObject exception)
		{
			SolteLorExceptionAndroidImpl impl = new SolteLorExceptionAndroidImpl (exception);
		    Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnError(leaderboardId, new SolteLorException(impl)));
		}
		
		private IEnumerator OnSuccess (MCSLeaderboardScore score)
		{
			this._onSuccess(score);
			yield return null;
		}
		
		private IEnumerator OnError (string leaderboardId, SolteLorException exception)
		{
			this._onError(leaderboardId, exception);
			yield return null;
		}
    }
}
