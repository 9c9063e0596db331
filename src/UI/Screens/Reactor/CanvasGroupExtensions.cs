/*
 * Coroutine that fades a CanvasGroup's alpha from its current value to a target over a duration.
 * It adds the fixed unscaled step to the elapsed time once per frame, so time scale does not slow
 * it.
 */
using System.Collections;
using UnityEngine;

namespace UI.Screens.Reactor
{
    public static class CanvasGroupExtensions
    {
        public static IEnumerator LerpAlpha(this CanvasGroup canvasGroup, float targetAlpha, float duration)
        {
            float currentTime = 0;
            var startAlpha = canvasGroup.alpha;
            while (currentTime <= duration)
            {
                currentTime += Time.fixedUnscaledDeltaTime;
                canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, currentTime / duration);
                yield return null;
            }
            canvasGroup.alpha = targetAlpha;
        }
    }
}
