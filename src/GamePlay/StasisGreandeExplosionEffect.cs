/*
 * Plays a stasis-grenade effect by scrubbing its child particle systems along two animation
 * curves: one to show the effect and, after the stasis time, one to hide it, with a sound as
 * hiding begins. Show resets the particles and sets the FxCacheObserver wait time to cover the
 * whole sequence, then starts the ShowEffect coroutine.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay.Audio;
using ServerSide.Time;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay
{
    public class StasisGreandeExplosionEffect : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve _showingCurve;
        [SerializeField]
        private AnimationCurve _hiddingCurve;
        [SerializeField]
        private AudioSource _hiddingSound;

        private AudioSource _hiddingSoundInstance;
        private ParticleSystem[] _effects;

        /// <summary>
        /// It does no matter some effects will be different for different clients, it is cosmetic.
        /// </summary>
        private static uint _effectRandomSeed;

        private void Awake()
        {
            _effects = GetComponentsInChildren<ParticleSystem>();
            _hiddingSound.InstantiateTo(out _hiddingSoundInstance, gameObject);
        }

        private float GetMaxEffectDuration()
        {
            var max = _effects.Max(effect => effect.main.duration);
            return max;
        }

        private static IEnumerator ControllEffectTimesByCurve(ParticleSystem[] effects, AnimationCurve curve, float maxEffectDuration)
        {
            var currentTime = 0f;
            var duration = Utils.GetDuration(curve);
            // Each step restarts every system with the shared seed and simulates it up to the
            // curve value times the longest duration, so the curve sets the playback position
            // directly and may move it back as well as forward; reusing the seed keeps the
            // restarted particles the same between steps.
            while (currentTime < duration)
            {
                currentTime += GameTime.DeltaTime;
                var scalar = curve.Evaluate(currentTime);
                var effectTime = scalar * maxEffectDuration;

                foreach (var effect in effects)
                {
                    effect.randomSeed = _effectRandomSeed;
                    effect.Simulate(effectTime, true, true, false);
                }

                // Steps are paced by fixed updates but advance by GameTime.DeltaTime.
                yield return new WaitForFixedUpdate();
            }
        }

        public void Show(float stasisDuration)
        {
            var effectCache = GetComponent<FxCacheObserver>();
            if (effectCache != null)
            {
                effectCache.WaitTime = stasisDuration + Utils.GetDuration(_hiddingCurve);
            }

            foreach (var effect in _effects)
            {
                var main = effect.main;
                main.simulationSpeed = 1f;
                effect.Stop();
            }

            StartCoroutine(ShowEffect(stasisDuration));
        }

        private IEnumerator ShowEffect(float stasisDuration)
        {
            _effectRandomSeed = (uint)Random.Range(0, int.MaxValue);
            var maxEffectDuration = GetMaxEffectDuration();
            var showingTime = Utils.GetDuration(_showingCurve);
            // Example: a stasis of 5 s and a 1 s showing curve leave 4 s of waiting before hiding;
            // when the showing curve is as long or longer, hiding starts at once.
            var waitBeforeHideTime = stasisDuration - showingTime;

            yield return StartCoroutine(ControllEffectTimesByCurve(_effects, _showingCurve, maxEffectDuration));

            if (waitBeforeHideTime > 0f)
            {
                yield return new WaitForSeconds(waitBeforeHideTime);
            }
            // The sound is detached and placed at the effect's position so it no longer follows
            // this object.
            _hiddingSoundInstance.gameObject.transform.parent = null;
            _hiddingSoundInstance.gameObject.transform.position = transform.position;
            _hiddingSoundInstance.PlayRestricted();

            yield return StartCoroutine(ControllEffectTimesByCurve(_effects, _hiddingCurve, maxEffectDuration));
        }
    }
}
