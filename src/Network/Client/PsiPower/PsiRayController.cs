/*
 * Drives a unit's psi beam. On the server, a start event carries the owner, ray properties and a
 * damage multiplier. That event arms a timed state, and FixedUpdate then ticks it, damaging
 * players and destructibles along the unit's target ray once per period. On clients, ShowRay turns
 * on a visual ray sized to the radius, and a coroutine hides it after the duration. Init must run
 * first: it caches the owner unit and subscribes to the start event. When no network server is
 * active, Init also creates the hidden visual ray that ShowRay, HideRay and UpdateRayEndPosition
 * use.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using Network.AI;
using static ServerData.Item.Psi;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;
using Yarx.Subjects;
using Object = UnityEngine.Object;

namespace Network.Client.PsiPower
{
    public class PsiRayController : MonoBehaviour
    {
        /// <summary>
        /// The mechanic publishes the start event on the server stream. The two client events go
        /// out on the main stream only when the local player's own ray is shown or hidden.
        /// </summary>
        public const string EVENT_START_RAY = "PsiRayController.StartRay";
        public const string EVENT_CLIENT_STOP_RAY = "PsiRayController.ClientStopRay";
        public const string EVENT_CLIENT_START_RAY = "PsiRayController.ClientStartRay";

        [SerializeField] private WeaponRay _weaponRayPrefab;

        /// <summary>
        /// Seconds between damage ticks. Each tick deals the rounded product of this period and
        /// Dps, so a period of 0.2 with Dps 50 deals 10 per tick.
        /// </summary>
        [SerializeField] private float _damagePeriod = 0.2f;

        private int _itemId;
        private string _ownerId;
        private Unit _ownerUnit;

        private WeaponRay _weaponRay;

        private float _madeDamageTimer;

        private float _startTime;

        private Player _rayOwner;

        private bool _isActive;

        private Unit _selfUnit;

        public float Radius { get; private set; }
        public float Dps { get; private set; }
        public float Duration { get; private set; }

        /// <summary>
        /// Looks up the local player's unit on first access and caches it for later calls.
        /// </summary>
        private Unit SelfUnit => _selfUnit ?? (_selfUnit = Unit.GetPlayerUnit());

        private CompositeDisposable _subscriptions = new CompositeDisposable();

        public void Init(string playerId)
        {
            _ownerUnit = GetComponent<Unit>();

            // Every controller receives every start event, so StartRay has to filter by owner id.
            _subscriptions.Add(CommandsStreams.Server.Subscribe<int, Player, PsiPropertiesRay, float>(EVENT_START_RAY, StartRay));
            _ownerId = playerId;

            if (!NetworkServer.active)
            {
                // The visual ray exists only when no server is active. ShowRay returns early on
                // the server, and UpdateRayEndPosition checks for a server before touching it.
                _weaponRay = Instantiate(_weaponRayPrefab, transform);
                _weaponRay.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void StartRay(int itemId, Player rayOwner, PsiPropertiesRay properties, float damageModificator)
        {
            // Start events meant for other players are ignored here.
            if (rayOwner == null || rayOwner.Id != _ownerId)
            {
                return;
            }

            _itemId = itemId;
            _rayOwner = rayOwner;
            Duration = (float)properties.Duration.TotalSeconds;
            Radius = properties.Radius;
            Dps = properties.Dps * damageModificator;

            _startTime = GameTime.Time;
            // Setting the timer to a full period means the first damage tick comes one period
            // after the start, not at once.
            _madeDamageTimer = _damagePeriod;
            _isActive = true;

            var unit = rayOwner.CurrentUnit;
            unit.IsSpecialEffectActive = true;
            var netId = unit.GetSpawnNetId();
            // Clients receive the spawn net id, duration and radius so they can show the ray.
            rayOwner.CurrentGame.Broadcast((short)UnitCommands.ShowPsiRay, UnitShowPsiRayData.Create(netId, Duration, Radius));
        }

        private void FixedUpdate()
        {
            // This flag is true when no network client is active. Both the special-effect flag and
            // damage ticking depend on it.
            var isClient = !NetworkClient.active;

            if (_rayOwner != null && _rayOwner.CurrentUnit != null)
            {
                // The flag is rewritten on every physics step. It follows the active state while
                // isClient holds and is set false otherwise.
                _rayOwner.CurrentUnit.IsSpecialEffectActive = isClient && _isActive;
            }

            if (!isClient || !_isActive)
            {
                return;
            }

            // The ray expires by time: with a start at 10 s and Duration 3, it stays active while
            // time is below 13.
            _isActive = _startTime + Duration > GameTime.Time;

            if (!_isActive)
            {
                return;
            }

            // At most one tick happens per step, and the overshoot is carried. For example, a
            // timer of 0.2 that drops to -0.01 fires a tick and becomes 0.19.
            _madeDamageTimer -= GameTime.DeltaTime;
            if (_madeDamageTimer < 0)
            {
                MadeDamage();
                _madeDamageTimer += _damagePeriod;
            }
        }

        private void MadeDamage()
        {
            if (_rayOwner == null)
            {
                return;
            }

            var damage = Mathf.RoundToInt(_damagePeriod * Dps);
            // The blank-shot cheat zeroes damage, but the hit queries and the end-position update
            // still run.
            if(_rayOwner.CheatsController.IsBlankShot)
            {
                damage = 0;
            }

            // Players and destructibles are queried separately with the same ray and radius.
            var playersAffectedByRay = PlayerSensor.GetAffectedByRay(_ownerUnit.TargetRay, Radius, _rayOwner, _rayOwner.CurrentGame.Players);
            DamageUtils.MadeDamage(playersAffectedByRay, _rayOwner, _itemId, damage, DamageTypeCode.PsiPower, false);

            var destructiblesAffectedByRay = PlayerSensor.GetAffectedByRay(_ownerUnit.TargetRay, Radius, _rayOwner, _rayOwner.CurrentGame.World.Destructibles);
            DamageUtils.MadeDamage(destructiblesAffectedByRay, _rayOwner, _itemId, damage, DamageTypeCode.PsiPower, _rayOwner.CurrentGame);

            // The end point is a fixed 40 units along the target ray, not a hit point. It is
            // pushed into unit state on every tick.
            var endRayPosition = GetEndRayPosition();
            UpdateRayEndPosition(endRayPosition);
        }

        public void ShowRay(float duration, float radius)
        {
            if (NetworkServer.active)
            {
                return;
            }

            // The effect flag, the client start event and hiding the current weapon apply only
            // when this ray belongs to the local player.
            if (SelfUnit.Id == _ownerUnit.Id)
            {
                SelfUnit.IsSpecialEffectActive = true;
                CommandsStreams.Main.OnNext(EVENT_CLIENT_START_RAY);

                if (SelfUnit.CurrentWeapon != null)
                {
                    SelfUnit.CurrentWeapon.SetActive(false);
                }
            }

            Radius = radius;

            _weaponRay.SetActive(true);
            // The effect is scaled to the diameter in x and y, so a radius of 0.5 gives a scale of
            // 1.
            float diameter = Radius * 2;
            var endRayPosition = GetEndRayPosition();
            _weaponRay.Fx.gameObject.transform.localScale = new Vector3(diameter, diameter, 1);
            _weaponRay.Init(_ownerUnit, 40);
            _weaponRay.ForceSetPosition(endRayPosition);

            // The ray is hidden after duration seconds of Unity scaled time, not GameTime.
            StartCoroutine(HideRay(duration));
        }

        private Vector3 GetEndRayPosition()
        {
            // This length matches the 40 passed to the visual ray's Init in ShowRay.
            var maxDistance = 40f;
            return _ownerUnit.TargetRay.origin + _ownerUnit.TargetRay.direction * maxDistance;
        }

        public IEnumerator HideRay(float delay)
        {
            yield return new WaitForSeconds(delay);

            HideRay();

            if (SelfUnit.Id == _ownerUnit.Id)
            {
                SelfUnit.IsSpecialEffectActive = false;
                CommandsStreams.Main.OnNext(EVENT_CLIENT_STOP_RAY);

            }
        }

        public void HideRay()
        {
            if (_weaponRay != null)
            {
                _weaponRay.SetActive(false);
            }

            // Re-enables the local player's current weapon, which ShowRay disabled for the owner's
            // own ray.
            if (SelfUnit.CurrentWeapon != null)
            {
                SelfUnit.CurrentWeapon.SetActive(true);
            }
        }

        public void UpdateRayEndPosition(Vector3 endRayPosition)
        {
            // Unit state is updated on both sides. Only a non-server instance moves the visual
            // ray.
            _ownerUnit.State.PsiRayPosition.UpdateValue(endRayPosition);
            if (!NetworkServer.active)
            {
                _weaponRay.UpdateEndPosition(endRayPosition);
            }
        }
    }
}
