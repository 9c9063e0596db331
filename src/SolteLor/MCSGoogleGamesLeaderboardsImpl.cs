/*
 * Abstract contract for leaderboard operations, all of which are asynchronous and deliver results
 * only through delegates. Most operations have one overload taking an MCSLeaderboard and another
 * taking a leaderboard id string. Score queries take a TimeSpan, and the top-score and
 * current-player queries also take a CollectionType. GetMoreScores continues from an earlier
 * MCSLeaderboardScoreList rather than from a leaderboard, so it has a single form.
 */
using UnityEngine;

namespace SolteLor
{
    #region Implementation

    public abstract class MCSGoogleGamesLeaderboardsImpl
    {
        public abstract void GetCurrentPlayerScore(MCSLeaderboard leaderboard, TimeSpan timeSpan, CollectionType collection, MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        public abstract void GetCurrentPlayerScore(string leaderboardId, TimeSpan timeSpan, CollectionType collection, MCSGoogleGamesLeaderboards.GetScoreCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        public abstract void GetList(bool forceLoad, MCSGoogleGamesLeaderboards.LeaderboardListCallback onSuccess, MCSGoogleGamesLeaderboards.ErrorCallback onError);
        /// <summary>
        /// Paging starts from an earlier result list, so the caller must keep the previous
        /// MCSLeaderboardScoreList to ask for more.
        /// </summary>
        public abstract void GetMoreScores(MCSLeaderboardScoreList previousResult, int maxResult, PageDirection pageDirection, MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        public abstract void GetPlayerCenteredScores(MCSLeaderboard leaderboard, TimeSpan timeSpan, int maxResult, bool forceLoad, MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        public abstract void GetPlayerCenteredScores(string leaderboardId, TimeSpan timeSpan, int maxResult, bool forceLoad, MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        public abstract void GetTopScores(MCSLeaderboard leaderboard, TimeSpan timeSpan, CollectionType collection, int maxResult, bool forceLoad, MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        public abstract void GetTopScores(string leaderboardId, TimeSpan timeSpan, CollectionType collection, int maxResult, bool forceLoad, MCSGoogleGamesLeaderboards.GetScoreListCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        /// <summary>
        /// Show and ShowAll take only an error delegate, so success is never reported through a
        /// callback.
        /// </summary>
        public abstract void Show(MCSLeaderboard leaderboard, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        public abstract void Show(string leaderboardId, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        public abstract void ShowAll(MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        /// <summary>
        /// Scores are 64-bit here, while SolteLorImpl.SubmitScore takes an int.
        /// </summary>
        public abstract void SubmitScore(MCSLeaderboard leaderboard, long score, MCSGoogleGamesLeaderboards.SubmitScoreCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
        /// <summary>
        /// Id overload of SubmitScore; success arrives through SubmitScoreCallback, which
        /// ProxySubmitScoreCallback invokes with the leaderboard id and the 64-bit score.
        /// </summary>
        public abstract void SubmitScore(string leaderboardId, long score, MCSGoogleGamesLeaderboards.SubmitScoreCallback onSuccess, MCSGoogleGamesLeaderboards.LeaderboardErrorCallback onError);
    }

    #endregion
}
