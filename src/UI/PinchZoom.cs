/*
 * Zooms a camera by changing its field of view with pinch gestures, using the same elastic band
 * and inertia scheme as the scale handler but in the opposite direction. The pinch factor
 * multiplies the start field of view, so factors above 1 widen it. When not pinching, Update
 * springs the field of view back inside the thresholds or lets leftover velocity coast and decay.
 */
using System;
using ServerSide.Time;
using UnityEngine;

namespace UI
{
    public class PinchZoom : PinchBase
    {
        [SerializeField]
        private Camera _camera;

        [SerializeField, Range(0.1f, 179.9f)]
        private float _minFov = 30f;
        
        [SerializeField, Range(0.1f, 179.9f)]
        private float _maxFov = 60f;

        [SerializeField, Range(0f, 179.9f)]
        private float _elasticFovThreshold = 1f;

        private float MinFovThreshold => _minFov + _elasticFovThreshold;
        
        private float MaxFovThreshold => _maxFov - _elasticFovThreshold;

        private float _initialFov;

        private float _velocity;

        private void OnValidate()
        {
            // If min exceeds max, both become the old max and the elastic band is clamped to 0.
            _minFov = Mathf.Min(_minFov, _maxFov);
            _maxFov = Mathf.Max(_minFov, _maxFov);
            _elasticFovThreshold = Mathf.Clamp(_elasticFovThreshold, 0f, _maxFov - _minFov);
        }

        private void Update()
        {
            if (!IsPinching)
            {
                float fov = _camera.fieldOfView;
                if (fov < MinFovThreshold || fov > MaxFovThreshold)
                {
                    if (!Mathf.Approximately(_velocity, 0f))
                    {
                        _velocity *= 0.1f;
                    }

                    // The spring aims at the nearest threshold, not the hard limit, so a released
                    // zoom settles just inside the band.
                    float targetFov = fov < MinFovThreshold ? MinFovThreshold : MaxFovThreshold;

                    // Elastic fov effect
                    _camera.fieldOfView = Mathf.SmoothDamp(fov, targetFov, ref _velocity, 0.1f);
                }
                else if (Mathf.Abs(_velocity) > 0.01f)
                {
                    _velocity *= Mathf.Pow(_decelerationRate, GameTime.DeltaTime);

                    // DO NOT USE Time.deltaTime

                    _camera.fieldOfView = Mathf.Clamp(_camera.fieldOfView + _velocity * GameTime.DeltaTime, _minFov, _maxFov);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _velocity = 0f;
        }

        protected override void OnPinchStart()
        {
            base.OnPinchStart();

            _initialFov = _camera.fieldOfView;
        }

        protected override void OnPinchUpdate(float pinchFactor)
        {
            base.OnPinchUpdate(pinchFactor);
            
            // For example, start 45 with factor 1.2 aims at 54, clamped to 30..60 with the default
            // limits.
            float targetFovMoveDelta = Mathf.Clamp(_initialFov * pinchFactor, _minFov, _maxFov) - _camera.fieldOfView;

            targetFovMoveDelta *= _pinchFactor;

            // Simple FOV elastic effect
            if (_camera.fieldOfView > _minFov && _camera.fieldOfView < MinFovThreshold && pinchFactor <= 1.0f)
            {
                // Near the minimum and still narrowing, the step is scaled by the depth left in
                // the band: at 30.5 with limit 30 and band 1, it is halved.
                targetFovMoveDelta *= (_camera.fieldOfView - _minFov) / _elasticFovThreshold;
            }
            else if (_camera.fieldOfView < _maxFov && _camera.fieldOfView > MaxFovThreshold && pinchFactor >= 1.0f)
            {
                targetFovMoveDelta *= (_maxFov - _camera.fieldOfView) / _elasticFovThreshold;
            }

            float fov = _camera.fieldOfView + targetFovMoveDelta;
            // The smoothed step is kept as velocity so Update can continue the motion after
            // release.
            _velocity = Mathf.Lerp(_velocity, targetFovMoveDelta, GameTime.DeltaTime * 10);
            _camera.fieldOfView = fov;
        }
    }
}
