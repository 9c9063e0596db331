/*
 * Picks aim targets for the player unit. An enemy becomes a candidate only after a per-frame
 * coroutine sees it unobstructed from the game camera; candidates are then filtered by weapon
 * cone, range or psi ball, or sorted by horizontal angle for auto-aim. GetAllTargets refills the
 * shared _targets list and GetSortedTargets the shared _cachedTargets list, so each call
 * overwrites what the previous one returned. Sorted targets closer than AimingMinDistance on the
 * aiming circle get angle offsets that spread them evenly, and GetTargetPosition picks by those
 * offset angles or by swipe order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UI.Screens.Common;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;
using Yarx;

namespace GamePlay.Aiming {
    public partial class TargetManager : MonoBehaviour {
        /// <summary>
        /// Request names on CommandsStreams.Main; each request carries a callback that receives the
        /// answer, and the handlers are registered in OnEnable.
        /// </summary>
        public const string EVENT_GET_RAY_UNITS            = "TargetManager.EventGetRayUnits";
        public const string EVENT_GET_RAY_UNITS_FOR_PSI_BALL = "TargetManager.EventGetRayUnitsForPsiBall";
        public const string EVENT_GET_WEAPON_TARGETS       = "TargetManager.eventWeaponTargets";
        public const string EVENT_GET_NEAREST_RAY_TARGET   = "TargetManager.EventGetNearestRayTarget";

        private Unit                _playerUnit;
        private CompositeDisposable _subscriptions;
        private ServerData.Storage  _storage;
        private ServerData.FightSettings _fightConf;

        /// <summary>
        /// Cleared and refilled by every GetAllTargets call, which returns this same instance.
        /// </summary>
        private readonly List<IAimingTarget>         _targets              = new List<IAimingTarget>();
        /// <summary>
        /// Insertion-sort storage for GetSortedTargets; replaced on every call and returned
        /// directly.
        /// </summary>
        private List<TargetWithOffset>               _cachedTargets        = new List<TargetWithOffset>(64);
        private Coroutine                            _checkVisibility;
        private Camera                               _gameCamera;
        private readonly RaycastHit[]                _hits                 = new RaycastHit[16];

        private void Awake() {
            _storage           = ServerData.Storage.GetStorage();
            _fightConf         = _storage.FightSettings;
            // Without this camera, CheckTargetsVisibility stops on its first pass and marks no
            // unit as seen.
            _gameCamera        = Utils.GetFromStream<Camera>("TopDownCameraManager.EventGetCamera");
        }

        private void OnEnable() {
            // Each handler answers by calling the request's callback directly; OnDisable disposes
            // them together.
            _subscriptions = new CompositeDisposable {
                CommandsStreams.Main.Subscribe<Action<List<Unit>>>(EVENT_GET_RAY_UNITS, OnGetRayUnits),
                CommandsStreams.Main.Subscribe<Action<List<Unit>>>(EVENT_GET_RAY_UNITS_FOR_PSI_BALL, OnGetRayUnitsForPsiBall),
                CommandsStreams.Main.Subscribe<Action<List<Unit>>>(EVENT_GET_WEAPON_TARGETS, OnGetWeaponTargets),
                CommandsStreams.Main.Subscribe<Unit, Action<Unit>>(EVENT_GET_NEAREST_RAY_TARGET, OnGetNearestRayTarget)
            };
            
            _checkVisibility = StartCoroutine(CheckTargetsVisibility());
            
        }

        /// <summary>
        /// Marks enemies as seen once the camera has a clear line to their chest; GetAllTargets
        /// accepts only marked units, so this gates targeting. Each pass collects eligible unseen
        /// units, then checks one per frame.
        /// </summary>
        private IEnumerator CheckTargetsVisibility() {
            while (true) {
                yield return null;

                // A missing camera ends the coroutine until the next OnEnable starts a new one.
                if (_gameCamera == null) {
                    yield break;
                }
                
                var units = new List<Unit>();
                CommandsStreams.Main.OnNext("Unit.getUnit", (Action<Unit>)(unit => {
                    if (CanBeTarget(unit) && !unit.WasVisibleInCamera) {
                        units.Add(unit);
                    }
                }));
                
                var frustumPlanes = GeometryUtility.CalculateFrustumPlanes(_gameCamera);
                
                foreach (var unit in units) {
                    // Checked again because the unit may have died, been marked or changed state
                    // during earlier yields.
                    if (CanBeTarget(unit) && !unit.WasVisibleInCamera) {
                        var isInPlanes = false;
                        
                        // The unit is in view when the bounds of any of its trigger colliders
                        // touch the frustum.
                        foreach (var unitColliders in unit.TriggersColliders) {
                            isInPlanes |= GeometryUtility.TestPlanesAABB(frustumPlanes, unitColliders.bounds);
                        }

                        if (!isInPlanes) {
                            continue;
                        }
                        
                        var cameraPosition = _gameCamera.transform.position;
                        var ray            = new Ray(cameraPosition, unit.Chest.position - cameraPosition);
                        // Casts up to 100 units from the camera toward the chest; a farther unit
                        // gets no hits and no mark.
                        var hitsCount      = Physics.RaycastNonAlloc(ray, _hits, 100);
                        Utils.InsertionSort<RaycastHit>(_hits, hitsCount, Utils.Less);

                        if (hitsCount > 0) {
                            // The unit counts as seen only if the first sorted hit belongs to it,
                            // matched by Id through the parent hierarchy; any other collider in
                            // front blocks it.
                            var unitHit = _hits[0].collider.gameObject.GetComponentInParent<Unit>();

                            if (unitHit != null && unitHit.Id == unit.Id) {
                                unitHit.MarkAsVisibleInCamera();
                            }
                        }
                    }

                    // One unit per frame, spreading the raycasts over several frames.
                    yield return null;
                }
            }
        }

        private void OnDisable() {
            // Disabling a component does not stop its coroutines in Unity, so the loop is stopped
            // here; OnEnable starts a fresh one.
            StopCoroutine(_checkVisibility);
            Utils.DisposeAndSetNull(ref _checkVisibility);
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Returns null if no handler replies before OnNext returns, or if the player has no
        /// weapons.
        /// </summary>
        public static Unit GetNearestRayTarget(Unit playerUnit) {
            Unit nearestTarget = null;
            CommandsStreams.Main.OnNext(EVENT_GET_NEAREST_RAY_TARGET, playerUnit, (Action<Unit>)(value => {
                nearestTarget = value;
            }));
            return nearestTarget;
        }

        /// <summary>
        /// Chooses, among the unit's ray targets, the one nearest to the unit in world space.
        /// </summary>
        private void OnGetNearestRayTarget(Unit playerUnit, Action<Unit> resultCallback) {
            var rayTargets = GetRayTargets(playerUnit);

            if (rayTargets == null) {
                resultCallback.SafeInvoke(null);
                return;
            }

            // The unit with the minimum distance
            var nearestTarget = rayTargets.FindMin(unit => Vector3.Distance(playerUnit.transform.position, unit.transform.position));
            resultCallback(nearestTarget);
        }
        
        private void OnGetRayUnits(Action<List<Unit>> callback) {
            var unit        = GetPlayerUnit();
            var rayTargets  = GetRayTargets(unit);
            callback(rayTargets);
        }
        
        private void OnGetRayUnitsForPsiBall(Action<List<Unit>> callback) {
            var unit        = GetPlayerUnit();
            var rayTargets  = GetRayTargetsForPsiBall(unit);
            callback(rayTargets);
        }

        /// <summary>
        /// Uses scatter and max distance instead of the Fov cone; see GetInRangeTargets.
        /// </summary>
        private void OnGetWeaponTargets(Action<List<Unit>> callback) {
            var unit = GetPlayerUnit();
            callback(GetInRangeTargets(unit));
        }

        /// <summary>
        /// Returns null, not an empty list, for a missing or weaponless player; the ray queries
        /// pass that null on to their callers.
        /// </summary>
        private List<Unit> GetRayTargets(Unit playerUnit) {
            if (IsUnitInvalid(playerUnit)) {
                return null;
            }

            return FilterRayTargets(
                GetTargets(playerUnit, GetAllTargets()));
        }
        
        private List<Unit> GetRayTargetsForPsiBall(Unit playerUnit) {
            if (IsUnitInvalid(playerUnit)) {
                return null;
            }

            return FilterRayTargets(
                GetTargetsForPsiBall(playerUnit, GetAllTargets()));
        }

        private List<Unit> GetInRangeTargets(Unit playerUnit) {
            if (IsUnitInvalid(playerUnit)) {
                return null;
            }

            return FilterRayTargets(
                GetInRangeTargets(playerUnit, GetAllTargets()));
        }

        /// <summary>
        /// Keeps only Unit components with BlockFightFinish set; other IAimingTarget kinds are
        /// dropped. The null test uses Unity's overloaded comparison, which also rejects destroyed
        /// units.
        /// </summary>
        private static List<Unit> FilterRayTargets(List<IAimingTarget> rayTargets) {
            var result = new List<Unit>();
            
            foreach (var aimingTarget in rayTargets) {
                if (aimingTarget is Unit target			&& 
                    target != null 						&& 
                    target.BlockFightFinish) {
                    result.Add(target);
                }
            }

            return result;
        }

        private bool IsUnitInvalid(Unit unit) {
            return unit == null || unit.Weapons.Count == 0;
        }

        /// <summary>
        /// Collects targetable units already seen by the camera, then drops those whose target
        /// point is over 64 world units from the fire bone. The list stays empty when the player or
        /// its current weapon is missing.
        /// </summary>
        private List<IAimingTarget> GetAllTargets() {
            _targets.Clear();
            var unit = GetPlayerUnit();
            if (unit == null || unit.CurrentWeapon == null) {
                return _targets;
            }

            CommandsStreams.Main.OnNext("Unit.getUnit", (Action<Unit>)(AddUnitTarget));

            var firingBone = unit.GetFireBonePosition();
            var maxSqrDistance = 64.0f;
            // Walks backward so RemoveAt doesn't shift entries not yet checked.
            for (var i = _targets.Count - 1; i >= 0; i--) {
                var distance = Vector3.Distance(_targets[i].GetTarget().position, firingBone);
                if (distance > maxSqrDistance) {
                    _targets.RemoveAt(i);
                }
            }
            return _targets;
        }

        private void AddUnitTarget(Unit unit) {
            if (CanBeTarget(unit) && unit.WasVisibleInCamera) {
                _targets.Add(unit);
            }
        }

        /// <summary>
        /// Eligible targets are living, mortal units of another group with BlockFightFinish set;
        /// without a player unit nothing qualifies.
        /// </summary>
        private bool CanBeTarget(Unit unit) {
            var playerUnit = GetPlayerUnit();
            return playerUnit != null
                && unit.GroupId != playerUnit.GroupId
                && unit.IsAlive
                && !unit.IsImmortal
                && unit.BlockFightFinish;
        }

        /// <summary>
        /// Sorts and spreads targets by angle around the player's forward turned by
        /// info.AngleOffset, then tracks the nearest visible target on each side and the closest
        /// under MaxAngle. Swipe mode steps through the sorted order instead; otherwise, without a
        /// closest target, a LERP point between the two sides is returned.
        /// </summary>
        public TargetResult GetTargetPosition(TargetPositionInfo info) {
            var result = new TargetResult {Status = Result.NONE};
            var unit   = GetPlayerUnit();

            if (IsUnitInvalid(unit)) {
                return result;
            }

            var allTargets 		= GetAllTargets();


            var unitVision		= Quaternion.AngleAxis(info.AngleOffset, Vector3.up) * unit.transform.forward;
            // Angles are measured from GetOrigin, behind the fire bone.
            var unitRay			= new Ray(GetOrigin(unit), unitVision);
            var sortedTargets	= GetSortedTargets(unitRay, allTargets, info.KeepSameDistance);

            // Afterwards the current target's effective angle equals its raw angle and every other
            // offset moves by the same amount.
            AlignByTarget(sortedTargets, info.CurrentTarget);

            var left	= default(TargetWithOffset?);
            var right	= default(TargetWithOffset?);
            var closest = default(TargetWithOffset?);

            foreach (var candidate in sortedTargets) {
                var target = candidate.Target;
                var point  = target.GetTarget();

                // Off-screen targets are skipped here but stay in sortedTargets, which the swipe
                // path indexes.
                if (!Utils.IsVisible(info.Camera, point.position)) {
                    continue;
                }

                var verticalAngle	= GetVerticalAngle(point, unitRay);

                verticalAngle = PlayerAimingManager.NormalizeRotation(verticalAngle);

                // Positive vertical angles are above the ray origin; the target must lie between
                // -DownRange and UpRange degrees.
                if ((verticalAngle < -info.DownRange) || (verticalAngle > info.UpRange)) {
                    continue;
                }

                var horizontalAngle = candidate.Angle + candidate.AngleOffset;


                // Negative angles are on the left and positive angles are on the right. Each side
                // keeps the target with the smallest magnitude, which is the nearest target on
                // that side.
                if (horizontalAngle < 0) {
                    if (left == null || horizontalAngle > left.Value.Angle + left.Value.AngleOffset) {
                        left = candidate;
                    }
                }

                if (horizontalAngle > 0) {
                    if (right == null || horizontalAngle < right.Value.Angle + right.Value.AngleOffset) {
                        right = candidate;
                    }
                }

                // Closest has the smallest absolute effective angle under MaxAngle; a target at
                // exactly 0 belongs to neither side but can still be closest.
                horizontalAngle = Mathf.Abs(horizontalAngle);
                var closeAngle = closest == null || Mathf.Abs(closest.Value.Angle + closest.Value.AngleOffset) > horizontalAngle;
                if (horizontalAngle < info.MaxAngle && closeAngle) {
                    closest = candidate;
                }
            }

            // With no swipe, an existing current target is kept by returning NONE; without one,
            // the normal pick below runs.
            if (info.ChangeTargetBySwipe) {
                if (info.Swipe == InputInfo.SwipeE.None) {
                    if (info.CurrentTarget != null) {
                        return result;
                    }
                }
                else {
                    // Moves one step in sorted order. If the current target is absent, index is
                    // -1: a left swipe returns NONE and a right swipe on a non-empty list picks
                    // sortedTargets[0]. Swiping past either end returns NONE rather than wrapping.
                    var index = sortedTargets.IndexOf(obj => obj.Target == info.CurrentTarget);
                    if (info.Swipe == InputInfo.SwipeE.Left) {
                        if (index <= 0) {
                            return result;
                        }
                        closest = sortedTargets[index - 1];
                    }
                    else if (info.Swipe == InputInfo.SwipeE.Right) {
                        if (index >= sortedTargets.Count - 1) {
                            return result;
                        }
                        closest = sortedTargets[index + 1];
                    }

                    result.Target = closest.Value.Target;
                    result.AngleOffset = closest.Value.AngleOffset;
                    result.Position = closest.Value.Target.GetTarget().position;
                    result.Status = Result.HAS_TARGET;

                    return result;
                }
            }

            if (info.ChangeTargetBySwipe && info.Swipe != InputInfo.SwipeE.None) {
                closest = info.Swipe == InputInfo.SwipeE.Left ? left : right;
            }

            if (closest != null) {
                result.Target = closest.Value.Target;
                result.AngleOffset = closest.Value.AngleOffset;
                result.Position	   = closest.Value.Target.GetTarget().position;
                result.Status      = Result.HAS_TARGET;

                return result;
            }

            if (left == null || right == null) {
                return result;
            }

            var leftPosition	= left.Value.Target.GetTarget().position;
            var rightPosition	= right.Value.Target.GetTarget().position;
            var leftAngle		= left.Value.Angle + left.Value.AngleOffset;
            var rightAngle		= right.Value.Angle + right.Value.AngleOffset;
            // Fraction from left to right where angle 0, the aim direction, falls. For example,
            // leftAngle -10 and rightAngle 30 give 1 - 30/40 = 0.25. The divisor is positive
            // because right is above 0 and left below.
            var lerpT			= 1 - (rightAngle / (rightAngle - leftAngle));

            result.Position = Vector3.Lerp(leftPosition, rightPosition, lerpT);
            result.Status   = Result.LERP;

            return result;
        }

        /// <summary>
        /// Subtracts the current target's AngleOffset from every offset, leaving it at 0 and the
        /// others with their relative spacing. Nothing changes when currentTarget is null or
        /// absent, since the subtracted value stays 0.
        /// </summary>
        private static void AlignByTarget(List<TargetWithOffset> sortedTargets, IAimingTarget currentTarget) {
            if (currentTarget == null) {
                return;
            }

            var currentAngle = 0.0f;
            foreach (var target in sortedTargets) {
                if (target.Target != currentTarget) {
                    continue;
                }

                currentAngle = target.AngleOffset;
                break;
            }

            for (var i = 0; i < sortedTargets.Count; i++) {
                var target                                	= sortedTargets[i];
                sortedTargets[i] = target.SetOffset(target.AngleOffset - currentAngle);
            }
        }

        /// <summary>
        /// Returns the candidate whose point is nearest in world space to prevTarget's point, with
        /// offsets taken from the player's TargetRay. prevTarget must not be null.
        /// </summary>
        public TargetResult GetNearestTarget(IAimingTarget prevTarget) {
            var result = new TargetResult {Status = Result.NONE};
            var unit   = GetPlayerUnit();

            if (IsUnitInvalid(unit)) {
                return result;
            }

            var allTargets = GetAllTargets();
            if (allTargets.Count == 0) {
                return result;
            }

            var prevPos		= prevTarget.GetTarget().position;
            var unitRay		= GetPlayerUnit().TargetRay;
            var angleTargets= GetSortedTargets(unitRay, allTargets, true);
            var target      = angleTargets.FindMin(t => Vector3.Distance(t.Target.GetTarget().position, prevPos));

            result.Target = target.Target;
            result.AngleOffset = target.AngleOffset;
            result.Position	= target.Target.GetTarget().position;
            result.Status   = Result.HAS_TARGET;

            return result;
        }

        /// <summary>
        /// Sorts targets by signed horizontal angle from the ray direction, then sets AngleOffset
        /// so close neighbours end up AimingMinDistance apart on a circle of radius AimingRadius.
        /// With keepSameDistance all targets form one evenly spaced group.
        /// </summary>
        private List<TargetWithOffset> GetSortedTargets(Ray unitRay, List<IAimingTarget> allTargets, bool keepSameDistance) {
            var forward		= unitRay.direction * _fightConf.AimingRadius;

            _cachedTargets.Clear();
            foreach (var target in allTargets) {
                var pos			= target.GetTarget().position;

                var targetWithOffset = new TargetWithOffset();
                var ind				= _cachedTargets.Count - 1;

                // Giving the direction forward's height makes the signed angle about Vector3.up
                // measure only the horizontal turn; the scaled direction is also what Distance
                // compares.
                var direction		= Utils.ChangeY((pos - unitRay.origin).normalized * _fightConf.AimingRadius, forward.y);
                var angle			= Vector3.SignedAngle(forward, direction, Vector3.up);

                // Insertion step: larger angles shift one slot right, the first via InsertTarget
                // appending. Angles [-20, 10] plus 0 become [-20, 10, 10], then [-20, 0, 10].
                // Equal angles stop the shift, so ties keep input order.
                for (; ind >= 0; ind--) {
                    if (angle < _cachedTargets[ind].Angle) {
                        InsertTarget(ind + 1, _cachedTargets[ind]);
                    }
                    else {
                        break;
                    }
                }

                targetWithOffset.Angle		= angle;
                targetWithOffset.Target		= target;
                targetWithOffset.Direction	= direction;

                InsertTarget(ind + 1, targetWithOffset);
            }

            if (keepSameDistance) {
                Expand(0, _cachedTargets.Count - 1);
            }
            else {
                var startIndex = 0;
                var endIndex   = 0;

                // Splits the sorted list into runs whose neighbours are closer than
                // AimingMinDistance; each run is spread on its own, and a one-target run is left
                // unchanged.
                for (var ind = 1; ind < _cachedTargets.Count; ind++) {
                    var dist = Distance(ind - 1, ind);
                    if (dist >= _fightConf.AimingMinDistance) {
                        Expand(startIndex, endIndex);
                        startIndex = ind;
                    }
                    endIndex = ind;
                }

                Expand(startIndex, endIndex);
            }

            return _cachedTargets;
        }

        /// <summary>
        /// Returns the arc length between two targets on the aiming circle. With hasOffset, the right
        /// offset minus the left offset is added to the angle before it is converted.
        /// </summary>
        private float Distance(int left, int right, bool hasOffset = false) {
            var addition	= hasOffset ? _cachedTargets[right].AngleOffset - _cachedTargets[left].AngleOffset : 0.0f;

            // For example, radius 10 and 6 degrees between the directions give 10 * 6 * π/180 ≈
            // 1.05.
            return _fightConf.AimingRadius * ((Vector3.Angle(_cachedTargets[left].Direction, _cachedTargets[right].Direction) + addition) * Mathf.Deg2Rad);
        }

        /// <summary>
        /// Appends when index is at or past the end, otherwise overwrites; the insertion sort grows
        /// the list one slot per target this way.
        /// </summary>
        private void InsertTarget(int index, TargetWithOffset element) {
            if (index >= _cachedTargets.Count) {
                _cachedTargets.Add(element);
            }
            else {
                _cachedTargets[index] = element;
            }
        }

        /// <summary>
        /// Spreads the run evenly around the midpoint of its outer angles with a fixed angular
        /// step, storing each shift in AngleOffset. While the target before the run is still closer
        /// than AimingMinDistance, startIndex moves left and the larger run is spread again.
        /// </summary>
        private void Expand(int startIndex, int endIndex) {
            for (; startIndex != endIndex; startIndex--) {
                if (!Utils.InRange(startIndex, 0, _cachedTargets.Count - 1)) {
                    break;
                }

                if (!Utils.InRange(endIndex, 0, _cachedTargets.Count - 1)) {
                    break;
                }

                var firstAngle	= _cachedTargets[startIndex].Angle + ((_cachedTargets[endIndex].Angle - _cachedTargets[startIndex].Angle) / 2.0f);
                var target		= default(TargetWithOffset);
                var distance	= endIndex - startIndex;
                // Degrees whose arc on the aiming circle equals AimingMinDistance; min distance 1
                // and radius 10 give 1 / (10 * 0.01745) ≈ 5.73.
                var angle		= _fightConf.AimingMinDistance / (_fightConf.AimingRadius * Mathf.Deg2Rad);

                for (var ind = startIndex; ind <= endIndex; ind++) {
                    // Angles 2 and 4 with a 5.73 step give midpoint 3 and effective angles 0.135
                    // and 5.865, so offsets -1.865 and 1.865.
                    var angleOffset			= firstAngle + angle * ((ind - startIndex) - (distance / 2.0f));
                    target					= _cachedTargets[ind];
                    target.AngleOffset		= angleOffset - _cachedTargets[ind].Angle;
                    _cachedTargets[ind]		= target;
                }

                // The gap uses offsets on both sides, so an already spread neighbour counts at its
                // shifted angle.
                if (startIndex <= 0 || Distance(startIndex - 1, startIndex, true) >= _fightConf.AimingMinDistance) {
                    break;
                }
            }
        }

        /// <summary>
        /// Steps back from the fire bone along forward by AimingConeOffset; the cone, range and
        /// auto-aim angles are measured from here.
        /// </summary>
        public Vector3 GetOrigin(Unit playerUnit) {
            return playerUnit.GetFireBonePosition() - (_storage.FightSettings.AimingConeOffset * playerUnit.transform.forward);
        }

        /// <summary>
        /// Keeps targets inside the weapon's Fov, widened by the angle the target's radius covers
        /// at its distance from the fire bone. The angle uses the main point, the distance the
        /// point being checked. Fov 10, radius 1, distance 5 give 10 + atan(0.2) ≈ 21.3 degrees, so
        /// 15 passes.
        /// </summary>
        private List<IAimingTarget> GetTargets(Unit playerUnit, List<IAimingTarget> targets) {
            var result          = new List<IAimingTarget>();

            var weapon          = playerUnit.CurrentWeapon;
            var fov             = weapon.Fov;
            var firingBone      = playerUnit.GetFireBonePosition();
            var unitOrigin      = GetOrigin(playerUnit);
            var unitRay         = new Ray(unitOrigin, playerUnit.transform.forward);

            foreach (var aimingTarget in targets) {
                var aimingTargets   = aimingTarget.GetTargets();
                var target          = aimingTargets != null && aimingTargets.Length > 0
                    ? aimingTargets.First()
                    : aimingTarget.GetTarget();
                // Tries the GetTargets entries in turn, or only GetTarget when there are none,
                // adding the target once at the first point that passes.
                var i = 0;
                while (target != null) {
                    var position        = target.position;
                    var angle           = Mathf.Abs(GetAngle(aimingTarget, unitRay));
                    var distance        = Vector3.Distance(position, firingBone);
                    // With a positive radius, a point at the fire bone gives distance 0 and an
                    // atan term of 90 degrees.
                    var tannedDistance  = fov + (Mathf.Atan(aimingTarget.GetRadius() / distance) * Mathf.Rad2Deg);

                    if (angle / tannedDistance <= 1.0f) {
                        result.Add(aimingTarget);
                        break;
                    }

                    target = aimingTargets != null && i < aimingTargets.Length ? aimingTargets[i] : null;
                    i++;
                }
            }

            return result;
        }

        /// <summary>
        /// Same point walk as GetTargets; a point passes when its angle is under the visual scatter
        /// and its distance under the max distance, both strict.
        /// </summary>
        private List<IAimingTarget> GetInRangeTargets(Unit playerUnit, List<IAimingTarget> targets) {
            var result          = new List<IAimingTarget>();

            var weapon          = playerUnit.CurrentWeapon;
            var maxRange        = weapon.GetVisualScatter();
            var distanceMax     = weapon.GetMaxDistance();
            var firingBone      = playerUnit.GetFireBonePosition();
            var unitOrigin      = GetOrigin(playerUnit);
            var unitRay         = new Ray(unitOrigin, playerUnit.transform.forward);

            foreach (var aimingTarget in targets) {
                var aimingTargets   = aimingTarget.GetTargets();
                var target          = aimingTargets != null && aimingTargets.Length > 0
                    ? aimingTargets.First()
                    : aimingTarget.GetTarget();
                var i = 0;
                while (target != null) {
                    var position        = target.position;
                    var angle           = Mathf.Abs(GetAngle(aimingTarget, unitRay));
                    var distance        = Vector3.Distance(position, firingBone);

                    if (angle < maxRange && distance < distanceMax) {
                        result.Add(aimingTarget);
                        break;
                    }

                    target = aimingTargets != null && i < aimingTargets.Length ? aimingTargets[i] : null;
                    i++;
                }
            }

            return result;
        }

        /// <summary>
        /// Places the ball along the cone's forward at the point's distance, moved to the point's
        /// height; the point passes within BallRadius of it. A point 10 ahead and 2 aside is about
        /// 10.2 away, so the gap is about 2.01.
        /// </summary>
        private static List<IAimingTarget> GetTargetsForPsiBall(Unit playerUnit, List<IAimingTarget> targets) {
            var result          = new List<IAimingTarget>();

            var ballRadius      = playerUnit.PsiAimingConeController.BallRadius;
            var cone            = playerUnit.PsiAimingConeController.CurrentAimingCone;

            var ray             = new Ray(cone.transform.position, cone.transform.forward);

            foreach (var aimingTarget in targets) {
                var aimingTargets   = aimingTarget.GetTargets();
                var target          = aimingTargets != null && aimingTargets.Length > 0
                    ? aimingTargets.First()
                    : aimingTarget.GetTarget();
                var i = 0;
                while (target != null) {
                    var destination         = target.position;
                    var distance            = Vector3.Distance(ray.origin, destination);
                    var ballPosition        = Utils.ChangeY(ray.origin + ray.direction * distance, destination.y);

                    distance = Vector3.Distance(destination, ballPosition);
                    if (distance <= ballRadius) {
                        result.Add(aimingTarget);
                        break;
                    }

                    target = aimingTargets != null && i < aimingTargets.Length ? aimingTargets[i] : null;
                    i++;
                }
            }

            return result;
        }

        private static float GetAngle(IAimingTarget aimingTarget, Ray ray) {
            return GetAngle(aimingTarget.GetTarget(), ray);
        }

        /// <summary>
        /// Signed horizontal angle in degrees with the target moved to the origin's height; about
        /// Vector3.up, negative is left and positive right.
        /// </summary>
        private static float GetAngle(Transform target, Ray ray) {
            var destination     = Utils.ChangeY(target.position, ray.origin.y);
            var direction       = destination - ray.origin;
            return Vector3.SignedAngle(ray.direction, direction, Vector3.up);
        }

        /// <summary>
        /// Degrees between the direction to the target and its horizontal projection, positive
        /// above the origin and negative below.
        /// </summary>
        private static float GetVerticalAngle(Transform target, Ray ray) {
            var direction       = target.position - ray.origin;
            return Vector3.Angle(direction, Utils.ChangeY(direction, 0.0f)) * Mathf.Sign(direction.y);
        }

        /// <summary>
        /// Status of a TargetResult: NONE when nothing is chosen or the current target is kept,
        /// HAS_TARGET with a Target, LERP with only a Position.
        /// </summary>
        public enum Result
        {
            NONE,
            HAS_TARGET,
            LERP,
            NO_TARGET
        }

        /// <summary>
        /// Unity's bool conversion treats a destroyed unit as false, so the cache is refetched
        /// after destruction.
        /// </summary>
        private Unit GetPlayerUnit() {
            return _playerUnit ? _playerUnit : _playerUnit = Unit.GetPlayerUnit();
        }
    }
}
