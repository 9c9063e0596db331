/*
 * Damaging area that exists as a spawnable. A simulating instance publishes a grenade-style
 * explosion at its position once per period. A view instance, built on clients from spawn data,
 * only displays. Init sets the parameters, shows renderers only for views or offline play, scales
 * the area to its diameter, and after Duration fires the animator's Expire trigger. The
 * animation's "WhirlpoolExpired" event comes back through the mecanim broadcast and unspawns the
 * object. GetCustomData and OnSpawnOnClient round-trip item id, duration, radius and Dps.
 */
using System.Collections;
using Assets.Scripts.Common;
using GamePlay;
using ServerSide.Time;
using UnityEngine;
using Yarx;

namespace Network.Client.PsiPower
{
    public class Whirlpool : AbstractSpawnable<WhirlpoolSpawnData>
    {
        public float Duration { get; private set; }
        public float Radius { get; private set; }
        public float Dps { get; private set; }
        public bool IsView { get; private set; }

        [SerializeField] private float _damagePeriod = 0.2f;

        private int _itemId;
        private float _madeDamageTimer;
        private float _startTime;
        private Player _player;
        private Renderer[] _renderers;

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Subscribing in OnEnable and disposing in OnDisable makes each re-enable subscribe again.
        /// </summary>
        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("MecanimEventBroadcaster.MecanimEvent", (string eventName, GameObject holder) => OnMecanimEventReceived(eventName, holder))
            };
        }

        private void OnMecanimEventReceived(string eventName, GameObject holder)
        {
            // The broadcast reaches every listener, so only this object's own expiry event counts.
            if (gameObject != holder || eventName != "WhirlpoolExpired")
            {
                return;
            }

            // Online, a view never unspawns itself; only the simulating side does.
            if (IsView && !Server.IsOffline())
            {
                return;
            }

            Game.UnspawnObject(gameObject.layer, this);
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Awake()
        {
            // Init reads these cached renderers, so Awake must run before Init.
            _renderers = GetComponentsInChildren<Renderer>();
        }

        public void Init(int itemId, Player player, float duration, float radius, float dps, bool isView)
        {
            _itemId = itemId;
            _player = player;
            IsView = isView;
            Duration = duration;
            Radius = radius;
            Dps = dps;

            _startTime = GameTime.Time;
            _madeDamageTimer = _damagePeriod;

            for (var i = 0; i < _renderers.Length; i++)
            {
                // Renderers stay hidden on the online simulating instance.
                _renderers[i].enabled = isView || Server.IsOffline();
            }

            var diameter = radius * 2;
            // The area is scaled to the diameter in x and z while y is kept, so a radius of 3
            // gives 6.
            transform.localScale = new Vector3(diameter, transform.localScale.y, diameter);
            StartCoroutine(DelayedHide(Duration));
        }

        private IEnumerator DelayedHide(float delay)
        {
            yield return new WaitForSeconds(delay);

            GetComponent<Animator>().SetTrigger("Expire");
        }

        private void FixedUpdate()
        {
            // Online views skip damage entirely.
            if (IsView && !Server.IsOffline())
            {
                return;
            }

            // Damage stops at Duration, even while the expire animation is still playing.
            var isActive = _startTime + Duration > GameTime.Time;

            if (!isActive)
            {
                return;
            }

            _madeDamageTimer -= GameTime.DeltaTime;
            if (_madeDamageTimer < 0)
            {
                MadeDamage();
                _madeDamageTimer += _damagePeriod;
            }
        }

        private void MadeDamage()
        {
            if (_player == null)
            {
                return;
            }

            var damage = Mathf.RoundToInt(_damagePeriod * Dps);
            // Damage is sent as a GrenadeHit published on the explosion event. It is centred here,
            // uses Radius, and carries the player's game layer and id, with the item id also set
            // as WeaponId.
            var grenadeHit = new GrenadeHit(
                    _itemId,
                    transform.position,
                    Radius,
                    Radius,
                    0,
                    1,
                    _player.CurrentGame.Layer,
                    damage,
                    _player.Id)
                { WeaponId = _itemId };

            CommandsStreams.Server.OnNext(GrenadeController.EVENT_EXPLOSION, grenadeHit);
        }

        public override void OnSpawnOnClient(ISpawnable spawnable, SpawnData data)
        {
            if (data.Data is WhirlpoolSpawnData whirlpoolSpawnData)
            {
                // The view is built with no player and isView true, so its renderers show and it
                // deals no damage.
                Init((int)whirlpoolSpawnData.ItemId, null, whirlpoolSpawnData.Duration, whirlpoolSpawnData.Radius, whirlpoolSpawnData.Dps, true);
            }
        }

        public override BaseData GetCustomData()
        {
            return WhirlpoolSpawnData.Create(_itemId, Duration, Radius, Dps);
        }
    }
}
