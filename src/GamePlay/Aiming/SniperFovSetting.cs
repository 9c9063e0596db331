/*
 * Maps distance to a sniper field of view, from MaxSniperFov at or below MinSniperDistance down to
 * MinSniperFov at or beyond MaxSniperDistance, and eases the current value toward it each frame.
 */
using ServerData;
using UnityEngine;

namespace GamePlay.Aiming {
    public class SniperFovSetting {
        private float _distanseMin;
        private float _distanseMax;
        private float _fovMin;
        private float _fovMax;
        private float _velocity;

        public SniperFovSetting(WeaponSettings settings) {
            _distanseMin = settings.MinSniperDistance;
            _distanseMax = settings.MaxSniperDistance;
            _fovMin      = settings.MinSniperFov;
            _fovMax      = settings.MaxSniperFov;
            _velocity    = settings.SniperFovVelocity;
        }

        public float GetFov(float distance, float currentFov) {
            var value = GetTargetFov(distance);

            // Moves at most SniperFovVelocity per second, so the field of view never jumps in one
            // frame.
            return Mathf.MoveTowards(currentFov, value, Time.deltaTime * _velocity);
        }

        public float GetTargetFov(float distance) {
            // A non-positive span becomes 1, avoiding division by zero. For example, distances 10
            // to 30, fov 60 to 20 and distance 20 give u = 0.5 and a field of view of 40.
            var t     = _distanseMax - _distanseMin;
            if (t <= 0) {
                t = 1;
            }
            var u     = Mathf.Clamp(distance - _distanseMin, 0, t) / t;
            var value = Mathf.Lerp(_fovMax, _fovMin, u);

            return value;
        }
    }
}
