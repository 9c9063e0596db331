/*
 * Static tween helper whose coroutines all run on one SimpleTweenRunner kept across scene loads.
 * TweenCore feeds a progress value from 0 to 1 to a callback each frame using Time.deltaTime. Do
 * maps that progress to a value for a setter and starts a Tween. To interpolates from the getter's
 * value at call time to a target.
 */
using System;
using System.Collections;

using UnityEngine;

namespace Common.Tweening
{
    public static class SimpleTweener
    {
        private static readonly SimpleTweenRunner _tweenRunner;

        static SimpleTweener()
        {
            var holderGameObject = new GameObject("Simple Tween Runner");
            _tweenRunner = holderGameObject.AddComponent<SimpleTweenRunner>();
            UnityEngine.Object.DontDestroyOnLoad(_tweenRunner.gameObject);
        }

        public static ITween To(Func<float> getter, Action<float> setter, float targetValue, float duration)
        {
            // The start value is read once here, so later changes to the property do not shift the
            // interpolation.
            float initialValue = getter();

            return Do(setter, value => Mathf.Lerp(initialValue, targetValue, value), duration);
        }

        public static ITween Do<T>(Action<T> setter, Func<float, T> valueUpdater, float duration)
        {
            return new Tween(_tweenRunner, TweenCore(value => setter(valueUpdater.Invoke(value)), duration)).Start();
        }

        /// <summary>
        /// For example, with a duration of 0.5 and frames of 0.2, progress goes 0, 0.4, 0.8, then
        /// the final 1. A duration of zero or less skips the loop and applies 1 at once.
        /// </summary>
        private static IEnumerator TweenCore(Action<float> onNext, float duration)
        {
            var time = 0f;

            while (time < duration)
            {
                onNext(time / duration);
                time += Time.deltaTime;
                yield return null;
            }

            onNext(1f);
        }
    }
}
