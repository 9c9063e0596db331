/*
 * Scales a target transform uniformly with pinch gestures, with an elastic band near the scale
 * limits and inertia after release. While pinching, OnPinchUpdate moves the scale toward the start
 * scale divided by the pinch factor and records a velocity. When not pinching, Update either
 * springs the scale back inside the thresholds or lets the velocity coast and decay. After each
 * pinch step, any VerticalPan under the target has its vertical position clamped to bounds that
 * widen with zoom.
 */
using GamePlay;
using ServerSide.Time;
using UnityEngine;

namespace UI
{
    public class PinchScale : PinchBase
    {
        public Transform TargetTransform;

        [SerializeField] private float _minScale;
        
        [SerializeField] private float _maxScale = 2f;

        [SerializeField] private float _elasticScaleThreshold = 0.1f;

        /// <summary>
        /// MinScale and MaxScale equal the inner thresholds; for example, limits 0.5..2 with
        /// threshold 0.1 give 0.6..1.9.
        /// </summary>
        public float MinScale => _minScale + _elasticScaleThreshold;

        public float MaxScale => _maxScale - _elasticScaleThreshold;

        public float CurrentScale
        {
            get { return TargetTransform.localScale.x; }
            set
            {
                TargetTransform.localScale = new Vector3(value, value, value);
            }
        }
        
        private float MinScaleThreshold => _minScale + _elasticScaleThreshold;

        private float MaxScaleThreshold => _maxScale - _elasticScaleThreshold;

        private float _initialScale;

        private float _velocity;

        private void OnValidate()
        {
            // Keeps min no higher than max and the elastic band no wider than the span; for
            // example, min 3 with max 2 becomes 2.
            _minScale = Mathf.Clamp(_minScale, 0f, _maxScale);
            _maxScale = Mathf.Max(_minScale, _maxScale);
            _elasticScaleThreshold = Mathf.Clamp(_elasticScaleThreshold, 0f, _maxScale - _minScale);
        }

        private void Update()
        {
            if (!IsPinching)
            {
                var scale = CurrentScale;
                if (scale < MinScaleThreshold || scale > MaxScaleThreshold)
                {
                    // Leftover pinch velocity is cut to a tenth each frame so it cannot fight the
                    // spring.
                    if (!Mathf.Approximately(_velocity, 0f))
                    {
                        _velocity *= 0.1f;
                    }

                    float targetFov = scale < MinScaleThreshold ? MinScaleThreshold : MaxScaleThreshold;

                    var newScale = Mathf.SmoothDamp(scale, targetFov, ref _velocity, 0.1f);
                    CurrentScale = newScale;
                }
                else if (Mathf.Abs(_velocity) > 0.01f)
                {
                    // Velocity decays by the deceleration rate per second: at 0.135 it keeps 13.5%
                    // after one second. Coasting stops once speed is at most 0.01, and the result
                    // stays within the hard limits.
                    _velocity *= Mathf.Pow(_decelerationRate, GameTime.DeltaTime);

                    var orthographicSize = Mathf.Clamp(scale + _velocity * GameTime.DeltaTime, _minScale, _maxScale);
                    CurrentScale = orthographicSize;
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            _velocity = 0.0f;
            CurrentScale = 1.0f;
        }

        protected override void OnPinchStart()
        {
            base.OnPinchStart();

            _initialScale = CurrentScale;
        }

        public void Reset()
        {
            CurrentScale = 1.0f;
        }
        
        protected override void OnPinchUpdate(float pinchFactor)
        {
            base.OnPinchUpdate(pinchFactor);
            
            var scale = CurrentScale;
            
            // Larger pinch factors shrink the target: from start scale 1, a factor of 2 aims at
            // 0.5, clamped to the hard limits.
            var targetPinchMoveDelta = Mathf.Clamp(_initialScale * (1.0f / pinchFactor), _minScale, _maxScale) - scale;

            targetPinchMoveDelta *= _pinchFactor;

            // Simple scale elastic effect
            if (scale > _minScale && scale < MinScaleThreshold && pinchFactor >= 1.0f)
            {
                // Inside the band and still shrinking, the step is scaled by the depth left. For
                // example, scale 0.55 with limit 0.5 and band 0.1 halves it. With a zero band this
                // branch cannot be entered, so it never divides by zero.
                targetPinchMoveDelta *= (scale - _minScale) / _elasticScaleThreshold;
            }
            else if (scale < _maxScale && scale > MaxScaleThreshold && pinchFactor <= 1.0f)
            {
                targetPinchMoveDelta *= (_maxScale - scale) / _elasticScaleThreshold;
            }

            var orthoSize = scale + targetPinchMoveDelta;
            
            // Velocity is kept as a smoothed step size, so after release Update continues the
            // motion in the same direction.
            _velocity = Mathf.Lerp(_velocity, targetPinchMoveDelta, GameTime.DeltaTime * 10);
            CurrentScale = orthoSize;
            
            
            // Вычислим максимальное и минимальное значение вертикального смещения
            var verticalPan = TargetTransform.GetComponentInChildren<VerticalPan>();
            if (verticalPan == null)
                return;
            
            var verticalPanRestrictor = verticalPan.GetComponentInChildren<VerticalPanRestrictor>();
            if (verticalPanRestrictor == null || verticalPan.PanObject == null)
                return;

            // Percent runs from 0 at MinScale to 1 at MaxScale. Mathf.Lerp clamps it, so below
            // MinScale both bounds collapse to the default y and the pan is pinned there.
            var percent = (CurrentScale - MinScale) / (MaxScale - MinScale);
            
            var minDefaultVertPan = Mathf.Lerp(verticalPan.DefaultPosition.y, verticalPanRestrictor.YMin, percent);
            var maxDefaultVertPan = Mathf.Lerp(verticalPan.DefaultPosition.y, verticalPanRestrictor.YMax, percent);

            var position = verticalPan.PanObject.localPosition;
            position.y = Mathf.Clamp(position.y, minDefaultVertPan, maxDefaultVertPan);
            verticalPan.PanObject.localPosition = position;
        }
    }
}
