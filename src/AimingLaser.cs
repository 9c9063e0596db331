/*
 * Draws a two-point line from a fire bone's current position to a target position.
 */
using UnityEngine;

public class AimingLaser : MonoBehaviour {
    public void Init(Transform getFireBone, Vector3 targetPosition) {
        _mainLine.SetPosition(0, getFireBone.position);
        _mainLine.SetPosition(1, targetPosition);
    }

    [SerializeField]
    private LineRenderer _mainLine;
}
