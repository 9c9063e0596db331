/*
 * Draws the sniper's laser line from the owner's aiming bone along its aim, clipped to the first
 * hit within 100 units. After the timed Init, the aim point sweeps by an offset from the Pitch and
 * Yaw curves for the given duration and then settles on the straight aim; the owner comes from the
 * other Init.
 */
using ServerSide.Time;
using UnityEngine;

public class SniperLaser : MonoBehaviour, IWeaponLaser
{
    public const string EVENT_SNIPER_DANGER_START = "sniperLaser.sniperDangerStart";
    public const string EVENT_SNIPER_DANGER_STOP = "sniperLaser.sniperDangerStop";

    public float Amplitude = 1f;
    public AnimationCurve Pitch;
    public AnimationCurve Yaw;

    [SerializeField]
    private LineRenderer _mainLine;
    [SerializeField]
    private LineRenderer[] _additionalLasers;

    private float _timer;
    private float _duration;
    private float _rotation;
    private bool _isFreezed;

    private Unit _owner;

    public void Init(Unit unit)
    {
        _owner = unit;
    }

    public void Init(Transform origin, Unit target, float duration)
    {
        _timer = 0f;
        _duration = duration;
        // A random half turn around the aim axis mirrors the sweep offset for some shots.
        _rotation = Random.value > 0.5f ? 0f : 180f;

        Update();
    }

    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
    }

    public void SetFreezeState(bool freezed)
    {
        _isFreezed = freezed;
    }

    private void Update()
    {
        if (_owner == null || _isFreezed || _mainLine == null)
        {
            return;
        }

        var origin = _owner.GetAimingBonePosition();
        var direction = _owner.AimingController.LastRotation * Vector3.forward;
        var target = origin + 100 * direction;

        // With a duration of 0 the sweep is skipped and the line points straight.
        if (_timer < _duration)
        {
            UpdateTimer();

            var t = Mathf.Clamp01(_timer / _duration);
            // The offset is built in aim space, Pitch driving the local x and Yaw the local y,
            // then turned into world space and rotated by _rotation about the aim; e.g. Amplitude
            // 1 and a Pitch value of 0.3 moves the point 0.3 units to one side at 100 units out.
            var offset = new Vector3(
                Amplitude * Pitch.Evaluate(t),
                Amplitude * Yaw.Evaluate(t),
                0f);

            offset = Quaternion.LookRotation(direction) * offset;
            offset = Quaternion.AngleAxis(_rotation, direction) * offset;
            target += offset;
            direction = (target - origin).normalized;
        }

        var ray = new Ray(origin, direction);
        var hit = new RaycastHit();
        if (Physics.Raycast(ray, out hit, 100f))
        {
            target = hit.point;
        }

        _mainLine.SetPosition(0, origin);
        _mainLine.SetPosition(1, target);

        if (_additionalLasers != null)
        {
            foreach (var laser in _additionalLasers)
            {
                if (laser != null)
                {
                    laser.positionCount = 2;
                    laser.SetPosition(0, origin);
                    laser.SetPosition(1, target);
                }
            }
        }
    }

    private void UpdateTimer()
    {
        _timer += GameTime.DeltaTime;
    }
}
