/*
 * Enlarges a bullet's visual as the camera's view lines up with the flight path. On the first
 * Update after enabling, it records the camera-to-object direction. Each frame, it compares how
 * closely the current and recorded directions align with Bullet.Direction, and scales the original
 * local scale between _minScale and _maxScale.
 */
using UnityEngine;

namespace GamePlay
{
    public partial class BulletMagnifier : MonoBehaviour
    {
        private Vector3 _localScale;
        private Vector3 _startForward;

        [SerializeField]
        private float _minScale = 1f;

        [SerializeField]
        private float _maxScale = 2f;

        private Camera _camera;
        private Bullet _bullet;

        private bool _isNotInit = true;

        private Camera MainCamera
        {
            get { return _camera ?? (_camera = Camera.main); }
        }
        public void Awake()
        {
            _localScale = transform.localScale;

            // Without a Bullet on this object or a parent, the component disables itself.
            _bullet = GetComponent<Bullet>() ?? GetComponentInParent<Bullet>();

            if (_bullet == null)
            {
                enabled = false;
            }
        }

        void OnDisable()
        {
            _isNotInit = true;
        }

        public void Update()
        {
            if (MainCamera == null || _bullet == null) return;

            var currentForward = (transform.position - MainCamera.transform.position).normalized;

            if (_isNotInit)
            {
                _startForward = currentForward;
                _isNotInit = false;
            }

            var dotOne = Mathf.Abs(Vector3.Dot(currentForward, _bullet.Direction));
            var dotTwo = Mathf.Abs(Vector3.Dot(_startForward, _bullet.Direction));

            // Example: dotTwo 0.2 and dotOne 0.6 give t = 0.4 / 0.8 = 0.5, so the default scale
            // range yields 1.5.
            var t = Mathf.Max(dotOne - dotTwo, 0f) / (1 - dotTwo);

            transform.localScale = _localScale * Mathf.Lerp(_minScale, _maxScale, t);
        }
    }
}
