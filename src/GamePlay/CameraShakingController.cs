/*
 * Adds a short, fading random shake to a camera rotation after a grenade event arrives on the main
 * command stream. OnGrenadeEffect arms the shake with the event's force and starts a cooldown. It
 * ignores further events until that cooldown runs out. The owner passes each frame's rotation
 * through Apply, which jitters the rotation and counts both timers down by game delta time.
 */
using System;
using ServerSide.Time;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace GamePlay
{
    public class CameraShakingController : MonoBehaviour
    {
        public const string EVENT_GRENADE_EFFECT = "CameraShakingController.GrenadeEffect";
        private CompositeDisposable _subscriptions;
        private const float DURATION = 0.4f;
        private const float COOLDOWN = 5f;
        private float _power;
        private float _timer;
        private float _cooldown;

        private void Start()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<float>(
                    EVENT_GRENADE_EFFECT,
                    new Callback<float>(OnGrenadeEffect)
                )
            };
        }

        public Quaternion Apply(Quaternion rotation)
        {
            // With a near-zero delta the rotation is left unjittered and the shake timer does not
            // advance.
            if (_timer > 0 && GameTime.DeltaTime > float.Epsilon)
            {
                // The factor 1 - (1 - t/D)^2 is 1 at the start (t = D) and 0 as t reaches 0. At
                // half time it is 1 - 0.25 = 0.75, so a force of 2 gives a range of ±1.5 degrees
                // per axis.
                var currentAmplitude = (1 - Mathf.Pow(1 - _timer / DURATION, 2)) * _power;
                _timer -= GameTime.DeltaTime;
                rotation *= Quaternion.Euler(
                    UnityEngine.Random.Range(-currentAmplitude, currentAmplitude),
                    UnityEngine.Random.Range(-currentAmplitude, currentAmplitude),
                    UnityEngine.Random.Range(-currentAmplitude, currentAmplitude)
                );
            }

            // The cooldown only counts down while Apply is being called.
            if (_cooldown > 0)
            {
                _cooldown -= GameTime.DeltaTime;
            }

            return rotation;
        }

        public void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnGrenadeEffect(float force)
        {
            // Zero or negative forces are ignored. Events that arrive during the cooldown are
            // dropped, not queued.
            if (_cooldown <= 0 && force > 0)
            {
                _power = force;
                _timer = DURATION;
                _cooldown = COOLDOWN;
            }
        }
    }
}
