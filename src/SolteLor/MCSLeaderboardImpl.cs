/*
 * Abstract read-only leaderboard description: an id, a display name, and a sort order reported
 * through IsAscending.
 */
using UnityEngine;

namespace SolteLor
{
    #region Implementation

    public abstract class MCSLeaderboardImpl
    {
        public abstract string LeaderboardId { get; }
        public abstract string Name { get; }
        public abstract bool IsAscending();
    }

    #endregion
}
