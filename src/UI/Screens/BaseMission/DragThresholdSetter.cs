/*
 * While enabled, sets the current event system's drag threshold to a fraction of the screen width,
 * and restores the value captured in Awake when disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Screens.BaseMission
{
    public class DragThresholdSetter : MonoBehaviour
    {
        private EventSystem _eventSystem;
        private int _defaultDragThreshold;

        [Range(0f, 1f)] [SerializeField] private float _dragThresholdOnEnable = 0.1f;

        private void Awake()
        {
            // The event system is cached once; if none exists at Awake, enabling and disabling
            // change nothing.
            _eventSystem = EventSystem.current;
            if (_eventSystem != null)
            {
                _defaultDragThreshold = _eventSystem.pixelDragThreshold;
            }
        }

        private void OnEnable()
        {
            if (_eventSystem != null)
            {
                // Width fraction in pixels, truncated: 0.1 on a 1080-pixel-wide screen gives 108.
                _eventSystem.pixelDragThreshold = (int) (_dragThresholdOnEnable * Screen.width);
            }
        }

        private void OnDisable()
        {
            if (_eventSystem != null)
            {
                _eventSystem.pixelDragThreshold = _defaultDragThreshold;
            }
        }
    }
}
