// Stand-in for the ScrollRectTweener script (Unity UI Extensions): eases its ScrollRect to a normalized position over time.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectTweener : MonoBehaviour
{
    private ScrollRect _scrollRect;

    private void Awake()
    {
        _scrollRect = GetComponent<ScrollRect>();
    }

    public void ScrollVertical(float normalizedY, float duration)
    {
        Scroll(new Vector2(_scrollRect.horizontalNormalizedPosition, normalizedY), duration);
    }

    public void Scroll(Vector2 normalizedPosition, float duration)
    {
        StopAllCoroutines();
        StartCoroutine(DoMove(_scrollRect.normalizedPosition, normalizedPosition, duration));
    }

    private IEnumerator DoMove(Vector2 startPosition, Vector2 targetPosition, float duration)
    {
        float time = 0f;
        while (time < duration)
        {
            time += Time.deltaTime;
            float eased = Mathf.Sin(Mathf.Min(time / duration, 1f) * (Mathf.PI / 2f));
            _scrollRect.normalizedPosition = startPosition + (targetPosition - startPosition) * eased;
            yield return null;
        }
        _scrollRect.normalizedPosition = targetPosition;
    }
}
