/*
 * Shows a bar that empties over the length of a reload buff. It starts hidden. A start event
 * resets the elapsed time, stores the duration and shows the bar, and a stop event hides it. While
 * the bar is visible, Update shrinks the foreground from the background's inner width down to
 * zero.
 */
using ServerSide.Time;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Yarx;

public class ReloadBuffBar : MonoBehaviour
{
    public Image Bg;
    public Image Fg;

    private CompositeDisposable _subscriptions;
    private float _fgMaxWidth;
    private float _timer;
    private float _buffDuration;

    private void Start()
    {
        _subscriptions = new CompositeDisposable();
        // The subscriptions outlive the deactivation at the end of Start, so a start event can
        // show the bar again.
        _subscriptions.Add(CommandsStreams.Main.Subscribe<float>("Connector.reloadBuffStart", OnReloadBuffStart));
        _subscriptions.Add(CommandsStreams.Main.Subscribe("Connector.reloadBuffStop", OnReloadBuffStop));

        if (Bg != null && Bg.sprite != null)
        {
            // The inner width is the background width minus its sprite's left and right borders:
            // 200 minus 10 and 10 gives 180. Without a background sprite it stays 0.
            _fgMaxWidth = ((RectTransform)Bg.transform).sizeDelta.x - Bg.sprite.border.x - Bg.sprite.border.z;
        }

        gameObject.SetActive(false);
    }

    private void OnReloadBuffStop()
    {
        gameObject.SetActive(false);
    }

    private void OnReloadBuffStart(float duration)
    {
        _timer = 0f;
        _buffDuration = duration;
        gameObject.SetActive(true);
    }

    private void OnDestroy()
    {
        _subscriptions.Dispose();
    }

    private void Update()
    {
        // With a duration of 4 and 1 second elapsed, progress is 0.25 and the width is 180 × 0.75
        // = 135. At full progress the bar stays at width 0 until the stop event hides it.
        _timer += GameTime.DeltaTime;
        var progress = Mathf.Clamp01(_timer / _buffDuration);
        var s = Fg.rectTransform.sizeDelta;
        s.x = _fgMaxWidth * (1f - progress);
        Fg.rectTransform.sizeDelta = s;
    }
}
