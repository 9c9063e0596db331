/*
 * Shakes a transform around its starting position when grenade-effect commands arrive. A command
 * with positive force starts a shake lasting DURATION and a COOLDOWN during which further commands
 * are ignored. Both values are in GameTime.DeltaTime units. Update must be called by the owner
 * every frame: it offsets the anchor by a random vector whose bound shrinks to zero, and otherwise
 * puts the anchor back.
 */
using Assets.Scripts.Common;
using ServerSide.Time;
using UnityEngine;
using Yarx;

namespace GamePlay
{
    public partial class ShakingController : System.IDisposable
    {
        private Vector3 _defaultPosition;

        public const string EVENT_GRENADE_EFFECT = "CameraShakingController.GrenadeEffect";

        private CompositeDisposable _subscriptions;

        private const float DURATION = 0.4f;
        private const float COOLDOWN = 5;

        private float _power = 0;
        private float _timer = 0;
        private float _cooldown = 0;

        private Transform _anchor;

        public ShakingController(Transform anchor)
        {
            _anchor = anchor;

            // Captured once; Update writes the anchor's position every frame, so moves made
            // elsewhere are overwritten.
            _defaultPosition = _anchor.position;

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<float>(EVENT_GRENADE_EFFECT, OnGrenadeEffect)
            };
        }
        
        public void Update()
        {
            // A zero delta, as when time is paused, also takes the reset branch, holding the timer
            // and returning the anchor to rest.
            if (_timer > 0 && GameTime.DeltaTime > float.Epsilon)
            {
                // Example: power 1 gives force 1 at the start (timer 0.4), 0.75 halfway (timer
                // 0.2) and near 0 as the timer runs out.
                var force = (1 - Mathf.Pow(1 - _timer / DURATION, 2)) * _power;

                _timer -= GameTime.DeltaTime;

                _anchor.position = _defaultPosition + new Vector3(Random.Range(-force, force), 
                    Random.Range(-force,
                force), Random.Range(-force, force));
            }
            else
            {
                _anchor.position = _defaultPosition;
            }
            
            if (_cooldown > 0)
            {
                _cooldown -= GameTime.DeltaTime;
            }
        }

        private void OnGrenadeEffect(float force)
        {
            // Commands during the cooldown, or with zero or negative force, are dropped rather
            // than queued.
            if (_cooldown <= 0 && force > 0)
            {
                _power = force;
                _timer = DURATION;
                _cooldown = COOLDOWN;
            }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
