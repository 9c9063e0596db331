/*
 * Drives one grenade from throw to removal. Init or OnSpawnOnClient sets the properties and calls
 * StartFlight. Update then moves the grenade along the arc each frame, waits Duration after
 * landing and calls Explode. For a real grenade, Explode publishes the first hit and then either
 * starts the damage-over-time phase or calls Finish. Only real grenades talk to the server stream;
 * fake and client-side grenades skip all hits and just go away at the end. Frames are timed by
 * ServerSide.Time.GameTime.DeltaTime.
 */
using Network;
using UnityEngine;
using PlayerType = Network.Client.Player.PlayerType;

namespace GamePlay
{
    /// <summary>
    /// A thrown grenade or missile. It flies from Origin to Target in an arc for the flight time,
    /// lies there for Duration and explodes: the hit goes to the game and its players through
    /// "Grenade.Explosion". With a long damage it then keeps hurting the area every damage period
    /// for DamageDuration. Fake grenades are views: they fly and explode but deal no damage.
    /// </summary>
    public class Grenade : AbstractSpawnable<GrenadeInitData>
    {
        public enum TypeE
        {
            None,
            Grenade,
            Missile
        }

        public const string EVENT_EXPLOSION = "Grenade.Explosion";
        public const string EVENT_INITED = "Grenade.Inited";
        public const string EVENT_EXPLODED = "Grenade.Exploded";
        public const string EVENT_DOT_STARTED = "Grenade.DotStarted";
        public const string EVENT_ENDED = "Grenade.Ended";
        public const string EVENT_SPAWN_OBJECT = "Grenade.spawnObject";
        public const string EVENT_UNSPAWN_OBJECT = "Grenade.unspawnObject";

        /// <summary>
        /// Flight time when the throw does not give one.
        /// </summary>
        [SerializeField]
        private float _defaultFlightDuration = 1f;

        [SerializeField]
        private GameObject _trail;

        public int Id { get; set; }
        public string PlayerId { get; set; }
        public PlayerType PlayerType { get; set; }
        public Groups Group { get; set; }
        public TypeE Type { get; set; }
        public Vector3 Origin { get; set; }
        public Vector3 Target { get; set; }
        public float Height { get; set; }
        public float Radius { get; set; }
        public float CriticalRadius { get; set; }

        /// <summary>
        /// Time the grenade lies on the ground before it explodes.
        /// </summary>
        public float Duration { get; set; }

        /// <summary>
        /// Height over the target at which it explodes.
        /// </summary>
        public float Altitude { get; set; }

        public float DamageDuration { get; set; }
        public bool IsNeedSync { get; set; }
        /// <summary>
        /// True for fake grenades and for grenades whose direct and long damage are both zero or
        /// less.
        /// </summary>
        public bool IsNotDangerous { get; private set; }

        /// <summary>
        /// Null on client-side grenades; Explode checks it, so CreateHit, which reads it, only runs
        /// when it is set.
        /// </summary>
        private GrenadeData _data;
        private bool _isFake;
        private bool _isFlying;
        private float _flightDuration;
        private float _maxHeight;
        private float _flightTime;
        /// <summary>
        /// Counts time spent on the ground after landing; Explode fires once it reaches Duration.
        /// </summary>
        private float _timer;
        /// <summary>
        /// Remaining damage-over-time; Update runs the long damage phase only while this is above
        /// zero and the grenade is no longer flying.
        /// </summary>
        private float _dotTimeLeft;
        /// <summary>
        /// Counts down to the next periodic hit.
        /// </summary>
        private float _dotPeriodTimer;

        public void Init(Vector3 origin, Vector3 target, string playerId, PlayerType playerType, Groups group, GrenadeData data, TypeE type, bool isFake, bool isNeedSync)
        {
            _data = data;
            _isFake = isFake;

            Id = data.Id;
            PlayerId = playerId;
            PlayerType = playerType;
            Group = group;
            Type = type;
            Origin = origin;
            Target = target;
            Height = data.Height;
            Radius = data.Radius;
            CriticalRadius = data.CriticalRadius;
            Duration = data.Timer;
            DamageDuration = data.DamageDuration;
            IsNeedSync = isNeedSync;
            IsNotDangerous = isFake || (data.Damage <= 0 && data.DamageLong <= 0);

            // StartFlight places the grenade at Origin, so this call has to follow the property
            // assignments above.
            StartFlight(data.FlightDuration, data.MaxHeight);

            if (!isFake)
            {
                // Only real grenades announce themselves to the server stream, with their target
                // point and radius.
                CommandsStreams.Server.OnNext(EVENT_INITED, this, Target, Radius);
            }
            CommandsStreams.Main.OnNext(EVENT_SPAWN_OBJECT, this);
        }

        /// <summary>
        /// The client view of a grenade thrown on the server: it only flies and shows itself.
        /// </summary>
        public void InitOnClient()
        {
            _data = null;
            _isFake = true;
            IsNotDangerous = true;
            // A flight time of 0 falls back to _defaultFlightDuration, and the arc peaks at the
            // synced Height.
            StartFlight(0, Height);
            CommandsStreams.Main.OnNext(EVENT_SPAWN_OBJECT, this);
        }

        private void StartFlight(float flightDuration, float maxHeight)
        {
            // UpdateFlight divides by this value, so a time of zero or less is replaced by the
            // serialized default.
            _flightDuration = flightDuration > 0 ? flightDuration : _defaultFlightDuration;
            _maxHeight = maxHeight;
            _flightTime = 0;
            // All timers restart, so calling Init again on the same object begins a new throw.
            _timer = 0;
            _dotTimeLeft = 0;
            _isFlying = true;
            transform.position = Origin;
            FreezeTrail(false);
        }

        private void Update()
        {
            if (_isFlying)
            {
                UpdateFlight(ServerSide.Time.GameTime.DeltaTime);
            }
            else if (_dotTimeLeft > 0)
            {
                UpdateLongDamage(ServerSide.Time.GameTime.DeltaTime);
            }
        }

        /// <summary>
        /// The arc peaks at the middle of the flight: 4 * h * t * (1 - t) over the straight line.
        /// </summary>
        private void UpdateFlight(float deltaTime)
        {
            _flightTime += deltaTime;
            // t runs from 0 to 1 over the flight; for example, with _flightDuration 2 and 0.5 s
            // elapsed, t is 0.25.
            var t = Mathf.Clamp01(_flightTime / _flightDuration);
            // With _maxHeight 2, the lift is 4*2*0.25*0.75 = 1.5 at t 0.25 and 4*2*0.5*0.5 = 2 at
            // t 0.5. The peak therefore equals _maxHeight, and the lift is zero at both ends.
            transform.position = Vector3.Lerp(Origin, Target, t) + Vector3.up * (4f * _maxHeight * t * (1f - t));

            if (t < 1f)
            {
                return;
            }

            // The frame that completes the flight also adds its deltaTime here, so the ground wait
            // starts in that same frame.
            _timer += deltaTime;
            if (_timer >= Duration)
            {
                Explode();
            }
        }

        private void Explode()
        {
            _isFlying = false;
            // The blast point is moved to Altitude above the target, and CreateHit reads this
            // position.
            transform.position = Target + Vector3.up * Altitude;

            if (_isFake || _data == null)
            {
                Finish();
                return;
            }

            CommandsStreams.Server.OnNext(EVENT_EXPLOSION, CreateHit(_data.Damage, true));
            CommandsStreams.Server.OnNext(EVENT_EXPLODED, this);

            // Long damage needs both a positive duration and positive long damage; otherwise the
            // grenade is removed right after the first hit.
            if (DamageDuration > 0 && _data.DamageLong > 0)
            {
                _dotTimeLeft = DamageDuration;
                // The first periodic hit comes one DamagePeriod after the explosion, not at once.
                _dotPeriodTimer = _data.DamagePeriod;
                CommandsStreams.Server.OnNext(EVENT_DOT_STARTED, this);
            }
            else
            {
                Finish();
            }
        }

        private void UpdateLongDamage(float deltaTime)
        {
            _dotTimeLeft -= deltaTime;
            _dotPeriodTimer -= deltaTime;
            // At most one periodic hit is sent per frame. A frame longer than the period leaves
            // the timer negative, and the missed hits follow on later frames.
            if (_dotPeriodTimer <= 0)
            {
                // Adding the period instead of resetting the timer keeps the leftover time, so
                // ticks do not drift. A period of 0 or less falls back to 1 s. With DamagePeriod
                // 0.5 and DamageDuration 2, hits come about every 0.5 s until the duration runs
                // out.
                _dotPeriodTimer += _data.DamagePeriod > 0 ? _data.DamagePeriod : 1f;
                CommandsStreams.Server.OnNext(EVENT_EXPLOSION, CreateHit(_data.DamageLong, false));
            }

            // The end is checked after the tick, so a hit due in the final frame is still sent
            // before EVENT_ENDED.
            if (_dotTimeLeft <= 0)
            {
                CommandsStreams.Server.OnNext(EVENT_ENDED, this);
                Finish();
            }
        }

        private GrenadeHit CreateHit(int damage, bool isFirstExplosion)
        {
            // The hit is placed at the grenade's current position and carries this grenade as its
            // Context.
            var hit = new GrenadeHit(Id, transform.position, Height, Radius, CriticalRadius, _data.CriticalMultiplier,
                gameObject.layer, damage, PlayerId, Type, 0, DamageTypeCode.Explosive, _data.FriendlyFire);
            hit.WeaponId = _data.WeaponId;
            hit.IsFirstExplosion = isFirstExplosion;
            hit.Context = this;
            return hit;
        }

        /// <summary>
        /// A grenade of the game is taken off the clients; a fake one only hides.
        /// </summary>
        private void Finish()
        {
            CommandsStreams.Main.OnNext(EVENT_UNSPAWN_OBJECT, this);
            if (_isFake)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Game.UnspawnObject(gameObject.layer, this);
            }
        }

        public void ShowArea(float timeToExplosion)
        {
            // Only the ground wait changes; a grenade that has already waited that long explodes
            // on its next flight update.
            Duration = timeToExplosion;
        }

        public void ShowExplosion(Vector3 position, string effectPath, float duration)
        {
            // The grenade moves even when no effect path is given or the prefab cannot be loaded.
            transform.position = position;
            if (string.IsNullOrEmpty(effectPath))
            {
                return;
            }

            var prefab = Resources.Load<GameObject>(effectPath);
            if (prefab == null)
            {
                return;
            }

            // The effect is instantiated directly rather than taken from a pool, and Unity
            // destroys it after duration seconds. Subclasses can adjust it first in
            // OnShowExplosion.
            var effect = Instantiate(prefab, position, Quaternion.identity);
            OnShowExplosion(effect);
            Destroy(effect, duration);
        }

        protected virtual void OnShowExplosion(GameObject effect)
        {
        }

        public void FreezeTrail(bool isFreezed)
        {
            if (_trail != null)
            {
                // Freezing means hiding the trail object; a grenade without a trail ignores the
                // call.
                _trail.SetActive(!isFreezed);
            }
        }

        public override void OnSpawnOnClient(ISpawnable spawnable, SpawnData data)
        {
            var initData = data.Data as GrenadeInitData;
            // Spawn data of any other type leaves the grenade untouched.
            if (initData == null)
            {
                return;
            }

            Id = initData.Id;
            PlayerId = initData.PlayerId;
            PlayerType = initData.PlayerType;
            Group = initData.Group;
            Type = initData.Type;
            Origin = initData.Origin;
            Target = initData.Target;
            Height = initData.Height;
            Radius = initData.Radius;
            CriticalRadius = initData.CriticalRadius;
            Duration = initData.Duration;
            Altitude = initData.Altitude;
            IsNeedSync = initData.IsNeedSync;
            // All synced fields are set before InitOnClient, because its StartFlight reads Origin
            // and Height.
            InitOnClient();
        }

        public override BaseData GetCustomData()
        {
            // Spawn payload of this grenade; OnSpawnOnClient reads the same type back.
            return GrenadeInitData.Create(this);
        }
    }
}
