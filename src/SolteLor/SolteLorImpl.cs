/*
 * Abstract contract for a social backend, covering login state, user and friend lookups, wall
 * posting, invites, and score and achievement calls. Operations that contact the backend return
 * void and report through success and error delegates. IsLoggedIn and GetAuthInfo answer
 * synchronously, and their async variants deliver through a callback instead. A concrete subclass
 * must override every member, including ones its backend has no use for.
 */
using System;
using System.Collections.Generic;

namespace SolteLor
{
	#region Implementation

	public abstract class SolteLorImpl
	{
		public abstract MCSAuthInfo GetAuthInfo();
		public abstract void GetCurrentUser(SolteLor.UserCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void GetFriendsIds(SolteLor.UserIdsCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void GetUser(string id, SolteLor.UserCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void GetUsers(List<string> ids, SolteLor.UserListCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract bool IsLoggedIn();
		/// <summary>
		/// A second Login overload also takes an account string; both report through LoginCallback,
		/// which ProxyLoginCallback calls with the SolteLor instance.
		/// </summary>
		public abstract void Login(SolteLor.LoginCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void Logout();
		public abstract void PostOnUserWall(MCSPost post, string userId, SolteLor.PostOnWallCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void PostOnWall(MCSPost post, SolteLor.PostOnWallCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void PostOnWallDialog(MCSPost post, SolteLor.PostOnWallCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void SendInvite(MCSInvite invite, SolteLor.InviteCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void PublishOpenGraphTimeline(MCSOpenGraphRequest openGraphRequest, MCSFacebook.OpenGraphCallback onSuccess, SolteLor.ErrorCallback onError);
		/// <summary>
		/// SetParams overloads differ by parameter list: one string, two strings, a string with a
		/// permissions array, or three strings. A call like SetParams(id, null) matches both
		/// two-parameter forms and will not compile without a cast.
		/// </summary>
		public abstract void SetParams(string appId, string[] additionalPermissions);
		public abstract void GetAuthInfoAsync(MCSGooglePlus.GetAuthInfoCallback onResult);
		public abstract void IsLoggedInAsync(MCSGooglePlus.IsLoggedInCallback onResult);
		public abstract void Login(string account, SolteLor.LoginCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void SetParams(string appId);
		public abstract void SetParams(string appId, string privateKey);
		public abstract void SetParams(string cliendId, string clientSecret, string redirectUrl);
		public abstract void GetFollowerIds(SolteLor.UserIdsCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void GetFollowingsIds(SolteLor.UserIdsCallback onSuccess, SolteLor.ErrorCallback onError);
		public abstract void GetAchievements(MCSGoogleGamesAchievements.AchievementListCallback onSuccess, MCSGoogleGamesAchievements.ErrorCallback onError);
		public abstract void GetLeaderboards(MCSGoogleGamesLeaderboards.LeaderboardListCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError);
		public abstract void ShowAchievements(MCSGoogleGamesAchievements.ErrorCallback onError);
		public abstract void SetSteps(string achievementId, int steps, MCSGoogleGamesAchievements.ErrorCallback onError);
		public abstract void ShowLeaderboards(MCSGoogleGamesLeaderboards.ErrorCallback onError);
		/// <summary>
		/// Failures go to ErrorCallback, not to the LeaderboardErrorCallback that
		/// ProxySubmitScoreCallback calls, so this path's error delegate has a different type.
		/// </summary>
		public abstract void SubmitScore(string leaderboardId, int score, MCSGoogleGamesLeaderboards.SubmitScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError);
		public abstract void GetCurrentScore(string leaderboardId, TimeSpan timeScope, CollectionType type, MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError);
		public abstract void GetAllPlayersScores(string leaderboardId, TimeSpan timeScope, CollectionType type, MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError);
	}

	#endregion
}
