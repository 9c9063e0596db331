/*
 * Value-type bundle of aiming inputs: angle and range limits, camera, current target,
 * per-transform gizmo info and swipe options; copies still share the referenced objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay.Aiming
{
    public struct TargetPositionInfo
    {
        public float AngleOffset;
        public float DownRange;
        public float UpRange;
        public float MaxAngle;
        public Camera Camera;
        public IAimingTarget CurrentTarget;
        public Dictionary<Transform, GizmoTargetInfo> GizmosTargets;
        public bool KeepSameDistance;
        public bool ChangeTargetBySwipe;
        public InputInfo.SwipeE Swipe;
    }
}
