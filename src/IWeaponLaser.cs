using UnityEngine;

/// <summary>
/// A laser a unit's weapon shows: its own aiming line, or a ray from an origin at a target for a
/// time.
/// </summary>
public interface IWeaponLaser
{
    void Init(Unit unit);

    void Init(Transform origin, Unit target, float duration);

    void SetActive(bool isActive);

    void SetFreezeState(bool freezed);
}
