/*
 * Keeps a HUD lock marker over the unit whose Id it holds, and drives the Animator's Percent float
 * to show lock progress. Start takes the UI camera from the parent canvas. Each LateUpdate
 * projects the unit's HP bar bone, or else its transform, through the main camera into the parent
 * rect. The marker hides itself once the unit is dead.
 */
using UnityEngine;

namespace GamePlay.BattleHUD.TargetLock
{
    public class LockerView : MonoBehaviour
    {
        private Camera _uiCamera;
        private Animator _animator;

        public string Id { get; set; }

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void Start()
        {
            var canvas = GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                _uiCamera = canvas.worldCamera;
            }
        }

        public void UpdateProgress(float value)
        {
            _animator.SetFloat("Percent", value);
        }

        private void LateUpdate()
        {
            if (_uiCamera == null || Camera.main == null || Id == string.Empty)
            {
                return;
            }

            Unit unit = Unit.GetUnit(Id);
            if (unit != null && !unit.IsAlive)
            {
                gameObject.SetActive(false);
                return;
            }
            if (unit != null)
            {
                Transform pivot = unit.HpBarBone ?? unit.transform;
                var screenPos = Camera.main.WorldToScreenPoint(pivot.position);
                // Only points in front of the camera (positive z) move the marker; when the unit
                // is behind the camera, the marker keeps its last position.
                if (screenPos.z > 0)
                {
                    RectTransform rectTransform = transform as RectTransform;
                    Vector2 localPos;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(
                        rectTransform.parent as RectTransform, screenPos, _uiCamera, out localPos);
                    rectTransform.localPosition = localPos;
                }
            }
        }
    }
}
