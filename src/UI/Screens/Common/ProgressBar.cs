/*
 * Shows a fraction along one axis of a background rect. By default it resizes the value rect; with
 * _changePosition it moves the value rect to the matching offset instead, like a marker. The
 * background size is read on every call, so the bar follows layout changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Common
{
    public class ProgressBar : MonoBehaviour
    {
        [SerializeField] private RectTransform _background;
        [SerializeField] private RectTransform _value;
        [SerializeField] private RectTransform.Axis _axis = RectTransform.Axis.Horizontal;
        [SerializeField] private bool _changePosition;

        public float GetTotalSize()
        {
            return _axis == RectTransform.Axis.Horizontal ? _background.rect.width : _background.rect.height;
        }

        public virtual void SetValue(float value)
        {
            float total = _axis == RectTransform.Axis.Horizontal ? _background.rect.width : _background.rect.height;
            // Clamping keeps the result inside the background; on a vertical bar 300 high, 0.4
            // gives 120.
            float progress = total * Mathf.Clamp01(value);

            if (_changePosition)
            {
                SetNewPosition(progress);
            }
            else
            {
                _value.SetSizeWithCurrentAnchors(_axis, progress);
            }
        }

        private void SetNewPosition(float progress)
        {
            // Only the chosen axis changes, and the other coordinate keeps its current value.
            Vector2 anchor = _value.anchoredPosition;
            if (_axis == RectTransform.Axis.Horizontal)
            {
                anchor.x = progress;
            }
            else
            {
                anchor.y = progress;
            }

            _value.anchoredPosition = anchor;
        }
    }
}
