/*
 * Watches whether one unit is aiming close enough at another and posts danger start and stop
 * commands on the main command stream when that state changes. It works as a two-state machine.
 * Init gives both conditions the same units and threshold and selects the start condition. Each
 * Update checks only the current condition, and a condition that is met posts its command and
 * hands control to the other one. DeInit clears the current condition and posts a stop if an
 * aiming unit was given.
 */
using UnityEngine;

namespace GamePlay
{
    public class AimingNotificationManager
    {
        /// <summary>
        /// Null means not initialized; otherwise it holds the condition whose check runs on each
        /// Update.
        /// </summary>
        private Condition _currentCondition;
        private Unit _aimingUnit;

        public AimingNotificationManager()
        {
            StartCondition = new StartNotificationCondition(this);
            EndCondition = new EndNotificationCondition(this);
        }

        private StartNotificationCondition StartCondition { get; set; }
        private EndNotificationCondition EndCondition { get; set; }

        private bool Inited
        {
            get { return _currentCondition != null; }
        }

        /// <summary>
        /// A second call while initialized is ignored, so the units and threshold stay fixed until
        /// DeInit.
        /// </summary>
        public void Init(Unit aimingUnit, Unit targetUnit, float distance)
        {
            if (Inited)
            {
                return;
            }

            Log("Start");

            StartCondition.Init(aimingUnit, targetUnit, distance);
            EndCondition.Init(aimingUnit, targetUnit, distance);

            _aimingUnit = aimingUnit;
            _currentCondition = StartCondition;
        }

        public void Update()
        {
            if (Inited)
            {
                _currentCondition.Update();
            }
        }

        public void DeInit()
        {
            if (!Inited)
            {
                return;
            }

            Log("Stop");

            _currentCondition = null;
            if (_aimingUnit == null)
            {
                return;
            }
            // Posted whenever an aiming unit was given, whichever condition was current.
            CommandsStreams.Main.OnNext("sniperLaser.sniperDangerStop", _aimingUnit);
        }

        private void SetCondition(Condition condition)
        {
            _currentCondition = condition;
        }

        private static void Log(string message)
        {
        }

        private abstract class Condition
        {
            protected readonly AimingNotificationManager _manager;
            private Unit _aimingUnit;
            private Unit _targetUnit;
            private float _distance;

            protected Condition(AimingNotificationManager manager)
            {
                _manager = manager;
            }

            public void Init(Unit aimingUnit, Unit targetUnit, float distance)
            {
                _aimingUnit = aimingUnit;
                _targetUnit = targetUnit;
                _distance = distance;
            }

            public void Update()
            {
                if (CheckCondition(_aimingUnit, _targetUnit, _distance))
                {
                    OnCondition(_aimingUnit);
                }
            }

            protected abstract bool CheckCondition(Unit aimingUnit, Unit targetUnit, float distance);
            protected abstract void OnCondition(Unit aimingUnit);

            /// <summary>
            /// Approximates the arc length on the ground plane between the aim line and the target.
            /// Both directions are flattened to y = 0, and the angle in degrees becomes radians
            /// multiplied by the target's range. Example: a target 10 units away and 18 degrees off
            /// gives π·10·18/180 ≈ 3.14.
            /// </summary>
            protected float GetDistance(Unit aimingUnit, Unit targetUnit)
            {
                var aimRay = aimingUnit.TargetRay;
                Vector3 aimDir = aimRay.direction;
                aimDir.y = 0;
                Vector3 toTargetDir = targetUnit.transform.position - aimingUnit.transform.position;
                toTargetDir.y = 0;
                float length = toTargetDir.magnitude;
                float angle = Vector3.Angle(aimDir, toTargetDir);
                float distance = Mathf.Abs(Mathf.PI * length * angle / 180);
                return distance;
            }
        }

        /// <summary>
        /// Met when the arc distance is at or below the threshold, so a distance exactly equal to
        /// it counts as in danger.
        /// </summary>
        private class StartNotificationCondition : Condition
        {
            public StartNotificationCondition(AimingNotificationManager manager) : base(manager)
            {
            }

            protected override bool CheckCondition(Unit aimingUnit, Unit targetUnit, float distance)
            {
                var calcDistance = GetDistance(aimingUnit, targetUnit);
                return calcDistance <= distance;
            }

            protected override void OnCondition(Unit aimingUnit)
            {
                CommandsStreams.Main.OnNext("sniperLaser.sniperDangerStart", aimingUnit);
                // Switching to the end condition makes the start command post once per entry
                // instead of every frame while aiming stays close.
                _manager.SetCondition(_manager.EndCondition);
            }
        }

        private class EndNotificationCondition : Condition
        {
            public EndNotificationCondition(AimingNotificationManager manager) : base(manager)
            {
            }

            protected override bool CheckCondition(Unit aimingUnit, Unit targetUnit, float distance)
            {
                // A strict greater-than mirrors the start check, so no distance satisfies both
                // conditions.
                return GetDistance(aimingUnit, targetUnit) > distance;
            }

            protected override void OnCondition(Unit aimingUnit)
            {
                CommandsStreams.Main.OnNext("sniperLaser.sniperDangerStop", aimingUnit);
                _manager.SetCondition(_manager.StartCondition);
            }
        }
    }
}
