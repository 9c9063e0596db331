/*
 * Receives the leaderboard list from Java and passes it to C# delegates. On success each Java
 * element is wrapped as an MCSLeaderboard, in order, and the whole list is built during the Java
 * call before the delegate is queued through DoOnMainThread. On error the Java exception is
 * wrapped as a SolteLorException.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace SolteLor
{
    class ProxyLeaderboardListCallback : AndroidJavaProxy
    {
        private MCSGoogleGamesLeaderboards.LeaderboardListCallback _onSuccess;
        private MCSGoogleGamesLeaderboards.ErrorCallback _onError;

        public ProxyLeaderboardListCallback (MCSGoogleGamesLeaderboards.LeaderboardListCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError) : base ("com.my.soltelor.MCSGoogleGamesLeaderboards$LeaderboardListCallback")
		{
			this._onSuccess = onSuccess;
			this._onError = onError;
		}
		
		public void onSuccess (AndroidJavaObject leaderboards)
		{
			int size = leaderboards.Call<int> ("size");
			// The list and loop variables hold leaderboards; a Java size of 0 gives an empty list.
			List<MCSLeaderboard> achievementsList = new List<MCSLeaderboard> ();
			for (int i = 0; i < size; i++) {
				AndroidJavaObject achievement = leaderboards.Call<AndroidJavaObject> ("get", i);
				MCSLeaderboardAndroidImpl impl = new MCSLeaderboardAndroidImpl (achievement);
				achievementsList.Add (new MCSLeaderboard (impl));
			}
            Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnSuccess (achievementsList));
		}
		
		public void onError (AndroidJavaObject exception)
		{
			SolteLorExceptionAndroidImpl impl = new SolteLorExceptionAndroidImpl (exception);
            Singleton<Network.DoOnMainThread>.Instance.Invoke(this.OnError (new SolteLorException(impl)));
		}
		
		private IEnumerator OnSuccess (List<MCSLeaderboard> leaderboards)
		{
			this._onSuccess(leaderboards);
			yield return null;
		}
		
		private IEnumerator OnError (SolteLorException exception)
		{
			this._onError(exception);
			yield return null;
		}
    }
}
