/*
 * Hexagon geometry constants plus direction and globe sector enums.
 */
using UnityEngine;
using Tools.GlobeHexEditor;

namespace Tools.GlobeHexEditor
{
    public static class HexConstants
    {
        public const int HexEdgeCount = 6;
        public const int HexVertexCount = 6;

        /// <summary>
        /// A full turn split over six edges gives 60 degrees.
        /// </summary>
        public const float HexAngle = 360f / HexEdgeCount;
        /// <summary>
        /// Integer division: 180 / 6 is 30, then stored as a float, so a 30-degree turn.
        /// </summary>
        public const float FlatHexRotation = 180 / HexEdgeCount;
    }

    public enum HexDirections
    {
        Up,
        Down,
        Right,
        Left,
        RightDiagonal,
        LeftDiagonal
    }

    public enum GlobeSectorType
    {
        Base = 0,
        EnemyBase = 1,
        /// <summary>
        /// Values are set explicitly and not in declaration order; 14 to 18 sit between other
        /// members, so the numbers stay stable when members move.
        /// </summary>
        EnemyBaseNotReachable = 15,
        Revenge = 14,
        Terror = 2,
        FailedTerror = 3,
        Stashes = 4,
        Mission = 5,
        AdditionalMission = 6,
        MineActive = 7,
        MineInactive = 8,
        MineUnderAttack = 9,
        MineExhausted = 16,
        CitadelDefault = 10,
        CitadelEvent = 11,
        ControlledSector = 12,
        NotControlledSector = 13,
        Patrol = 17,
        Tournament = 18,
    }
}
