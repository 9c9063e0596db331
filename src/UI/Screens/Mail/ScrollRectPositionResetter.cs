using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Mail
{
    /// <summary>
    /// Moves the ScrollRect to a fixed normalized position once, in the first LateUpdate after it
    /// is enabled or Reset is called.
    /// </summary>
    [RequireComponent(typeof (ScrollRect))]
    public class ScrollRectPositionResetter : MonoBehaviour
    {
        /// <summary>
        /// (0, 1) is the left and top of the content.
        /// </summary>
        [SerializeField] private Vector2 _normalizedPosition = Vector2.up;
        private bool _reseted;

        private void OnDisable()
        {
            _reseted = false;
        }

        public void Reset()
        {
            _reseted = false;
        }

        private void LateUpdate()
        {
            if (_reseted) return;

            var scrollRect = GetComponent<ScrollRect>();

            if (scrollRect.horizontal)
            {
                scrollRect.horizontalNormalizedPosition = _normalizedPosition.x;
            }

            if (scrollRect.vertical)
            {
                scrollRect.verticalNormalizedPosition = _normalizedPosition.y;
            }

            _reseted = true;
        }
    }
}
