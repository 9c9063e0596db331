/*
 * Extension methods that start a coroutine on the given behaviour to move or rotate its transform
 * over a time span. Each loop advances with GameTime.DeltaTime, waits for the end of the frame,
 * and stops once the accumulated time reaches the span; a span of zero or less does nothing. The
 * coroutines belong to the behaviour, so disabling it stops the motion.
 */
using ServerSide.Time;
using System.Collections;
using UnityEngine;

namespace UIExtension.Mono
{
    public static class MoveExtension
    {
        public static void MoveLocalPositionBy(this MonoBehaviour mono, Vector3 vec, float time)
        {
            mono.StartCoroutine(MoveLocalPositionByCoroutine(mono, vec, time));
        }

        /// <summary>
        /// Each step moves by the remaining vector times the elapsed fraction, then shrinks the
        /// remainder; with a vector of 10, a span of 1 and steps of 0.25, moves are 2.5, 3.75,
        /// 2.8125 and 0.9375, totalling 10 when the last step lands exactly on the span.
        /// </summary>
        private static IEnumerator MoveLocalPositionByCoroutine(Component mono, Vector3 vec, float time)
        {
            float animationTime = 0;

            // Start animation here.
            while (animationTime < time)
            {
                animationTime += GameTime.DeltaTime;
                var offset = vec * animationTime / time;

                // Works for any Transform, including a RectTransform.
                var rectTransform = mono.transform;
                rectTransform.localPosition = rectTransform.localPosition + offset;

                vec = vec - offset;

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// The vector is a world-space target position, not an offset.
        /// </summary>
        public static void MoveTo(this MonoBehaviour mono, Vector3 vec, float time)
        {
            mono.StartCoroutine(MoveByCoroutine(mono, vec, time));
        }

        private static IEnumerator MoveByCoroutine(Component mono, Vector3 vec, float time)
        {
            float animationTime = 0;
            // Measured once, so each step allows distance times frame time over span; a distance
            // of 6 over 2 seconds moves 1.5 units for a 0.5 second frame.
            var distance = Vector3.Distance(mono.transform.position, vec);

            // Start animation here.
            while (animationTime < time)
            {
                var deltaTime = GameTime.DeltaTime;
                animationTime += deltaTime;
                // The allowed step is proportional to this frame's time, and MoveTowards never passes the
                // target.
                mono.transform.position = Vector3.MoveTowards(mono.transform.position, vec, distance * deltaTime / time);
                yield return new WaitForEndOfFrame();
            }
        }

        public static void RotateTo(this MonoBehaviour mono, Quaternion quaternion, float time)
        {
            mono.StartCoroutine(RotateToCoroutine(mono, quaternion, time));
        }

        private static IEnumerator RotateToCoroutine(Component mono, Quaternion quaternion, float time)
        {
            float animationTime = 0;
            // The start rotation is captured once; Quaternion.Lerp clamps its factor to 1, so a
            // last step past the span lands exactly on the target.
            var startQuaternion = mono.transform.rotation;

            // Start animation here.
            while (animationTime < time)
            {
                animationTime += GameTime.DeltaTime;
                var offset = animationTime / time;

                mono.transform.rotation = Quaternion.Lerp(startQuaternion, quaternion, offset);

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
