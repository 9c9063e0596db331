/*
 * Rotates a UI arrow to point toward a damage source for EffectDuration seconds, then deactivates
 * itself so it can be reused. The source is either a live transform, tracked relative to the main
 * camera, or a fixed world point, measured relative to the player unit; Init resets the timer and
 * alpha and must run before the arrow is shown again.
 */
using UnityEngine;

using ServerSide.Time;

public partial class DamageIndicator : MonoBehaviour
{
    private Vector3 _lastHitPoint;
    private Vector3 _position;

    public Transform DamagerTransform;
    public float EffectDuration = 1f;

    private float _timer;
    private CanvasGroup _canvasGroup;
    private Transform _indicatorPivot;

    public void Init(Transform damagerTransform, Transform indicatorPivot)
    {
        _canvasGroup = gameObject.GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 1f;
        DamagerTransform = damagerTransform;
        _timer = 0f;
        this._indicatorPivot = indicatorPivot;
    }

    /// <summary>
    /// Clearing DamagerTransform makes Update use the fixed position instead of tracking a
    /// transform.
    /// </summary>
    public void Init(Vector3 damagerPosition, Transform indicatorPivot)
    {
        DamagerTransform = null;
        _canvasGroup = gameObject.GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 1f;
        _position = damagerPosition;
        _timer = 0f;
        this._indicatorPivot = indicatorPivot;
    }

    private void Update()
    {
        // Does nothing until Init has given it a pivot.
        if (_indicatorPivot == null)
            return;

        var player = Unit.GetPlayerUnit();

        if (DamagerTransform != null)
        {
            _position = DamagerTransform.position;
            _lastHitPoint = Camera.main.transform.InverseTransformPoint(_position);
        }
        else if (player != null)
        {
            // With no player unit, the last computed direction is kept.
            _lastHitPoint = player.transform.InverseTransformPoint(_position);
        }

        _timer += GameTime.DeltaTime;

        if (_timer <= EffectDuration)
        {
            // Flattening to the horizontal plane makes the angle a yaw only.
            _lastHitPoint.y = 0f;
            var angle = Vector3.Angle(Vector3.forward, _lastHitPoint);
            // Vector3.Angle has no sign; a point to the right, (1,0,0), gives 90, turned into -90
            // so the arrow rotates clockwise toward it.
            if(_lastHitPoint.x > 0f)
            {
                angle = -angle;
            }

            transform.localRotation = Quaternion.Euler(0, 0, angle);
        }
        else
        {
            // An inactive indicator is what DamageIndicators looks for when reusing instances.
            gameObject.SetActive(false);
        }
    }
}
