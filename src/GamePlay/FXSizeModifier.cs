/*
 * Each frame, scales the start size of its 3D-sized particle systems by a vector blended between
 * two serialized values. The blend follows the horizontal angle between the camera-to-effect
 * direction and the effect's backward axis. Sizes are captured once in Awake, and each frame
 * multiplies those captured values, so the scaling never compounds.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ProBuilder2.Common;
using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// This class proportionally changes effect's size depending on angle 
    /// between camera direction and projection of effect's up direction onto XZ-plane.
    /// The effect is flattening when the angle is in range [0°, 90°], and is returned
    /// back to its initial forms when the angle is in range [90°, 180°].
    /// </summary>
    public partial class FxSizeModifier : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _maxAngle;
        [SerializeField]
        private Vector3 _minAngle;

        [SerializeField, Range(0.0f, 90.0f)]
        float _startThreshhold = 0;

        /// <summary>
        /// Holds only constant bounds. A curve-based start size is reduced to its constantMin and
        /// constantMax.
        /// </summary>
        struct Size
        {
            public float MinX;
            public float MaxX;

            public float MinY;
            public float MaxY;

            public float MinZ;
            public float MaxZ;
        }

        ParticleSystem[] _particleSystems;

        Transform _mainCameraTransform;
        readonly Dictionary<ParticleSystem, Size> _initialSizes = new Dictionary<ParticleSystem, Size>();

        void Awake()
        {
            _particleSystems = GetComponentsInChildren<ParticleSystem>();
            var ownParticleSystem = GetComponent<ParticleSystem>();

            if (ownParticleSystem != null)
                _particleSystems.Add(ownParticleSystem);

            foreach(var ps in _particleSystems)
            {
                _initialSizes.Add(ps, new Size { 
                    MinX = ps.main.startSizeX.constantMin, 
                    MaxX = ps.main.startSizeX.constantMax, 
                    MinY = ps.main.startSizeY.constantMin, 
                    MaxY = ps.main.startSizeY.constantMax, 
                    MinZ = ps.main.startSizeZ.constantMin,
                    MaxZ = ps.main.startSizeZ.constantMax
                });
            }
        }

        void Update()
        {
            // The main camera transform is looked up on the first frame and then reused.
            _mainCameraTransform = _mainCameraTransform ?? Camera.main.transform;
            var directionToCam = (transform.position - _mainCameraTransform.position).ChangeY(0);
            var projectionDirection = -transform.forward.ChangeY(0);
            // Both directions are flattened onto XZ. Progress is 0 whenever Vector3.Angle is 90 or
            // more and rises to 1 as it nears 0. For example, threshold 0 and Angle 30 give
            // 180-30-90 = 60, so progress is 60/90 ≈ 0.67. A threshold of 20 gives 40/70 ≈ 0.57.
            var angle = Mathf.Abs(180 - Vector3.Angle(directionToCam, projectionDirection));
            angle = Mathf.Max(angle - 90 - _startThreshhold,  0);
            var progress = angle / (90 - _startThreshhold);

            // Progress 0 yields _minAngle and progress 1 yields _maxAngle. Lerp clamps, so the
            // scale never goes past either vector.
            var scale = Vector3.Lerp(_minAngle, _maxAngle, progress);

            foreach (var ps in _particleSystems)
            {
                var main = ps.main;
                // Only systems with separate per-axis start size are scaled, because the X, Y and
                // Z curves take effect only in that mode.
                if(!main.startSize3D) {continue;}

                var originalSize = _initialSizes[ps];
                main.startSizeX = new ParticleSystem.MinMaxCurve(originalSize.MinX*scale.x, originalSize.MaxX*scale.x);
                main.startSizeY = new ParticleSystem.MinMaxCurve(originalSize.MinY*scale.y, originalSize.MaxY*scale.y);
                main.startSizeZ = new ParticleSystem.MinMaxCurve(originalSize.MinZ*scale.z, originalSize.MaxZ*scale.z);
            }
        }
    }
}
