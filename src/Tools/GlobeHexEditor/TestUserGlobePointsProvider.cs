/*
 * Implements IUserGlobePointsProvider with fixed point ids in place of user and storage data,
 * building a new list on every call so callers may change the result.
 */
using System.Collections.Generic;
using ServerSide;
using System;
using ServerData;
using UnityEngine;
using UI.Screens.Citadel;

namespace Tools.GlobeHexEditor
{
    public class TestUserGlobePointsProvider : IUserGlobePointsProvider
    {
        public TestUserGlobePointsProvider()
        {
        }

        /// <summary>
        /// Ten fixed ids, independent of any user state.
        /// </summary>
        public List<int> GetPassedMissionsPoints()
        {
            return new List<int>
            {
                7029, 7033, 7034, 7035, 7036, 7037, 7038, 7039, 7041, 7042,
            };
        }

        /// <summary>
        /// Types with a case return their fixed ids. Revenge returns an empty list directly, and
        /// the mine cases and CitadelEvent break out to the empty list at the end. Any other value,
        /// such as Patrol or Tournament, reaches default and throws NotSupportedException.
        /// </summary>
        public List<int> GetUserGlobePoints(GlobeSectorType type)
        {
            switch (type)
            {
                case GlobeSectorType.Base:
                    return new List<int>()
                    {
                        7029
                    };
                case GlobeSectorType.EnemyBase:
                    return new List<int>()
                    {
                        7248, 7250
                    };
                case GlobeSectorType.Revenge:
                    return new List<int>();
                case GlobeSectorType.Terror:
                    return new List<int>()
                    {
                        7035, 7034,
                    };
                case GlobeSectorType.FailedTerror:
                    return new List<int>()
                    {
                        7243
                    };
                case GlobeSectorType.Stashes:
                    return new List<int>()
                    {
                        7033
                    };
                case GlobeSectorType.Mission:
                    return new List<int>()
                    {
                        7044
                    };
                case GlobeSectorType.AdditionalMission:
                    return new List<int>()
                    {
                        7043
                    };
                // These breaks skip to the empty list below.
                case GlobeSectorType.MineActive:
                    break;
                case GlobeSectorType.MineInactive:
                    break;
                case GlobeSectorType.MineUnderAttack:
                    break;
                case GlobeSectorType.CitadelDefault:
                    return new List<int>
                    {
                        7036
                    };
                case GlobeSectorType.CitadelEvent:
                    break;
                default:
                    // Also reached for EnemyBaseNotReachable and MineExhausted, which
                    // GlobeSectorTypeExt.AllSectors includes.
                    throw new NotSupportedException();
            }

            return new List<int> ();
        }
    }
}
