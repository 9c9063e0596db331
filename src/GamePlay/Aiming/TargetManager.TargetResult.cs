/*
 * Holds one target query's outcome (status, target, position and angle offset), plus a shared
 * Empty value whose status is NONE.
 */
using UnityEngine;

namespace GamePlay.Aiming
{
    public partial class TargetManager : MonoBehaviour
    {
        public partial struct TargetResult
        {
            public Result Status;
            public IAimingTarget Target;
            public Vector3 Position;
            public float AngleOffset;

            public static TargetResult Empty;

            static TargetResult()
            {
                Empty = new TargetResult {Status = Result.NONE};
            }
        }
    }
}
