/*
 * Bridges the Java show-leaderboard callback, which reports only failures: onError wraps the Java
 * exception and passes it, together with the leaderboard id string from Java, to the stored
 * delegate through an iterator given to DoOnMainThread.
 */
using UnityEngine;
using System.Collections;
using Network;

namespace SolteLor
{
	internal class ProxyShowLeaderboardCallback : AndroidJavaProxy
	{
		private MCSGoogleGamesLeaderboards.LeaderboardErrorCallback _onError;

		public ProxyShowLeaderboardCallback(MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError)
			: base("com.my.soltelor.MCSGoogleGamesLeaderboards$ShowLeaderboardCallback")
		{
			_onError = onError;
		}

		public void onError(string leaderboardId, AndroidJavaObject exception)
		{
			var stub = new SolteLorExceptionAndroidImpl(exception);
			Singleton<DoOnMainThread>.Instance.Invoke(OnError(leaderboardId, new SolteLorException(stub)));
		}

		private IEnumerator OnError(string leaderboardId, SolteLorException exception)
		{
			_onError(leaderboardId, exception);
			yield return null;
		}
	}
}
