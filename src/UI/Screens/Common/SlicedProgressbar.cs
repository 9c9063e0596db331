/*
 * Draws a horizontal bar with a value segment and a diff segment sized from fractions of the
 * background width and arranged by a LayoutGroup. ShowValueAnimation moves the value segment from
 * the current fraction to a target along _curve, commits the target values, then fades the diff
 * segment in along _diffFadeCurve. Only one animation runs at a time, and disabling the component
 * during one jumps straight to its end state. Awake and Start both reapply the stored values.
 */
using System.Collections;
using Assets.Scripts.Common;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.Screens.Common
{
    public class SlicedProgressbar : MonoBehaviour
    {
        [SerializeField] private RectTransform _background;
        [SerializeField] private RectTransform _diff;
        [SerializeField] private RectTransform _value;
        [FormerlySerializedAs("layoutGroup")] [SerializeField] private LayoutGroup _layoutGroup;
        [SerializeField] private AnimationCurve _curve;
        [SerializeField] private AnimationCurve _diffFadeCurve;
        [SerializeField] private Animator _animator;

        private float _currentValue;
        private float _nextValue;

        private bool _animationStarted;
        private float _animationTimeline;
        private float _capacityFromMaximum;
        private float _nextCapacityFromMaximum;

        public void SetValue(float value, float nextValue)
        {
            _currentValue = value;
            _nextValue = nextValue;
            ShowValueWithDiff(value, nextValue);
        }

        private void ShowValueWithDiff(float value, float nextValue)
        {
            float total = _background.rect.width;
            float progress = total * value;
            // With a width of 200, value 0.3 and next 0.5, the value segment is 60 and the diff
            // segment is 40.
            float diff = total * (nextValue - value);
            _diff.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, diff);
            _value.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, progress);
            // Runs the layout group's horizontal pass at once, so the children are placed for the
            // new widths in this frame.
            _layoutGroup.SetLayoutHorizontal();
        }

        public float GetValue()
        {
            return _currentValue;
        }

        private void Start()
        {
            SetValue(_currentValue, _nextValue);
        }

        private void OnDisable()
        {
            // Finishing here commits the target values and clears the flag; otherwise a later
            // ShowValueAnimation would be ignored.
            if (_animationStarted)
            {
                ForceFinishAnimation();
            }
        }

        private void ForceFinishAnimation()
        {
            // Uses the target stored when the animation began.
            SetValue(_capacityFromMaximum, _nextCapacityFromMaximum);
            CanvasGroup diffCanvasGroup = _diff.GetComponent<CanvasGroup>();
            diffCanvasGroup.alpha = 1f;
            // Rebind returns the animator to its default state, undoing the "OnUpdate" trigger.
            _animator.Rebind();
            _animationStarted = false;
        }

        private void Awake()
        {
            StartCoroutine(Utils.CreateEnumerator(() => { SetValue(_currentValue, _nextValue); }));
        }


        public void ShowValueAnimation(float capacityFromMaximum, float nextCapacityFromMaximum)
        {
            StartCoroutine(ShowAnimation(capacityFromMaximum, nextCapacityFromMaximum));
        }

        private IEnumerator ShowAnimation(float capacityFromMaximum, float nextCapacityFromMaximum)
        {
            if (_animationStarted)
            {
                // A call made while an animation runs is dropped, not queued.
                yield break;
            }

            _nextCapacityFromMaximum = nextCapacityFromMaximum;
            _capacityFromMaximum = capacityFromMaximum;

            _animationStarted = true;
            _animationTimeline = 0;

            _animator.SetTrigger("OnUpdate");
            // The offset is taken once. _currentValue stays unchanged during the loop, so current
            // 0.2 and target 0.6 give an offset of 0.4, and a curve output of 0.5 draws the value
            // at 0.4.
            float valueDiff = capacityFromMaximum - _currentValue;

            while (_animationTimeline < _curve.GetDuration())
            {
                yield return new WaitForEndOfFrame();

                _animationTimeline += GameTime.DeltaTime;

                float progress = _curve.Evaluate(Mathf.Repeat(_animationTimeline, _curve.GetDuration()));
                // The diff segment keeps ending at the old next value while the value segment
                // moves.
                ShowValueWithDiff(_currentValue + valueDiff * progress, _nextValue);
            }

            // Commits the target, then hides the diff segment so it can fade back in along the
            // fade curve.
            SetValue(capacityFromMaximum, nextCapacityFromMaximum);
            _animationTimeline = 0;
            CanvasGroup diffCanvasGroup = _diff.GetComponent<CanvasGroup>();
            diffCanvasGroup.alpha = 0f;

            while (_animationTimeline < _diffFadeCurve.GetDuration())
            {
                yield return new WaitForEndOfFrame();

                _animationTimeline += GameTime.DeltaTime;
                diffCanvasGroup.alpha =
                    _diffFadeCurve.Evaluate(Mathf.Repeat(_animationTimeline, _diffFadeCurve.GetDuration()));
            }

            // Ends fully opaque, whatever the curve's last sample was.
            diffCanvasGroup.alpha = 1f;

            _animationStarted = false;
        }

        public void SetIsMaxed(bool value)
        {
            if (_animator != null)
            {
                _animator.SetBool("isMaxed", value);
            }
        }
    }
}
