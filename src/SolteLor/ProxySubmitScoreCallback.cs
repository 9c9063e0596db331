/*
 * Bridges the Java submit-score callback to C# delegates, carrying the leaderboard id on both
 * paths and the score as a 64-bit long on success. Success arguments arrive from Java as a string
 * and a long, so nothing needs wrapping; errors wrap the Java exception in SolteLorException. Both
 * outcomes reach the delegates through iterators handed to DoOnMainThread.
 */
using UnityEngine;
using System.Collections;
using Network;

namespace SolteLor
{
	internal class ProxySubmitScoreCallback : AndroidJavaProxy
	{
		private MCSGoogleGamesLeaderboards.SubmitScoreCallback _onSuccess;
		private MCSGoogleGamesLeaderboards.LeaderboardErrorCallback _onError;

		public ProxySubmitScoreCallback(MCSGoogleGamesLeaderboards.SubmitScoreCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError)
			: base("com.my.soltelor.MCSGoogleGamesLeaderboards$SubmitScoreCallback")
		{
			_onSuccess = onSuccess;
			_onError = onError;
		}

		public void onSuccess(string leaderboardId, long score)
		{
			Singleton<DoOnMainThread>.Instance.Invoke(OnSuccess(leaderboardId, score));
		}

		public void onError(string leaderboardId, AndroidJavaObject exception)
		{
			var stub = new SolteLorExceptionAndroidImpl(exception);
			Singleton<DoOnMainThread>.Instance.Invoke(OnError(leaderboardId, new SolteLorException(stub)));
		}

		private IEnumerator OnSuccess(string leaderboardId, long score)
		{
			_onSuccess(leaderboardId, score);
			yield return null;
		}

		private IEnumerator OnError(string leaderboardId, SolteLorException exception)
		{
			_onError(leaderboardId, exception);
			yield return null;
		}
	}
}
