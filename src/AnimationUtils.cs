/*
 * Fades a CanvasGroup's alpha toward 0 or 1 over several frames. SetActive picks Hide or Show, and
 * both run LerpAlpha starting from the group's current alpha. When run by StartCoroutine, yielding
 * the inner enumerator waits for it to finish.
 */
using System;
using System.Collections;
using UI.Screens.Common;
using UnityEngine;

public static class AnimationUtils
{
	public static IEnumerator SetActive(this CanvasGroup group, bool isActive, float duration, Action onReachedTarget = null)
	{
		if (isActive)
			yield return group.Show(duration, onReachedTarget);
		else
			yield return group.Hide(duration, onReachedTarget);
	}

	public static IEnumerator Hide(this CanvasGroup group, float duration, Action onReachedTarget)
	{
		yield return group.LerpAlpha(group.alpha, 0f, duration, onReachedTarget);
	}

	public static IEnumerator Show(this CanvasGroup group, float duration, Action onReachedTarget)
	{
		yield return group.LerpAlpha(group.alpha, 1f, duration, onReachedTarget);
	}

	public static IEnumerator LerpAlpha(this CanvasGroup group, float start, float target, float duration, Action onReachedTarget)
	{
		group.alpha = start;
		var currentTime = 0f;
		// Each frame adds deltaTime and lerps by elapsed/duration. A zero or negative duration
		// skips the loop entirely.
		while(currentTime < duration)
		{
			currentTime += Time.deltaTime;
			group.alpha = Mathf.Lerp(start, target, currentTime / duration);
			yield return null;
		}
		// This assignment sets the exact target even when the loop never ran. The callback is
		// invoked only after it.
		group.alpha = target;
		onReachedTarget.SafeInvoke();
	}
}
