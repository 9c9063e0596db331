/*
 * Game Center entry point whose calls all go to a SolteLorStubImpl, so every method here, and
 * every inherited SolteLor method that goes through GetImpl, only logs a stub message: no success
 * or error callback is invoked, GetAuthInfo yields null and IsLoggedIn yields false. The
 * achievement and leaderboard methods use the exception-only error callback types of
 * MCSGoogleGamesAchievements and MCSGoogleGamesLeaderboards. Instance creates the object on first
 * use and reuses it.
 */
using System;

namespace SolteLor
{
  class MCSGameCenter : SolteLor
  {
    private static MCSGameCenter _instance;

    public MCSGameCenter()
    {
    }

    public static MCSGameCenter Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new MCSGameCenter();
        }
        return _instance;
      }
    }

    // Google Games methods

    public void GetAchievements(MCSGoogleGamesAchievements.AchievementListCallback onSuccess, MCSGoogleGamesAchievements.ErrorCallback onError)
    {
      GetImpl().GetAchievements(onSuccess, onError);
    }

    public void GetLeaderboards(MCSGoogleGamesLeaderboards.LeaderboardListCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      GetImpl().GetLeaderboards(onSuccess, onError);
    }

    public void ShowAchievements(MCSGoogleGamesAchievements.ErrorCallback onError)
    {
      GetImpl().ShowAchievements(onError);
    }

    public void SetSteps(string achievementId, int steps, MCSGoogleGamesAchievements.ErrorCallback onError)
    {
      GetImpl().SetSteps(achievementId, steps, onError);
    }

    public void ShowLeaderboards(MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      GetImpl().ShowLeaderboards(onError);
    }

    /// <summary>
    /// Takes an int score, while MCSGoogleGamesLeaderboards.SubmitScore and its SubmitScoreCallback
    /// use Int64.
    /// </summary>
    public void SubmitScore(string leaderboardId, int score, MCSGoogleGamesLeaderboards.SubmitScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      GetImpl().SubmitScore(leaderboardId, score, onSuccess, onError);
    }

    /// <summary>
    /// timeScope and type pass through untouched, and the stub ignores them.
    /// </summary>
    public void GetCurrentScore(string leaderboardId, TimeSpan timeScope, CollectionType type, MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      GetImpl().GetCurrentScore(leaderboardId, timeScope, type, onSuccess, onError);
    }

    public void GetAllPlayersScores(string leaderboardId, TimeSpan timeScope, CollectionType type, MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError)
    {
      GetImpl().GetAllPlayersScores(leaderboardId, timeScope, type, onSuccess, onError);
    }

    public override SocialIdentificator SocialId
    {
      get { return SocialIdentificator.GAMECENTER; }
    }

    protected override SolteLorImpl GetImpl()
    {
      if (_impl == null)
      {
        // Unlike the other networks, no string identifier or Instance is passed; the stub is built
        // with no arguments.
        _impl = new SolteLorStubImpl();
      }
      return _impl;
    }
  }
}
