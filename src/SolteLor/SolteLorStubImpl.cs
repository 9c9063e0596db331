/*
 * Placeholder SolteLorImpl in which every override logs the same message through Unity's Debug.Log
 * and, with one exception, does nothing else. Success and error callbacks are never invoked, so
 * callers that wait for them never hear back; GetAuthInfo returns null and IsLoggedIn returns
 * false. MCSGameCenter uses it as its only impl, so all of its calls end here.
 */
using System;
using System.Collections.Generic;

namespace SolteLor
{
  public class SolteLorStubImpl : SolteLorImpl
  {
    /// <summary>
    /// Logs, then returns null; callers of GetAuthInfo must handle a null result.
    /// </summary>
    public override MCSAuthInfo GetAuthInfo()
    {
      Stub();

      return null;
    }

    public override void GetCurrentUser(SolteLor.UserCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    public override void GetFriendsIds(SolteLor.UserIdsCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    public override void GetUser(string id, SolteLor.UserCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    public override void GetUsers(List<string> ids, SolteLor.UserListCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    /// <summary>
    /// Logs, then returns false.
    /// </summary>
    public override bool IsLoggedIn()
    {
      Stub();

      return false;
    }

    /// <summary>
    /// Neither onSuccess nor onError runs, so from the caller's view a login through the stub never
    /// completes or fails.
    /// </summary>
    public override void Login(SolteLor.LoginCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    public override void Logout()
    {
      Stub();
    }

    public override void PostOnUserWall(MCSPost post, string userId, SolteLor.PostOnWallCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    public override void PostOnWall(MCSPost post, SolteLor.PostOnWallCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    public override void PostOnWallDialog(MCSPost post, SolteLor.PostOnWallCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    public override void SendInvite(MCSInvite invite, SolteLor.InviteCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    public override void PublishOpenGraphTimeline(MCSOpenGraphRequest openGraphRequest, MCSFacebook.OpenGraphCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    /// <summary>
    /// One of four SetParams overloads: an app id with a permission array, or one, two or three
    /// strings. All four only log.
    /// </summary>
    public override void SetParams (string appId, string[] additionalPermissions)
    {
      Stub();
    }

    public override void GetAuthInfoAsync(MCSGooglePlus.GetAuthInfoCallback onResult)
    {
      Stub();
    }

    public override void IsLoggedInAsync(MCSGooglePlus.IsLoggedInCallback onResult)
    {
      // This is the only override that calls back. It invokes onResult synchronously with false
      // before logging, so a null onResult throws here. This matches IsLoggedIn above.
      onResult(false);

      Stub();
    }

    public override void Login(string account, SolteLor.LoginCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    public override void SetParams (string appId)
    {
      Stub();
    }

    public override void SetParams (string appId, string privateKey)
    {
      Stub();
    }

    public override void SetParams (string cliendId, string clientSecret, string redirectUrl)
    {
      Stub();
    }

    /// <summary>
    /// Follower and following lookups are overridden like the rest and only log.
    /// </summary>
    public override void GetFollowerIds(SolteLor.UserIdsCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    public override void GetFollowingsIds(SolteLor.UserIdsCallback onSuccess, SolteLor.ErrorCallback onError)
    {
      Stub();
    }

    /// <summary>
    /// Game calls from MCSGameCenter land here and below; none calls onSuccess or onError.
    /// </summary>
    public override void GetAchievements(MCSGoogleGamesAchievements.AchievementListCallback onSuccess, MCSGoogleGamesAchievements.ErrorCallback onError)
    {
      Stub();
    }

    public override void GetLeaderboards(MCSGoogleGamesLeaderboards.LeaderboardListCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      Stub();
    }

    public override void ShowAchievements(MCSGoogleGamesAchievements.ErrorCallback onError)
    {
      Stub();
    }

    public override void SetSteps(string achievementId, int steps, MCSGoogleGamesAchievements.ErrorCallback onError)
    {
      Stub();
    }

    public override void ShowLeaderboards(MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      Stub();
    }

    /// <summary>
    /// score is int, matching MCSGameCenter.SubmitScore.
    /// </summary>
    public override void SubmitScore(string leaderboardId, int score, MCSGoogleGamesLeaderboards.SubmitScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      Stub();
    }

    public override void GetCurrentScore(string leaderboardId, TimeSpan timeScope, CollectionType type, MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      Stub();
    }

    public override void GetAllPlayersScores(string leaderboardId, TimeSpan timeScope, CollectionType type, MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      Stub();
    }

    /// <summary>
    /// Single logging point for all stubbed members; changing this message changes every stub log
    /// line.
    /// </summary>
    private void Stub()
    {
      UnityEngine.Debug.Log("stub implementation");
    }
  }
}
