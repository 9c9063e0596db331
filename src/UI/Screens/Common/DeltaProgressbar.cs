/*
 * Draws a horizontal bar with a value segment and a "diff" segment, showing a move from a current
 * fraction to a next one. The diff segment is coloured by the direction of the move.
 * DeltaProgressbarWithLabel is a serializable pair that turns absolute values into fractions of a
 * maximum and updates a DeltaValue label beside the bar. Start and OnEnable both redraw the stored
 * fractions at the end of the frame, so the widths are recomputed against the laid-out background.
 */
using System.Collections;
using Assets.Scripts.Common;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.Screens.Common
{
    public class DeltaProgressbar : MonoBehaviour
    {
        [SerializeField] private RectTransform _background;
        [SerializeField] private Image _value;
        [SerializeField] private Image _diff;

        [SerializeField] private float _minProgressWidth;
        [SerializeField] private Color _positiveDiffColor = new Color(0.435f, 0.659f, 0.043f);
        [SerializeField] private Color _negativeDiffColor = new Color(0.62f, 0.153f, 0.137f);

        private float _currentValue;
        private float _nextValue;

        private void OnValidate()
        {
            // Keeps the inspector value non-negative, because it is added to every visible bar
            // width.
            _minProgressWidth = Mathf.Max(0, _minProgressWidth);
        }

        private void Start()
        {
            StartCoroutine(DelayedUpdateValue());
        }

        private void OnEnable()
        {
            StartCoroutine(DelayedUpdateValue());
        }

        public void SetValue(float value, float nextValue)
        {
            _currentValue = Mathf.Clamp01(value);
            _nextValue = Mathf.Clamp01(nextValue);

            // The span above the minimum width. With a background of 200 and a minimum of 10 it is
            // 190, so value 0.5 gives 105 and next 0.8 gives 162.
            float width = Mathf.Max(0, _background.rect.width - _minProgressWidth);

            float worldValueWidth = _minProgressWidth + width * _currentValue;
            float worldDiffWidth = _minProgressWidth + width * _nextValue;

            // Equal values take the negative branch, but then both widths are the same.
            if (_nextValue > _currentValue)
            {
                _diff.color = _positiveDiffColor;
            }
            else
            {
                _diff.color = _negativeDiffColor;
                // On a drop, the value bar shows the lower next value and the diff bar reaches the
                // old value. Current 0.8 and next 0.5 give a value bar of 105 and a diff bar of
                // 162 in the negative colour.
                Utils.Swap(ref worldDiffWidth, ref worldValueWidth);
            }

            SetupBar(_value.rectTransform, worldValueWidth);
            SetupBar(_diff.rectTransform, worldDiffWidth);
        }

        private IEnumerator DelayedUpdateValue()
        {
            yield return new WaitForEndOfFrame();
            SetValue(_currentValue, _nextValue);
        }

        private void SetupBar(RectTransform bar, float width)
        {
            // A bar is hidden only when its width is about zero, which can happen only when
            // _minProgressWidth is 0 and its fraction is 0.
            bar.gameObject.SetActive(width > Mathf.Epsilon);
            // Both bars start at x 0 and differ only in width.
            bar.SetAnchoredPositionX(0);
            bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }
    }

    [System.Serializable]
    public class DeltaProgressbarWithLabel
    {
        [SerializeField] private DeltaProgressbar _deltaProgressbar;
        [SerializeField] private DeltaValue _deltaLabel;
        [SerializeField] private bool _canShowNegativeDelta;

        [SerializeField]
        [FormerlySerializedAs("_backgroundBarZeroColor")]
        private Color _zeroColor = Color.red;
        [FormerlySerializedAs("_backgroundBarZeroColor")] [SerializeField] private Color _zeroLabelColor = Color.red;
        [SerializeField]
        [FormerlySerializedAs("_backgroundBarDefaultColor")]
        private Color _defaultColor = Color.green;

        public void SetValue(float prevValue, float newValue, float maxValue)
        {
            // When negative deltas are not allowed, a drop is shown as no change at the new value.
            if (!_canShowNegativeDelta && prevValue > newValue)
            {
                prevValue = newValue;
            }

            Image image = _deltaProgressbar.GetComponent<Image>();
            // True when the new value itself is about zero, not the difference.
            var isZeroDelta = Mathf.Approximately(newValue, 0);
            image.color = isZeroDelta ? _zeroColor : _defaultColor;

            // Fractions of maxValue; previous 30, new 45 and max 60 become 0.5 and 0.75.
            _deltaProgressbar.SetValue(prevValue / maxValue, newValue / maxValue);
            _deltaLabel.UpdateView(prevValue, newValue);

            // Set after UpdateView, so the zero colour overrides whatever colour the label update
            // chose.
            if (isZeroDelta)
            {
                _deltaLabel.SetMainLabelColor(_zeroLabelColor);
            }
        }
    }
}
