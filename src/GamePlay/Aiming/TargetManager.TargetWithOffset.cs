/*
 * Holds an aiming target with a direction, an angle and an angle offset. SetOffset returns a copy
 * with only AngleOffset replaced and leaves the original struct unchanged.
 */
using UnityEngine;

namespace GamePlay.Aiming
{
    public partial class TargetManager : MonoBehaviour
    {
        public partial struct TargetWithOffset
        {
            public IAimingTarget Target;
            public Vector3 Direction;
            public float Angle;
            public float AngleOffset;

            /// <summary>
            /// Builds a new struct instead of changing this one.
            /// </summary>
            public TargetWithOffset SetOffset(float offset)
            {
                return new TargetWithOffset
                {
                    Target = Target,
                    Direction = Direction,
                    Angle = Angle,
                    AngleOffset = offset
                };
            }
        }
    }
}
