/*
 * Abstract read-only score entry that pairs a raw rank and score, both 64-bit, with preformatted
 * display strings and the player who holds the entry.
 */
using UnityEngine;

namespace SolteLor
{
    #region Implementation

    public abstract class MCSLeaderboardScoreImpl
    {
        public abstract string DisplayRank { get; }
        public abstract string DisplayScore { get; }
        public abstract string LeaderboardId { get; }
        public abstract MCSUser Player { get; }
        public abstract long Rank { get; }
        public abstract long RawScore { get; }
    }

    #endregion
}
