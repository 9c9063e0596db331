/*
 * Abstract read-only page of scores for one leaderboard, read by index through Get with Size as
 * the count, or all at once through GetList.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SolteLor
{
    #region Implementation

    public abstract class MCSLeaderboardScoreListImpl
    {
        public abstract string LeaderboardId { get; }
        public abstract int Size { get; }
        public abstract MCSLeaderboardScore Get(int index);
        public abstract List<MCSLeaderboardScore> GetList();
    }

    #endregion
}
