/*
 * Lists the sector types in one array for code that iterates over them.
 */
using ServerData;

namespace Tools.GlobeHexEditor
{
    public static class GlobeSectorTypeExt
    {
        /// <summary>
        /// All 17 values here have a case in UserGlobePointsProvider.GetUserGlobePoints;
        /// TestUserGlobePointsProvider handles 13 and throws NotSupportedException for Patrol,
        /// EnemyBaseNotReachable, MineExhausted and Tournament.
        /// </summary>
        public static GlobeSectorType[] AllSectors = new[]
        {
            GlobeSectorType.Base,
            GlobeSectorType.Patrol,
            GlobeSectorType.Revenge,
            GlobeSectorType.EnemyBase,
            GlobeSectorType.EnemyBaseNotReachable,
            GlobeSectorType.Stashes,
            GlobeSectorType.MineActive,
            GlobeSectorType.MineInactive,
            GlobeSectorType.MineExhausted,
            GlobeSectorType.CitadelDefault,
            GlobeSectorType.MineUnderAttack,
            GlobeSectorType.CitadelEvent,
            GlobeSectorType.Terror,
            GlobeSectorType.FailedTerror,
            GlobeSectorType.Mission,
            GlobeSectorType.AdditionalMission,
            GlobeSectorType.Tournament,
        };
    }
}
