/*
 * Leaderboard operations for Google Games, each forwarding its arguments unchanged to the wrapped
 * MCSGoogleGamesLeaderboardsImpl. Most calls have two overloads, one taking an MCSLeaderboard and
 * one taking its id string. Score queries answer with a single MCSLeaderboardScore or an
 * MCSLeaderboardScoreList, and GetMoreScores takes a list back as its starting point. Only GetList
 * reports failures through the exception-only ErrorCallback; all other calls use
 * LeaderboardErrorCallback, which also carries the leaderboard id.
 */
using System;
using System.Collections.Generic;

namespace SolteLor
{
  public class MCSGoogleGamesLeaderboards
  {
    /// <summary>
    /// Error callback for GetList, carrying only the exception.
    /// </summary>
    public delegate void ErrorCallback(SolteLorException exception);

    /// <summary>
    /// Success callback for GetCurrentPlayerScore.
    /// </summary>
    public delegate void GetScoreCallback(MCSLeaderboardScore score);
    
    /// <summary>
    /// Success callback for GetMoreScores, GetPlayerCenteredScores and GetTopScores.
    /// </summary>
    public delegate void GetScoreListCallback(MCSLeaderboardScoreList scores);

    /// <summary>
    /// The leaderboard id comes first, then the exception.
    /// </summary>
    public delegate void LeaderboardErrorCallback(String leaderboardId,
                                                  SolteLorException exception);

    public delegate void LeaderboardListCallback(List<MCSLeaderboard> leaderboards);

    /// <summary>
    /// Success callback for SubmitScore; it receives a leaderboard id and an Int64 score.
    /// </summary>
    public delegate void SubmitScoreCallback(String leaderboardId,
                                             Int64 score);

    private MCSGoogleGamesLeaderboardsImpl _impl;

    public MCSGoogleGamesLeaderboards(MCSGoogleGamesLeaderboardsImpl impl)
    {
      _impl = impl;
    }

    /// <summary>
    /// Takes both a TimeSpan and a CollectionType, whereas GetPlayerCenteredScores takes no
    /// CollectionType.
    /// </summary>
    public void GetCurrentPlayerScore(MCSLeaderboard leaderboard,
                                      TimeSpan timeSpan,
                                      CollectionType collection,
                                      GetScoreCallback onSuccess,
                                      LeaderboardErrorCallback onError)
    {
      _impl.GetCurrentPlayerScore(leaderboard, timeSpan, collection, onSuccess, onError);
    }

    public void GetCurrentPlayerScore(String leaderboardId,
                                      TimeSpan timeSpan,
                                      CollectionType collection,
                                      GetScoreCallback onSuccess,
                                      LeaderboardErrorCallback onError)
    {
      _impl.GetCurrentPlayerScore(leaderboardId, timeSpan, collection, onSuccess, onError);
    }

    /// <summary>
    /// forceLoad goes through as given; no caching happens in this wrapper.
    /// </summary>
    public void GetList(Boolean forceLoad,
                        LeaderboardListCallback onSuccess,
                        ErrorCallback onError)
    {
      _impl.GetList(forceLoad, onSuccess, onError);
    }

    /// <summary>
    /// previousResult is an MCSLeaderboardScoreList such as GetScoreListCallback delivers; there is
    /// no leaderboard argument here. maxResult and pageDirection go through unchecked.
    /// </summary>
    public void GetMoreScores(MCSLeaderboardScoreList previousResult,
                              Int32 maxResult,
                              PageDirection pageDirection,
                              GetScoreListCallback onSuccess,
                              LeaderboardErrorCallback onError)
    {
      _impl.GetMoreScores(previousResult, maxResult, pageDirection, onSuccess, onError);
    }

    /// <summary>
    /// Takes no CollectionType, unlike GetTopScores; maxResult and forceLoad go through unchecked.
    /// </summary>
    public void GetPlayerCenteredScores(MCSLeaderboard leaderboard,
                                        TimeSpan timeSpan,
                                        Int32 maxResult,
                                        Boolean forceLoad,
                                        GetScoreListCallback onSuccess,
                                        LeaderboardErrorCallback onError)
    {
      _impl.GetPlayerCenteredScores(leaderboard, timeSpan, maxResult, forceLoad, onSuccess, onError);
    }

    public void GetPlayerCenteredScores(String leaderboardId,
                                        TimeSpan timeSpan,
                                        Int32 maxResult,
                                        Boolean forceLoad,
                                        GetScoreListCallback onSuccess,
                                        LeaderboardErrorCallback onError)
    {
      _impl.GetPlayerCenteredScores(leaderboardId, timeSpan, maxResult, forceLoad, onSuccess, onError);
    }

    /// <summary>
    /// Needs both a CollectionType and forceLoad, the widest argument set among the score queries.
    /// </summary>
    public void GetTopScores(MCSLeaderboard leaderboard,
                             TimeSpan timeSpan,
                             CollectionType collection,
                             Int32 maxResult,
                             Boolean forceLoad,
                             GetScoreListCallback onSuccess,
                             LeaderboardErrorCallback onError)
    {
      _impl.GetTopScores(leaderboard, timeSpan, collection, maxResult, forceLoad, onSuccess, onError);
    }

    public void GetTopScores(String leaderboardId,
                             TimeSpan timeSpan,
                             CollectionType collection,
                             Int32 maxResult,
                             Boolean forceLoad,
                             GetScoreListCallback onSuccess,
                             LeaderboardErrorCallback onError)
    {
      _impl.GetTopScores(leaderboardId, timeSpan, collection, maxResult, forceLoad, onSuccess, onError);
    }

    /// <summary>
    /// Show takes only an error callback; nothing reports success.
    /// </summary>
    public void Show(MCSLeaderboard leaderboard, LeaderboardErrorCallback onError)
    {
      _impl.Show(leaderboard, onError);
    }

    public void Show(String leaderboardId, LeaderboardErrorCallback onError)
    {
      _impl.Show(leaderboardId, onError);
    }

    /// <summary>
    /// Uses LeaderboardErrorCallback, whereas the achievements ShowAll uses the exception-only
    /// ErrorCallback.
    /// </summary>
    public void ShowAll(LeaderboardErrorCallback onError)
    {
      _impl.ShowAll(onError);
    }

    /// <summary>
    /// score is Int64 here, while SubmitScore on MCSGameCenter takes int.
    /// </summary>
    public void SubmitScore(MCSLeaderboard leaderboard, Int64 score,
      SubmitScoreCallback onSuccess, LeaderboardErrorCallback onError)
    {
      _impl.SubmitScore(leaderboard, score, onSuccess, onError);
    }

    public void SubmitScore(String leaderboardId, Int64 score,
      SubmitScoreCallback onSuccess, LeaderboardErrorCallback onError)
    {
      _impl.SubmitScore(leaderboardId, score, onSuccess, onError);
    }
  }
}
