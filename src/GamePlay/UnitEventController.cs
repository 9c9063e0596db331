/*
 * Drives a unit's client-side movement, aiming and scripted motion from server sync events. The
 * constructor subscribes to a command stream that delivers event lists per unit id, and each event
 * meant for this unit is run against it. The public handlers take slot, move, dash, rotate and
 * melee-dash event data, and SetTarget sets the current target. State shared between calls
 * includes a cover-based base rotation, the current and last aim targets, and countdown timers for
 * a scripted rotation and a melee dash, which UpdateLogic advances each frame. Dispose must be
 * called to drop the stream subscription.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay.Aiming;
using GamePlay.Bezier;
using Network;
using Network.AI;
using Network.Client.Movement;
using ServerSide.Time;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace GamePlay
{
    public partial class UnitEventController: IDisposable, IUpdatable
    {
        /// <summary>
        /// Endpoints of the melee dash, set by DashMelee and blended each frame by
        /// ProcessDashMelee.
        /// </summary>
        private Vector3 _dashMeleeEndPoint;
        private Vector3 _dashMeleeStartPoint;

        private Unit _unit;
        /// <summary>
        /// Extra yaw for cover orientation: identity unless the unit is behind cover.
        /// UpdateBaseRotation recomputes it, and aim rotations are multiplied by it.
        /// </summary>
        private Quaternion _baseRotation = Quaternion.identity;
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Opponent chosen by SetTarget; UpdateLogic keeps aiming at it each frame.
        /// </summary>
        private Unit _currentTarget;
        /// <summary>
        /// Transform most recently used to build the target ray.
        /// </summary>
        private Transform _lastTarget;
        /// <summary>
        /// Counts down from ExitTime + Duration. While above _rotateExitTime the rotation is
        /// interpolated; between _rotateExitTime and zero the end rotation is held.
        /// </summary>
        private float _rotateTimer;
        private float _rotateExitTime;
		private float _rotateDuration;
        private Quaternion _rotateStartRotation;
        private Quaternion _rotateEndRotation;
        /// <summary>
        /// Counts down from the event's current duration; ProcessDashMelee stops once it reaches
        /// zero or below.
        /// </summary>
        private float _dashMeleeDashTimer;
        private float _dashMeleeDashDuration;

        public UnitEventController(Unit unit)
        {
            _unit = unit;
            
            // Receives the event lists for every unit; OnUpdateEvents keeps only those for this
            // unit's spawn id.
            _subscriptions = new CompositeDisposable(
                CommandsStreams.Main.Subscribe<uint, List<ISyncEvent>>("EventSchedulerSyncController.UpdateUnitEventsEvent", OnUpdateEvents)
            );
        }

        /// <summary>
        /// Clears the aiming and scripted-rotation state so the controller can be reused.
        /// Melee-dash timers and the subscription are left as they are.
        /// </summary>
        public void Reset()
        {
            _rotateTimer = 0;
            _rotateExitTime = 0;
            _rotateDuration = 0;
            _rotateStartRotation = Quaternion.identity;
            _rotateEndRotation = Quaternion.identity;
            
            _baseRotation = Quaternion.identity;
            _currentTarget = null;
            _lastTarget = null;
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Events for a dead unit are dropped, not queued, so nothing replays them after a respawn.
        /// </summary>
        private void OnUpdateEvents(uint unitId, List<ISyncEvent> events)
        {
            if (unitId == _unit.GetSpawnNetId() && _unit.IsAlive)
            {
                foreach (var syncEvent in events)
                {
                    syncEvent.Run(_unit);
                }
            }
        }

        /// <summary>
        /// Snaps the unit into the slot named by the event. When the id/slot lookup returns null,
        /// the event's point id is rewritten to -2 so GetSlot builds a temporary point at the
        /// event's position and rotation instead.
        /// </summary>
        public void ChangePoint(SyncEventChangeSlot slotEvent)
        {
            if (slotEvent == null)
            {
                return;
            }
            var point = GetSlot(slotEvent.Point);
            if (point == null)
            {
                slotEvent.Point.PointId = -2;//ID новой временной точки
                point = GetSlot(slotEvent.Point);
            }
            SetCurrentSlot(point);
        }

        /// <summary>
        /// Sets the context's unit if it is unset, moves the unit's transform onto the slot, and
        /// records the slot. The base rotation is then recomputed, because cover orientation
        /// depends on the slot.
        /// </summary>
        private void SetCurrentSlot(MapPoint.SlotData point)
        {
            if (_unit.MovementController.Context.CurrentUnit == null)
            {
                _unit.MovementController.Context.CurrentUnit = _unit;
            }
            _unit.SetPositionAndRotation(point.Transform.position, point.Transform.rotation);
            _unit.MovementController.Context.CurrentSlot = point;
            UpdateBaseRotation();
        }

        /// <summary>
        /// Starts a fixed-velocity move to the event's slot. An interrupted move first snaps the
        /// unit to the slot it was heading for, so the new move starts from there. A unit with no
        /// current slot yet is placed directly on the target slot instead of running to it.
        /// </summary>
        public void MoveToPoint(SyncEventMove moveEvent)
        {
            if (moveEvent == null)
            {
                return;
            }

            if (IsMoving())
            {
                //StopMove вызов может повлиять на обнуление таргетов из-за OnMovementStateChanged!!!
                _unit.MovementController.StopMove();
                _unit.MovementController.Stop();
                if (_unit.MovementController.Context.NextSlot != null && _unit.MovementController.Context.NextSlot!=_unit.MovementController.Context.CurrentSlot)// произошла прерывающая обработка события
                {
                    SetCurrentSlot(_unit.MovementController.Context.NextSlot);
                }
            }
            // The slot is resolved only after any running move has been stopped and snapped.
            var point = GetSlot(moveEvent.Point);
            if (_unit.MovementController.Context.CurrentSlot == null)
            {
                SetCurrentSlot(point);
            }
            else
            {
                // These settings are written into the shared movement context before Run, which
                // starts the move from them.
                _unit.MovementController.Context.MovementPrepareTime = moveEvent.MovementPrepareTime;
                _unit.MovementController.Context.MovementExitTime = moveEvent.MovementExitTime;
                _unit.MovementController.Context.Type = MoveType.FixedVelocity;
                _unit.MovementController.Context.Velocity = moveEvent.Velocity;
                _unit.MovementController.Context.Strafe = moveEvent.Strafe;
                // Acceleration is cleared because fixed velocity is used.
                _unit.MovementController.Context.Acceleration = null;
                _unit.MovementController.Context.WaitTime = moveEvent.WaitTime;
                _unit.MovementController.Context.IgnorExitDuration = moveEvent.IgnorExitDuration;
                _unit.MovementController.Context.UpdateRotation = moveEvent.UpdateRotation;

                //мы меняем тип на бег, мы точно не бежали
                _unit.MovementController.Context.IsRunOut = false;

                _unit.MovementController.Run(point);
                UpdateBaseRotation();
            }
        }

        /// <summary>
        /// Any id other than -2 goes through MapPoint.GetSlot. For -2 a temporary MapPoint is built
        /// at the event's position, with one slot on a separate GameObject. When NextPointId
        /// resolves, the temporary point gets that point as a neighbour and a Bezier spline to it.
        /// Every -2 call creates two new GameObjects.
        /// </summary>
        private MapPoint.SlotData GetSlot(SyncEventPoint point)
        {
            if (point.PointId != -2)
            {
                return MapPoint.GetSlot(point.PointId, point.SlotIndex);
            }
            else
            {
                //Временная точка под лежачим
                var pointObj = new GameObject();
                pointObj.transform.SetPositionAndRotation(point.Position, point.Rotation);
                // The temporary point is given id -2, the same marker value the caller uses to
                // request it.
                var temporaryPoint = new GameObject().AddComponent<MapPoint>();
                temporaryPoint.Id = -2;
                temporaryPoint.transform.SetPositionAndRotation(point.Position, point.Rotation);
                temporaryPoint.AddSlot(pointObj.transform);
                var nextPoint = MapPoint.GetPoint(point.NextPointId);
                if (nextPoint != null)
                {
                    temporaryPoint.Neighbors.Add(nextPoint);
                    var result = new List<GameObject> { pointObj, nextPoint.gameObject };
                    // The spline runs from the new slot object to the neighbour and is stored as a
                    // SplinePair keyed by that neighbour.
                    var spline = BezierTools.CreateSpline(result, 0.5f, 2.0f, false, null, true);
                    temporaryPoint.Splines.Add(new MapPoint.SplinePair(nextPoint, spline));
                }
                return temporaryPoint.TakeFreeSlot();
            }
        }

        /// <summary>
        /// Base rotation is identity unless the unit is behind cover; behind cover it is a yaw of
        /// -orientation × 90 degrees. When the controller uses base rotation, the body is set to
        /// the slot rotation, turned by the orientation only in the Sit pose. force replaces the
        /// root rotation outright when the aiming root is not internal.
        /// </summary>
        public void UpdateBaseRotation(bool force = false)
        {
            // если юнита нет на карте, нет смысла выполнять этот метод
            if (_unit.CurrentSlot == null)
            {
                return;
            }

            var aimingController = _unit.AimingController;
            // Taken before the body is turned, so the delta below is applied to the aim as it was.
            var prevRootRotation = aimingController.GetRootRotation();
            var currentBaseRotation = Quaternion.identity;            
            if (_unit.IsBehindCover())
            {
                currentBaseRotation = GetOrientationRotation();
            }
            if (aimingController.UseBaseRotation)
            {
                var SitRotation = Quaternion.identity;
                if (_unit.CurrentPose == Pose.Sit)
                    SitRotation = GetOrientationRotation();
                _unit.transform.rotation = SitRotation * _unit.CurrentSlot.Point.transform.rotation;
            }
            
            // Changes of 1 degree or less are ignored and _baseRotation keeps its old value.
            // Example: leaving a cover of orientation 1 moves the base from -90 to 0 degrees, so
            // delta is +90 yaw and the aim root turns 90 degrees with it.
            if (Quaternion.Angle(_baseRotation, currentBaseRotation) > 1.0f)
            {
                var delta = currentBaseRotation * Quaternion.Inverse(_baseRotation);
                _baseRotation = currentBaseRotation;
                aimingController.SetRotation(delta * prevRootRotation);
            }
            

            if (force && !aimingController.IsInternalRoot())
            {
				var rotation = currentBaseRotation * _unit.CurrentSlot.Point.transform.rotation;
				aimingController.SetRotation(rotation);
			}
        }

        private Quaternion GetOrientationRotation()
        {
            // Orientation 0 gives no turn, 1 gives -90 degrees and 2 gives -180 degrees about the
            // vertical axis.
            return Quaternion.Euler(0f, -(_unit.CurrentSlot.GetOrientation() * 90f), 0);
        }

        /// <summary>
        /// Returns false when no target is set; otherwise aims at the head or chest chosen by
        /// GetAimTarget.
        /// </summary>
        public bool AimAtOpponent()
        {
            if (_currentTarget == null)
            {
                return false;
            }

            var aimTarget = GetAimTarget(_currentTarget);
            return AimAtOpponent(aimTarget);
        }

        /// <summary>
        ///  Повернуть юнита к цели
        /// </summary>
        /// <param name="target">
        /// Цель
        /// </param>
        /// <param name="angleVelocity">
        /// Скорость автоприцеливания
        /// </param>
        /// <returns></returns>
        public bool AimAtOpponent(Transform target, float angleVelocity = 0f)
        {
            // LookAt first snaps the aiming root onto the target and returns the previous root
            // rotation in oldRotation. The rotation is then rebuilt by stepping from that old
            // value toward the snapped one, so the aim turns at a limited speed.
            if (_unit == null || _unit.CurrentSlot == null)
            {
                return false;
            }
            var oldRotation = Quaternion.identity;
            if (LookAt(target, ref oldRotation))
            {
                UpdateTargetRay(target);
                // An angle velocity of zero means the unit's own static aiming velocity is used.
                if (Mathf.Approximately(angleVelocity, 0f))
                {
                    angleVelocity = _unit.State.Static.Value.AimingVelocity;
                }
                var aimingController = _unit.AimingController;
                var currentRootRotation = aimingController.GetRootRotation();
                var currentDelta = GameTime.DeltaTime;
                var aiming = currentDelta * angleVelocity;
                // The step is capped at velocity × frame time. For example, 180 degrees per second
                // at 0.02 s allows 3.6 degrees this frame, and UpdateRotation replaces the snap
                // LookAt made.
                oldRotation = Quaternion.RotateTowards(oldRotation, currentRootRotation, aiming);
                UpdateRotation(oldRotation);
                UpdateChestBehindCover(oldRotation);
                return true;
            }
            return false;
        }

        public bool LookAt(Transform target, ref Quaternion oldRotation)
        {
            return LookAt(target != null ? target.position : Vector3.zero, ref oldRotation);
        }

        private bool LookAt(Vector3 vector, ref Quaternion oldRotation)
        {
            if (_unit == null)
            {
                return false;
            }            
            var aimingController = _unit.AimingController;
            // Runs first so _baseRotation matches the current slot and cover before it is
            // multiplied into the look rotation.
            UpdateBaseRotation();
            oldRotation = aimingController.GetRootRotation();
            // Vector3.zero means no target: the aim returns to the slot's rotation and false is
            // returned. A point exactly at the world origin is treated the same way.
            if (vector == Vector3.zero)
            {
                if (_unit == null)
                {
                    return false;
                }
                var currentSlotRotation = _unit.CurrentSlot.Point.transform.rotation;
                aimingController.SetRotation(currentSlotRotation);
                return false;
            }
            var aimingBonePosition = _unit.GetAimingBonePosition();
            // The direction from the aiming bone to the point, multiplied by _baseRotation;
            // UpdateRotation removes that factor again when it derives the ray.
            var rotation = Quaternion.LookRotation(vector - aimingBonePosition) * _baseRotation;
            aimingController.SetRotation(rotation);
            return true;
        }

        /// <summary>
        /// _lastTarget is stored even when there is no weapon, but the ray is only rebuilt with a
        /// weapon. The ray is raised by the weapon's vertical aim offset above the target.
        /// </summary>
        public void UpdateTargetRay(Transform target)
        {
            _lastTarget = target;
            var aimingBonePosition = _unit.GetAimingBonePosition();
            var targetPosition = _lastTarget.position;
            if (_unit.CurrentWeapon == null) return; 
            float verticalOffset = _unit.CurrentWeapon.GetVerticalAimOffset();


            UpdateTargetRay(targetPosition + Vector3.up * verticalOffset - aimingBonePosition);
        }

        private void UpdateTargetRay(Vector3 direction)
        {
            var origin = _unit.GetAimingBonePosition();
            _unit.TargetRay = new Ray(origin, direction);
        }

        /// <summary>
        /// Applies the rotation to the aim root and derives the ray direction from it with the base
        /// rotation removed. The vertical component is copied from the previous ray, so only the
        /// horizontal aim follows the rotation.
        /// </summary>
        public void UpdateRotation(Quaternion rotation)
        {
            _unit.AimingController.SetRotation(rotation);
            var direction = Quaternion.Inverse(_baseRotation) * rotation * Vector3.forward;
            direction.y = _unit.TargetRay.direction.y;
            UpdateTargetRay(direction);
        }

        /// <summary>
        /// Behind a cover with non-zero orientation the body faces the base-rotated slot direction.
        /// While firing, the gap between aim and body goes to the chest, turning the upper body. In
        /// every other case NeedUpdateChest is cleared, which ends any earlier chest override.
        /// </summary>
        private void UpdateChestBehindCover(Quaternion rotation)
        {
            bool needUpdate = false;
            //если юнит за укрытием и направление взгляда противоположно укрытию
            if (_unit.IsBehindCover() && _unit.CurrentSlot.GetOrientation() != 0)
            {
                //then recalculate rotation
                var worldRotation = _baseRotation * _unit.CurrentSlot.Point.transform.rotation;
                // Order matters: the body rotation is set before the chest delta below is measured
                // against it.
                _unit.transform.rotation = worldRotation;
                //если юнит стреляет
                if (_unit.IsFiring)
                {
                    //рассчитать откланение и записать в хрест
                    var deltaRot = rotation * Quaternion.Inverse(worldRotation);
                    _unit.AimingController.SetChestRotation(deltaRot);
                    needUpdate = true;
                }
            }
            _unit.AimingController.NeedUpdateChest = needUpdate;
        }

        /// <summary>
        /// Смотреть  в заданную точку
        /// </summary>
        /// <returns>
        /// Юнит смотрит в заданную точку
        /// </returns>
        public bool AimAtPoint(Vector3 point, float angleVelocity = 0f)
        {
            // Unlike AimAtOpponent, the look rotation from LookAt is kept as it is, with no
            // per-frame angle limit. The ray is raised by the weapon's vertical offset and is
            // rebuilt only when a weapon is held.
            if (_unit == null)
            {
                return false;
            }
            var oldRotation = Quaternion.identity;
            if (LookAt(point, ref oldRotation))
            {
                UpdateChestBehindCover(oldRotation);
                
                if (_unit.CurrentWeapon != null)
                {
                    var aimingBonePosition = _unit.GetAimingBonePosition();
                    
                    float verticalOffset = _unit.CurrentWeapon.GetVerticalAimOffset();
                    UpdateTargetRay(point + Vector3.up * verticalOffset - aimingBonePosition);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// An unknown id leaves the previous target in place. A known one becomes the target and is
        /// aimed at right away.
        /// </summary>
        public void SetTarget(uint targetId)
        {
            var unitById = Unit.GetUnitByNetId(targetId);
            if (unitById != null)
            {
                _currentTarget = unitById;
                AimAtOpponent();
            }
        }

        public Transform GetAimTarget(Unit opponent)
        {
            if (opponent == null)
            {
                return null;
            }
            // Opponents holding a sniper rifle are aimed at the head; all others at the first
            // chest bone.
            return opponent.CurrentWeapon.Type == ServerData.WeaponKinds.sniper_rifle ? opponent.Head : opponent.FirstChest;
        }

        /// <summary>
        ///  Последняя точка цели для прицеливания
        /// </summary>
        public Transform LastTarget
        {
            get { return _lastTarget; }
            set { _lastTarget = value; }
        }

        /// <summary>
        /// Runs each frame: aiming at the current target is skipped while aiming is locked, while
        /// moving, and during detonation or melee. The scripted rotation and melee dash then
        /// advance.
        /// </summary>
        public void UpdateLogic()
        {
            if(_currentTarget != null && !_unit.State.IsLockAiming.Value && !IsMoving() && !_unit.IsDetonateOrMelee)
            {
                AimAtOpponent();
            }

            ProceedRotateAction();

            ProcessDashMelee();
        }

        public bool IsMoving()
        {
            // Waiting counts as not moving, so aiming continues during waits.
            return _unit.MovementController.GetMovementState() != MovementStates.Idle && 
                   _unit.MovementController.GetMovementState() != MovementStates.Waiting;
        }

        /// <summary>
        /// Example: ExitTime 0.5 and Duration 1 give a timer of 1.5, which means 1 s of
        /// interpolation and then 0.5 s holding the end rotation. The Opponent case needs a current
        /// target to be set. When LookAt succeeds, the ray is aimed at the target and the start
        /// rotation is applied at once.
        /// </summary>
        public void RunRotateAction(SyncEventRotate eventRotate)
        {
            _rotateTimer = eventRotate.ExitTime + eventRotate.Duration;
            _rotateExitTime = eventRotate.ExitTime;
			_rotateDuration = eventRotate.Duration;
            _rotateStartRotation = eventRotate.StartRotation;
            _rotateEndRotation = eventRotate.EndRotation;

            Transform target = null;
            switch (eventRotate.TargetRotation)
            {
                case SyncEventRotate.RotateTarget.Opponent:
                    target = _currentTarget.transform;
                    break;
                case SyncEventRotate.RotateTarget.Center:
                    target = MapPoint.GetBlueCentralPoint().transform;
                    break;
                case SyncEventRotate.RotateTarget.Left:
                    target = MapPoint.GetBlueMainSidePoint(true).transform;
                    break;
                case SyncEventRotate.RotateTarget.Right:
                    target = MapPoint.GetBlueMainSidePoint(false).transform;
                    break;
                default:
                    // Any other RotateTarget value is rejected before the rotation starts.
                    throw new ArgumentOutOfRangeException();
            }

            var oldRotation = _rotateStartRotation;
            if (LookAt(target, ref oldRotation))
            {
                UpdateTargetRay(target);
                UpdateRotation(_rotateStartRotation);
            }
        }

        /// <summary>
        /// Example: timer 1.5, exit 0.5, duration 1; after a 0.2 s frame the timer is 1.3, so
        /// progress = 1 − 0.8 = 0.2. With Duration 0 the timer starts at ExitTime, so only the hold
        /// branch runs.
        /// </summary>
        public void ProceedRotateAction()
        {
            if (_rotateTimer > _rotateExitTime)
            {
                _rotateTimer -= GameTime.DeltaTime;
                var progress = 1.0f - Mathf.Clamp01((_rotateTimer - _rotateExitTime) / _rotateDuration);
                UpdateRotation(Quaternion.Lerp(_rotateStartRotation, _rotateEndRotation, progress));
            }
            else if (_rotateTimer > 0)
            {
                _rotateTimer -= GameTime.DeltaTime;
                UpdateRotation(_rotateEndRotation);
            }
        }

        /// <summary>
        /// Only the animator's orientation changes; the slot and the base rotation are left
        /// untouched.
        /// </summary>
        public void SetCover(Cover cover, int slotIndex)
        {            
            _unit.SetAnimatorOrientation(cover.GetOrientation(slotIndex));            
        }
        
        /// <summary>
        /// Runs a fixed-duration move to the event's slot. Unlike MoveToPoint, it neither stops a
        /// running move nor checks for a current slot first. When the dash trigger is enabled, the
        /// unit's rim highlight is reset.
        /// </summary>
        public void Dash(SyncEventDash syncEventDash)
        {
            if (syncEventDash == null)
            {
                return; 
            }

            var context = _unit.MovementController.Context;
            var point = GetSlot(syncEventDash.Point);

            context.Duration = syncEventDash.Duration;
            context.Type = MoveType.FixedDuration;
            context.Strafe = syncEventDash.Strafe;
            context.EnableDashTrigger = syncEventDash.EnableDashTrigger;

            _unit.MovementController.Run(point);

            if (syncEventDash.EnableDashTrigger)
            {
                _unit.HighlightManager.ResetHighlight(HighlightManager.HeighlightType.Rim);
            }
        }

        /// <summary>
        /// Получить цель юнита для прицеливания.
        /// Используется снаружи для веток где не ориентируемся на таргеты 
        /// из стейта "AttackState" 
        /// </summary>
        /// <returns></returns>
        public Unit GetCurrentTarget()
        {
            return _currentTarget;
        }

        /// <summary>
        /// The timer starts at the event's current duration, so a dash can start part-way. Example:
        /// DashDuration 0.4 with CurrentDuration 0.2 starts halfway between the two points.
        /// </summary>
        public void DashMelee(SyncEventDashMelee syncEventDashMelee)
        {
            _dashMeleeDashDuration = syncEventDashMelee.DashDuration;
            _dashMeleeDashTimer = syncEventDashMelee.CurrentDuration;
            _dashMeleeStartPoint = syncEventDashMelee.StartPoint;
            _dashMeleeEndPoint = syncEventDashMelee.EndPoint;
        }

        private void ProcessDashMelee()
        {
            if (_dashMeleeDashTimer <= 0f)
            {
                return;
            }

            Vector3 pos = Vector3.zero;
            if (_dashMeleeDashTimer > 0)
            {
                // t grows from 0 toward 1 as the timer runs down. The position is taken before the
                // timer is decremented, and the transform is set directly each frame with a log
                // line.
                float t = 1.0f - Mathf.Clamp01(_dashMeleeDashTimer / _dashMeleeDashDuration);
                pos = Vector3.Lerp(_dashMeleeStartPoint, _dashMeleeEndPoint, t);
                _dashMeleeDashTimer -= GameTime.DeltaTime;
            }

            Debug.LogFormat("Unit {0} dashmelee action update position {1}", _unit.GetFullName(), pos);
            _unit.SetTransformPosition(pos);
        }

    }
}
