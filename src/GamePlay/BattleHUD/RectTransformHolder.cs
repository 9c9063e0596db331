using UnityEngine;

// Держит RectTransform в мировых координатах для разных масштабов очерчиваемых фигур

namespace GamePlay.BattleHUD
{
    public partial class RectTransformHolder : MonoBehaviour
    {
        private Vector3 _offset;

        [SerializeField]
        private Camera _uiCamera;

        [SerializeField]
        private Transform _root;

        public void Start()
        {
            var canvas = GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                _uiCamera = canvas.worldCamera;
            }
        }

        public void Init(Transform root, Vector3 offset)
        {
            _root = root;
            _offset = offset;
        }

        // Обновляем позицию индикаторов
        public void LateUpdate()
        {
            if (_uiCamera == null || _root == null) return;

            // Projects with Camera.main; the ui camera only converts the point into the parent's
            // local space.
            var screenPosition = Camera.main.WorldToScreenPoint(_root.position + _offset);
            // Принимаем только позиции в зоне видимости, что бы не перевернулся Canvas при проецировании за камерой
            if (screenPosition.z > 0)
            {
                var myTransform = ((RectTransform)transform);
                Vector2 localPoint;
                RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)myTransform.parent, screenPosition, _uiCamera, out localPoint);
                myTransform.localPosition = localPoint;
            }
        }
    }
}
