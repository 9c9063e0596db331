/*
 * Drives the on-screen target marker for grenade and psi abilities and sends the chosen ground
 * point to the server. An aiming event picks one of the pre-spawned helper objects, sizes it to
 * the blast radius and shows it. Pointer down, drag and up events then move it across the terrain;
 * in AroundUnits mode it instead follows the unit or destructable object under the player's target
 * ray every frame. Releasing, or pressing fire while aiming, sends the point as an add-grenade
 * message. Init must run before any aiming, because it records the player unit, builds the helpers
 * and collects map points. _isActive and _activeGrenadeHelper are the shared state every handler
 * checks first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay.Bezier;
using Network;
using Network.Client;
using Network.Client.PsiPower;
using ServerData;
using ServerSide.Time;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Yarx;
using Yarx.Subjects;

namespace GamePlay
{
    public class GrenadeAiming : MonoBehaviour
    {
        /// <summary>
        /// Only AroundUnits changes behaviour here: it tracks the target ray instead of following
        /// drags, and its release sends nothing. Raycast and BySpline both take the drag path.
        /// </summary>
        public enum AimingModes
        {
            Raycast,
            BySpline,
            AroundUnits
        }

        /// <summary>
        /// Key for _grenadeHelpers. Grenade covers both regular and stasis grenades.
        /// </summary>
        public enum GrenadeHelperType
        {
            Grenade,
            PsiWhirlpool,
            PsiBall
        }

        /// <summary>
        /// Used by GetHit: Units keeps only hits under a Unit, Other keeps only hits without one,
        /// and All keeps both.
        /// </summary>
        public enum Filter
        {
            All,
            Units,
            Other,
        }

        /// <summary>
        /// Absolute when the press lands on the helper's own collider, so the helper follows the
        /// finger. Relative otherwise, so it moves by scaled drag deltas from an accumulated screen
        /// position.
        /// </summary>
        public enum GrenadeDragMode
        {
            Absolute,
            Relative
        }

        public const string EVENT_SHOW_GRENADE_AIMING = "GrenadeAiming.ShowGrenadeAiming";
        public const string EVENT_DISABLE = "GrenadeAiming.Disable";
        /// <summary>
        /// Size of the shared static _hits buffer; a non-allocating cast reports at most this many
        /// hits.
        /// </summary>
        public const int DEFAULT_HITS_BUFFER_SIZE = 32;

        public const float CONE_OFFSET = 1f;
        /// <summary>
        /// Press-to-release time, in GameTime seconds, below which a release counts as a tap that
        /// retargets to the released point.
        /// </summary>
        public const float TAP_TIME = 0.2f;

        /// <summary>
        /// Message type of outgoing fire-status messages, watched in OnSendMessage.
        /// </summary>
        private const short FIRE_STATUS_MSG_TYPE = 1039;
        /// <summary>
        /// Message type used when sending the final GrenadeTargetData.
        /// </summary>
        private const short ADD_GRENADE_MSG_TYPE = 1087;

        [SerializeField] private GameObject _grenadeAimingHelperPrefab = null;
        [SerializeField] private GameObject _launcherAimingHelperPrefab = null;
        [SerializeField] private GameObject _psiWhirlpoolAimingHelperPrefab = null;
        [SerializeField] private GameObject _psiBallAimingHelperPrefab = null;

        /// <summary>
        /// -1 means no pointer is captured. It is set on down and cleared on up, and drag or up
        /// events from other pointers are ignored.
        /// </summary>
        private int _pointerId = -1;
        /// <summary>
        /// Helper currently aimed, or null when aiming is off. It is chosen by
        /// SetActiveGrenadeHelper and cleared by ChangeGrenadeHelper(false).
        /// </summary>
        private GameObject _activeGrenadeHelper;
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Graph of map points reached from an enemy spawn point, collected in Init; stays null if
        /// none was found.
        /// </summary>
        private MapPoint[] _mapPoints;
        /// <summary>
        /// True while a throw can be aimed. Every pointer handler returns early when it is false,
        /// and SendTargetData clears it.
        /// </summary>
        private bool _isActive;
        private GrenadeHelperType _type;
        private GrenadeDragMode _grenadeDragMode;
        private Unit _playerUnit;
        private Storage _storage;

        /// <summary>
        /// Fetched on first access and cached afterwards.
        /// </summary>
        public Storage Storage
        {
            get
            {
                if(_storage == null)
                {
                    _storage = Storage.GetStorage();
                }
                return _storage;
            }
        }

        /// <summary>
        /// This and RightHand pass straight through to the player unit, so both need Init to have
        /// run.
        /// </summary>
        public Ray TargetRay
        {
            get
            {
                return _playerUnit.TargetRay;
            }
        }

        public Transform RightHand
        {
            get
            {
                return _playerUnit.RightHand;
            }
        }

        public AimingModes AimingMode 
        { 
            get; set; 
        }

        private float _pointerTime;
        /// <summary>
        /// Virtual cursor for Relative drags. It is reset to screen centre when the helper is shown
        /// and moved by scaled deltas.
        /// </summary>
        private Vector2 _screenPosition;
        private readonly Dictionary<GrenadeHelperType, GameObject> _grenadeHelpers = new Dictionary<GrenadeHelperType, GameObject>();
        /// <summary>
        /// Sphere-cast radius for psi ball aiming, set by GetType when the item is a psi ball.
        /// </summary>
        private float _ballRadius;

        /// <summary>
        /// Shared by all instances and static methods; each cast overwrites it, so results must be
        /// read before the next cast.
        /// </summary>
        private static RaycastHit[] _hits = new RaycastHit[DEFAULT_HITS_BUFFER_SIZE];
        /// <summary>
        /// Real-time moment aiming started, used to report how long aiming took.
        /// </summary>
        private float _aimingStartTime;

        /// <summary>
        /// All subscriptions are kept together so OnDestroy can dispose them at once.
        /// </summary>
        private void Start()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Network.Subscribe<short, BaseData>("Connector.sendMessage", OnSendMessage),
                CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged),
                CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged),
                CommandsStreams.Main.Subscribe<bool, int>("PlayerController.fireButtonLocal", OnFireButtonLocal),
                CommandsStreams.Main.Subscribe<int, AimingModes>(EVENT_SHOW_GRENADE_AIMING, OnShowGrenadeAiming),
                CommandsStreams.Main.Subscribe(EVENT_DISABLE, OnDisableCurrentHelper),
                CommandsStreams.Main.Subscribe<PointerEventData>("battleEventTrigger.down", OnEventDown),
                CommandsStreams.Main.Subscribe<PointerEventData>("battleEventTrigger.up", OnEventUp),
                CommandsStreams.Main.Subscribe<PointerEventData>("battleEventTrigger.drag", OnEventDrag)
            };
        }

        /// <summary>
        /// Asks for each map point through MapPoint.getPoints and keeps the last enemy-group spawn
        /// point seen. Only points delivered before OnNext returns count, since enemySpawnPoint is
        /// read right after. That spawn point's graph becomes _mapPoints.
        /// </summary>
        public void Init(Unit unit)
        {
            _playerUnit = unit;
            MapPoint enemySpawnPoint = null;
            CommandsStreams.Main.OnNext<Action<MapPoint>>("MapPoint.getPoints", (point) =>
            {
                if(point.GroupId != _playerUnit.GroupId && point.SpawnPoint)
                {
                    enemySpawnPoint = point;
                }
            });

            if(enemySpawnPoint != null)
            {
                _mapPoints = enemySpawnPoint.GetGraph().ToArray();
            }

            // Each helper is added to a Dictionary, so a second Init would throw on the duplicate
            // keys.
            InitPrefabs();
        }

        private void InitPrefabs()
        {
            AddGrenadeHelper(_grenadeAimingHelperPrefab, GrenadeHelperType.Grenade);
            AddGrenadeHelper(_psiWhirlpoolAimingHelperPrefab, GrenadeHelperType.PsiWhirlpool);
            AddGrenadeHelper(_psiBallAimingHelperPrefab, GrenadeHelperType.PsiBall);
        }

        /// <summary>
        /// Instances start hidden and are parented beside this object, not under it, keeping their
        /// local transform (worldPositionStays false).
        /// </summary>
        private void AddGrenadeHelper(GameObject grenadeAimingHelperPrefab, GrenadeHelperType type)
        {
            var helper = Instantiate(grenadeAimingHelperPrefab);
            helper.transform.SetParent(transform.parent, false);
            helper.SetActive(false);

            _grenadeHelpers.Add(type, helper);
        }

        /// <summary>
        /// Maps an item to its aiming properties: battle properties for regular and stasis
        /// grenades, whirlpool or ball properties for psi items. Anything else gives null, which
        /// makes ResetHelper do nothing.
        /// </summary>
        private static IGreandeAimingProperties GetAmingProperties(int itemId)
        {
            var storage = ServerData.Storage.GetStorage();
            var item = storage.Items.GetValue(itemId);
            if (item.IsGrenade())
                return item.TypeAsBattle().PropertiesAsGrenade();
            if (item.IsStasisGrenade())
                return item.TypeAsBattle().PropertiesAsStasis();
            if (item.TypeIsPsi())
            {
                var type = item.TypeAsPsi();

                if(type.PropertiesIsWhirlpool())
                    return type.PropertiesAsWhirlpool();

                if (type.PropertiesIsBall())
                    return type.PropertiesAsBall();
            }
            
            return null;
        }

        /// <summary>
        /// Checks in the same order as GetAmingProperties. As a side effect it stores the ball
        /// radius used by the psi ball sphere cast. Items that are neither grenade nor whirlpool
        /// fall through to the ball branch.
        /// </summary>
        private GrenadeHelperType GetType(int itemId)
        {
            var storage = ServerData.Storage.GetStorage();
            var item = storage.Items.GetValue(itemId);

            if (item.IsGrenade() || item.IsStasisGrenade())
                return GrenadeHelperType.Grenade;

            if(item.TypeIsPsi() && item.TypeAsPsi().PropertiesIsWhirlpool())
                return GrenadeHelperType.PsiWhirlpool;

            _ballRadius = item.TypeAsPsi().PropertiesAsBall().BallRadius;
            return GrenadeHelperType.PsiBall;
        }

        /// <summary>
        /// Starts aiming for an item: it picks and shows the matching helper, scales it to the
        /// blast radius and records the start time. AimingMode and the helper must be set before
        /// ChangeGrenadeHelper(true) places it.
        /// </summary>
        private void ResetHelper(int itemId, AimingModes mode)
        {
            var properties = GetAmingProperties(itemId);
            if (properties == null)
                return;

            AimingMode = mode;

            _type = GetType(itemId);
            SetActiveGrenadeHelper(_type);

            if (_activeGrenadeHelper == null)
                return;

            // Uniform scale equals the diameter: Radius 3 gives a scale of 6.
            _activeGrenadeHelper.transform.localScale = Vector3.one * properties.Radius * 2;

            if (_activeGrenadeHelper.transform.childCount > 0)
            {
                // The first child is taken as the critical area. With CriticalRadius 1.5 and
                // Radius 3 its local scale is 0.5, which under the parent's 6 gives 3 in world
                // units, the critical diameter.
                var criticalHitArea = _activeGrenadeHelper.transform.GetChild(0);

                // compute critical area scale in comparison with parent scale
                criticalHitArea.localScale = Vector3.one * properties.CriticalRadius / properties.Radius;
            }

            // The optional highlighter gets the height, the radius and the player's group and id.
            var highligher = _activeGrenadeHelper.GetComponent<SphereUnitHighlighter>();
            if (highligher != null)
                highligher.Initialize(properties.Height, properties.Radius, (Groups) _playerUnit.GroupId, _playerUnit.Id);
            
            // Shows the helper at screen centre; AroundUnits then moves it straight away to the
            // target-ray hit.
            ChangeGrenadeHelper(true);

            if (AimingMode == AimingModes.AroundUnits)
                UpdateHelperPositionForUnitsMode();

            // Measured in real time, so Time.timeScale does not affect the reported aiming
            // duration.
            _aimingStartTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Ends aiming when the player unit's health reaches zero or below.
        /// </summary>
        private void OnHpChanged(HpData data)
        {
            var unit = Unit.GetPlayerUnit();

            if (unit != null && data.TargetId == unit.Id && data.Health <= 0)
            {
                ChangeGrenadeHelper(false);
            }
        }

        /// <summary>
        /// A fire press while aiming throws at the helper's current spot without auto-fire,
        /// reported as center_drag.
        /// </summary>
        private void OnFireButtonLocal(bool state, int weaponIndex)
        {
            if (_isActive && state)
            {
                SendTargetData(false, GrenadeStatistics.AimingType.center_drag);
            }
        }


        private void OnShowGrenadeAiming(int itemId, AimingModes aimingMode)
        {
            ResetHelper(itemId, aimingMode);
        }

        private void OnDisableCurrentHelper()
        {
            ChangeGrenadeHelper(false);
        }

        /// <summary>
        /// Captures the pointer and picks the drag mode with a 50-unit physics raycast from the
        /// press; hitting the helper itself means Absolute.
        /// </summary>
        private void OnEventDown(PointerEventData pointerEventData)
        {
            if (!_isActive)
            {
                return;
            }

            _pointerId = pointerEventData.pointerId;

            var hit = new RaycastHit();
            var ray = Camera.main.ScreenPointToRay(pointerEventData.position);
            Physics.Raycast(ray, out hit, 50.0f);
            _grenadeDragMode = hit.collider != null && hit.collider.gameObject == _activeGrenadeHelper
                                  ? GrenadeDragMode.Absolute
                                  : GrenadeDragMode.Relative;

            // The collider stays off for the rest of this press, so later physics raycasts pass
            // through the helper.
            SetColliderEnabled(false);
            
            // GameTime start of the press, compared on release against TAP_TIME.
            _pointerTime = GameTime.Time;

            if (AimingMode == AimingModes.AroundUnits)
                UpdateHelperPositionForUnitsMode();
        }

        /// <summary>
        /// Relative mode projects the accumulated virtual cursor and Absolute mode projects the
        /// real pointer position. If the terrain ray misses, the helper keeps its old position.
        /// Each move is announced so the player can aim at it.
        /// </summary>
        private void OnEventDrag(PointerEventData pointerEventData)
        {
            if (!_isActive || _pointerId != pointerEventData.pointerId)
            {
                return;
            }

            if (_activeGrenadeHelper == null)
            {
                return;
            }
            
            if (AimingMode == AimingModes.AroundUnits)
            {
                UpdateHelperPositionForUnitsMode();
                return;
            }

            _screenPosition += GetDelta(pointerEventData.delta);

            var position = _activeGrenadeHelper.transform.position;
            _activeGrenadeHelper.transform.position = _grenadeDragMode == GrenadeDragMode.Relative
                ? GetTarget(_screenPosition, position)
                : GetTarget(pointerEventData.position, position);
            CommandsStreams.Main.OnNext("playerAimingManager.aimAtTarget", _activeGrenadeHelper.transform.position);
        }

        /// <summary>
        /// Releases the captured pointer. AroundUnits sends nothing; any other mode sends with
        /// auto-fire, tagged by drag mode or as a tap.
        /// </summary>
        private void OnEventUp(PointerEventData pointerEventData)
        {
            if (!_isActive || pointerEventData.pointerId != _pointerId || _activeGrenadeHelper == null)
            {
                return;
            }

            _pointerId = -1;

            if (AimingMode == AimingModes.AroundUnits)
            {
                return;
            }

            // send data
            var aimingType = _grenadeDragMode == GrenadeDragMode.Absolute 
                ? GrenadeStatistics.AimingType.center_drag 
                : GrenadeStatistics.AimingType.side_drag;

            // A press at 10.00 released at 10.15 gives 0.15, below 0.2, so it counts as a tap.
            var grenadeDragTime = GameTime.Time - _pointerTime;

            // check tap time
            if (grenadeDragTime < TAP_TIME)
            {
                // A tap snaps to the near target on a unit under the finger, otherwise to the
                // terrain point, and otherwise keeps the old spot. GetUnitTarget writes position
                // only when it succeeds.
                var position = _activeGrenadeHelper.transform.position;
                var screenPosition = pointerEventData.position;
                _activeGrenadeHelper.transform.position = GetUnitTarget(screenPosition, ref position) ? position : GetTarget(screenPosition, position);
                CommandsStreams.Main.OnNext("playerAimingManager.aimAtTarget", _activeGrenadeHelper.transform.position);
                aimingType = GrenadeStatistics.AimingType.tap;
            }
            SendTargetData(true, aimingType);
        }

        /// <summary>
        /// Drops the helper's point onto terrain, sends it with the real aiming duration and ends
        /// aiming. The helper itself is not hidden here.
        /// </summary>
        private void SendTargetData(bool autoFire, GrenadeStatistics.AimingType aimingType)
        {
            if (_activeGrenadeHelper == null)
                return;

            var pos = _activeGrenadeHelper.transform.position;
            var settings = BattleSettings.Get().GrenadeSettings;

            // The cast length equals the lift, so only terrain up to the helper's own height is
            // found. A lift of 10 from y=2 casts from y=12 down to y=2. On a miss, the unadjusted
            // helper position is sent.
            var raycastThrowOrigin = pos + Vector3.up * settings.RaycastThrowUpDistance;
            var raycastThrowRay = new Ray(raycastThrowOrigin, Vector3.down);
            var raycastResult = TerrainContainer.RayCastInTerrain(raycastThrowRay, settings.RaycastThrowUpDistance);

            if (raycastResult != null)
            {
                pos = raycastResult.Value.point;
            }

            var grenadeData = GrenadeTargetData.Create(pos, string.Empty, autoFire, aimingType, Time.realtimeSinceStartup - _aimingStartTime);
            CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", ADD_GRENADE_MSG_TYPE, grenadeData);
            _isActive = false;

            // The PrepareFinish animator trigger is set only while a network client is active and
            // the unit is the player.
            if (NetworkClient.active && _playerUnit.IsPlayer)
            {
                _playerUnit.SetAnimatorTrigger("PrepareFinish");
            }
        }

        /// <summary>
        /// Places the helper on the closest unit or destructable hit within 50 units along the
        /// player's target ray, and hides it when there is none. When aiming is off it only hides
        /// the helper.
        /// </summary>
        private void UpdateHelperPositionForUnitsMode()
        {
            if (_activeGrenadeHelper == null)
            {
                return;
            }

            if (!_isActive)
            {
                _activeGrenadeHelper.SetActive(false);
                return;
            }
            
            var hitNullable = GetPsiBallHit(TargetRay, 50);
            _activeGrenadeHelper.SetActive(hitNullable != null);

            if (hitNullable == null)
                return;

            var hit = hitNullable.Value;
            _activeGrenadeHelper.transform.position = hit.point;
        }

        /// <summary>
        /// Scales the raw pixel delta by user sensitivity over screen DPI: sensitivity 2, delta
        /// (10, 0) and 400 DPI give (0.05, 0).
        /// </summary>
        private Vector2 GetDelta(Vector2 delta)
        {
            return Storage.FightSettings.GrenadeSensitivity * delta / QualitySettingsController.GetGameDPI();
        }

        /// <summary>
        /// AroundUnits follows the target ray every frame, not only on pointer events.
        /// </summary>
        private void Update()
        {
            if (_isActive && _activeGrenadeHelper != null && AimingMode == AimingModes.AroundUnits)
                UpdateHelperPositionForUnitsMode();
        }

        /// <summary>
        /// Projects a screen point onto terrain within 64 units and returns defaultValue on a miss,
        /// so callers keep the old position.
        /// </summary>
        public static Vector3 GetTarget(Vector2 screenPosition, Vector3 defaultValue)
        {
            var ray = Camera.main.ScreenPointToRay(screenPosition);
            var hitNullable = TerrainContainer.RayCastInTerrain(ray, 64);

            return hitNullable == null
                ? defaultValue
                : hitNullable.Value.point;
        }

        /// <summary>
        /// Raycasts 64 units under the screen point, sorts the hits with Utils.Less, and takes the
        /// first hit under a Unit. That unit's near target is written into position; position is
        /// untouched when it returns false.
        /// </summary>
        public static bool GetUnitTarget(Vector2 screeePosition, ref Vector3 position)
        {
            var ray = Camera.main.ScreenPointToRay(screeePosition);
            var count = Physics.RaycastNonAlloc(ray, _hits, 64);
            _hits.InsertionSort(count, Utils.Less);

            for(int i = 0; i < count; i++)
            {
                var hit = _hits[i];
                var unit = hit.collider.GetComponentInParent<Unit>();

                if (unit == null)
                {
                    continue;
                }

                position = unit.GetNearTarget(hit.point);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only grenade and psi consumables affect the helper.
        /// </summary>
        private void OnConsumableChanged(ConsumableData data)
        {
            if(data.Type == ConsumableType.Grenade || data.Type == ConsumableType.PsiPower)
                ChangeGrenadeHelper(data);
        }

        /// <summary>
        /// Watches outgoing messages: a fire-status message with Pressed set hides the helper and
        /// ends aiming.
        /// </summary>
        private void OnSendMessage(short msgType, BaseData data)
        {
            if (msgType == FIRE_STATUS_MSG_TYPE)
            {
                var fireData = (FireData)data;
                if (fireData.Pressed)
                {
                    ChangeGrenadeHelper(false);
                }
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Returns the closest hit that passes the filter, skipping playerUnit when one is given. A
        /// layerMask of 0 becomes ~0, which means every layer. The ray starts one unit along its
        /// normalized direction, so anything in that first unit is skipped.
        /// </summary>
        private static RaycastHit? GetHit(Ray ray, float distance, Filter filter, int layerMask = 0, Unit playerUnit = null)
        {
            if (layerMask == 0)
                layerMask = ~layerMask;

            var newRay = new Ray(ray.origin + ray.direction, ray.direction);
            var count = Physics.RaycastNonAlloc(newRay, _hits, distance, layerMask);

            RaycastHit? hitNullable = null;
            for (var i = 0; i < count; i++)
            {
                var hit = _hits[i];
                if (hit.collider != null)
                {
                    var unitOrObjGameObject = hit.collider.gameObject;
                    var unit = unitOrObjGameObject.GetComponentInParent<Unit>();

                    if (unit != null && playerUnit != null &&
                        playerUnit == unit)
                    {
                        continue;
                    }

                    if (filter == Filter.Units && unit == null)
                    {
                        continue;
                    }

                    if (filter == Filter.Other && unit != null)
                    {
                        continue;
                    }

                    // Keeps the smallest distance; on a tie the earlier hit stays.
                    if (hitNullable != null && hit.distance >= hitNullable.Value.distance)
                    {
                        continue;
                    }

                    hitNullable = hit;
                }
            }

            return hitNullable;
        }
        
        /// <summary>
        /// Works like GetHit but for psi ball aiming. Only units and destructables count, excluding
        /// the player unit and destructables of the player's group.
        /// </summary>
        private RaycastHit? GetPsiBallHit(Ray ray, float distance)
        {
            // -1 has every bit set, so all layers are hit.
            const int layerMask = -1;
            
            var newRay = new Ray(ray.origin + ray.direction, ray.direction);
            var count = Physics.RaycastNonAlloc(newRay, _hits, distance, layerMask);

            // The sphere cast of _ballRadius runs from the original origin only when the thin
            // raycast hit no collider at all. A raycast that hits only scenery does not trigger
            // it, and then nothing is returned.
            if(count == 0)
                count = Physics.SphereCastNonAlloc(ray, _ballRadius, _hits, distance,  layerMask);

            RaycastHit? hitNullable = null;
            for (var i = 0; i < count; i++)
            {
                var hit = _hits[i];

                if (hit.collider == null)
                    continue;

                var unitOrObjGameObject = hit.collider.gameObject;
                var unit = unitOrObjGameObject.GetComponentInParent<Unit>();
                var destructable = unitOrObjGameObject.GetComponentInParent<Destructable>();

                if (unit != null && _playerUnit == unit)
                {
                    // can't get hit byself
                    continue;
                }

                if (unit == null && destructable == null)
                {
                    // raycast will hit only units AND destructable objects
                    continue;
                }

                // Destructables of the player's own group are not targets.
                if (destructable != null && destructable.Group == (Groups)_playerUnit.GroupId)
                {
                    continue;
                }

                if (hitNullable != null && hit.distance >= hitNullable.Value.distance)
                {
                    continue;
                }

                hitNullable = hit;
            }

            return hitNullable;
        }

        /// <summary>
        /// Projects a ray onto the map-point graph. A plane through the ray origin, with the ray's
        /// right axis as normal, is crossed with each floor's points. When both floors give a
        /// point, the one with the smaller absolute distance to mainPlane wins, and a tie goes to
        /// the first floor. Without any, the point distance along the ray is returned.
        /// </summary>
        internal static Vector3 GetTarget(Ray ray, float distance, MapPoint[] mapPoints)
        {
            var defaultPoint = ray.origin + ray.direction * distance;
            var rotatation = Quaternion.LookRotation(ray.direction);
            var plane = new Plane(rotatation * Vector3.right, ray.origin);

            var firsthTarget = defaultPoint;
            var secondTarget = defaultPoint;

            var firstRes = GetTargetOnFloor(mapPoints, plane, ref firsthTarget, MapPoint.Floor.First);
            var secondRes = GetTargetOnFloor(mapPoints, plane, ref secondTarget, MapPoint.Floor.Second);
            var mainPlane = new Plane(ray.origin, defaultPoint, rotatation * Vector3.right);

            if (firstRes && secondRes)
            {
                var firstDist = Mathf.Abs(mainPlane.GetDistanceToPoint(firsthTarget));
                var secondDist = Mathf.Abs(mainPlane.GetDistanceToPoint(secondTarget));
                return firstDist > secondDist ? secondTarget : firsthTarget;
            }

            if (firstRes)
            {
                return firsthTarget;
            }

            if (secondRes)
            {
                return secondTarget;
            }
            return defaultPoint;
        }

        /// <summary>
        /// Among points on the given floor, finds the nearest on each side of the plane. If only
        /// one side has points, that nearest point is the target. Returns false, leaving target
        /// unchanged, when the array is null, empty or has nothing on this floor.
        /// </summary>
        internal static bool GetTargetOnFloor(MapPoint[] mapPoints, Plane plane, ref Vector3 target, MapPoint.Floor floor)
        {
            if (mapPoints == null || mapPoints.Length == 0)
            {
                return false;
            }

            MapPoint positivePoint = null;
            MapPoint negativePoint = null;
            // -1 marks that no point has been found yet for that side.
            var positiveMinDst = -1f;
            var negativeMinDst = -1f;

            for (var i = 0; i < mapPoints.Length; i++)
            {
                var point = mapPoints[i];
                if (point.FloorNumber != floor)
                {
                    continue;
                }

                var position = point.transform.position;
                // GetDistanceToPoint is signed, so multiplying by the side sign makes dst
                // non-negative: -3 on the negative side becomes 3.
                var sign = plane.GetSide(position) ? 1f : -1f;
                var dst = plane.GetDistanceToPoint(position) * sign;
                
                if (sign > 0f)
                {
                    if (positiveMinDst < 0 || dst < positiveMinDst)
                    {
                        positiveMinDst = dst;
                        positivePoint = point;
                    }
                }
                else if (negativeMinDst < 0 || dst < negativeMinDst)
                {
                    negativeMinDst = dst;
                    negativePoint = point;
                }
            }

            if (negativePoint == null && positivePoint == null)
            {
                return false;
            }

            if (positivePoint == null)
            {
                target = negativePoint.transform.position;
                return true;
            }

            if (negativePoint == null)
            {
                target = positivePoint.transform.position;
                return true;
            }

            // With points on both sides, the target becomes where the segment between them crosses
            // the plane. If the two points are linked by a spline, it then moves to the nearest
            // point on that spline.
            var dist = -1f;
            var ray = new Ray(negativePoint.transform.position, positivePoint.transform.position - negativePoint.transform.position);
            if (plane.Raycast(ray, out dist))
            {
                target = ray.origin + ray.direction * dist;
            }

            // The spline is looked up in both directions, so a link stored on either point is
            // found.
            var spline = negativePoint.GetSpline(positivePoint) ?? positivePoint.GetSpline(negativePoint);

            if (spline == null)
            {
                return true;
            }

            target = spline.GetMath().GetNearPoint(target);
            return true;
        }

        /// <summary>
        /// Selects the helper of the given type and hides the others. Psi helpers are shown at once
        /// while the regular Grenade helper stays hidden here; ChangeGrenadeHelper(true) then shows
        /// whichever is selected.
        /// </summary>
        private void SetActiveGrenadeHelper(GrenadeHelperType type)
        {
            _activeGrenadeHelper = null;
            foreach (var item in _grenadeHelpers)
            {
                var isActive = item.Key == type;
                item.Value.SetActive(isActive && type != GrenadeHelperType.Grenade);

                if (isActive)
                    _activeGrenadeHelper = item.Value;
            }
        }

        /// <summary>
        /// Turning on centres the virtual cursor, places the helper on terrain there with its
        /// collider briefly off, announces the aim point, and leaves the collider on for the next
        /// press test. Turning off hides and forgets the helper, so a new aiming event is needed to
        /// aim again.
        /// </summary>
        public void ChangeGrenadeHelper(bool isActive)
        {
            _isActive = isActive;

            if (_activeGrenadeHelper != null)
            {
                _activeGrenadeHelper.gameObject.SetActive(isActive);

                if (isActive)
                {
                    // A 1920x1080 screen gives (960, 540).
                    _screenPosition = 0.5f * new Vector2(Screen.width, Screen.height);
                    SetColliderEnabled(false);
                    _activeGrenadeHelper.transform.position = GetTarget(_screenPosition, _activeGrenadeHelper.transform.position);
                    CommandsStreams.Main.OnNext("playerAimingManager.aimAtTarget", _activeGrenadeHelper.transform.position);
                    SetColliderEnabled(true);
                }
            }

            if (!isActive)
                _activeGrenadeHelper = null;
        }

        private void SetColliderEnabled(bool value)
        {
            if (_activeGrenadeHelper == null)
            {
                return;
            }

            var collider = _activeGrenadeHelper.GetComponent<Collider>();

            if (collider != null)
            {
                collider.enabled = value;
            }
        }

        /// <summary>
        /// With no helper selected, follows data.IsActive. Otherwise it reacts only when the
        /// consumable matches the current helper: Grenade with the grenade helper, and PsiPower
        /// with the whirlpool. A PsiPower change therefore leaves a psi ball helper alone.
        /// </summary>
        public void ChangeGrenadeHelper(ConsumableData data)
        {
            if(_activeGrenadeHelper == null)
                ChangeGrenadeHelper(data.IsActive);
            else
            {
                var helperType = _grenadeHelpers.FindKey(type => _activeGrenadeHelper == type);
                var consumablePair = new Dictionary<ConsumableType, GrenadeHelperType>
                {
                    { ConsumableType.Grenade, GrenadeHelperType.Grenade }, 
                    { ConsumableType.PsiPower, GrenadeHelperType.PsiWhirlpool }
                };
                
                if(consumablePair.Any(pair => pair.Key == data.Type && pair.Value == helperType))
                    ChangeGrenadeHelper(data.IsActive);
            }
        }
    }
}
