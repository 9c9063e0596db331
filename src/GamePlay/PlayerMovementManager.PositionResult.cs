using UnityEngine;

namespace GamePlay
{
    public partial class PlayerMovementManager
    {
        /// <summary>
        /// Where a move along the arc puts the unit: its position and angle, how far it turned
        /// (DeltaAnlge), whether it moved, and the side the unit faces relative to the move.
        /// </summary>
        public struct PositionResult
        {
            public Vector3 Position;
            public float Angle;
            public float DeltaAnlge;
            public float Orientation;
            public bool IsMoving;
        }
    }
}
