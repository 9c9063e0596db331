/*
 * Moves a lock effect from its starting local position to a point 1.5 units above the target over
 * one second. It destroys itself when an animation event named after it fires from inside its own
 * hierarchy. The animation event subscription lasts from enable to disable.
 */
using UnityEngine;

using Yarx;

public partial class TargetLockEffect : MonoBehaviour
{
    private Vector3 _position;

    public Unit Target;

    private const float Duration = 1f;
    private float _timer;
    private Camera _uiCamera;
    private CompositeDisposable _subscription;

    void OnEnable()
    {
        _subscription = new CompositeDisposable();
        _subscription.Add(CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent));
    }

    void OnDisable()
    {
        _subscription.Dispose();
    }

    private void OnMecanimEvent(string mecanimEvent, GameObject source)
    {
        var findMe = source.GetComponentInParent<TargetLockEffect>();
        // The broadcast reaches every effect, so events whose source belongs to another effect are
        // ignored.
        if (findMe != this)
        {
            return;
        }

        if (mecanimEvent.Equals("TargetLockEffect")) Destroy(gameObject);
    }

    private void Start()
    {
        _timer = Duration;
        var canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            _uiCamera = canvas.worldCamera;
        }
        _position = transform.localPosition;
    }

    private void Update()
    {
        if (_timer <= 0)
        {
            _timer = 0;
        }
        else _timer -= ServerSide.Time.GameTime.DeltaTime;

        if (_uiCamera == null)
        {
            return;
        }

        var delta = new Vector3(0f, 1.5f, 0f);
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(Camera.main, Target.transform.position + delta);
        var rect = transform.parent as RectTransform;
        Vector2 scaledPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, pos, _uiCamera, out scaledPoint);
        // The blend factor runs from 0 to 1 as the timer falls, e.g. 0.25 s left gives 0.75, and
        // the end point is recomputed each frame to follow a moving target.
        transform.localPosition = Vector3.Lerp(_position, scaledPoint, 1f - _timer / Duration);
    }
}
