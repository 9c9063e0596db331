/*
 * Maps a progress value onto a ProgressBar through piecewise-linear segments. Initialize pairs
 * each logical value with a visual position, and SetProgress interpolates between the points
 * around the value. Initialize must run before SetProgress.
 */
using System.Linq;
using UnityEngine;

namespace UI.Screens.Common
{
    public class IntervalProgressBar : MonoBehaviour
    {
        [SerializeField] private ProgressBar _progressBar;

        private ProgressPoint[] _progressPoints;

        public class ProgressPoint
        {
            public float VisualValue;
            public float Value;
        }

        public float GetTotalSize()
        {
            return _progressBar.GetTotalSize();
        }

        public void Initialize(float[] visualValues, float[] progressValues)
        {
            // The arrays are read in parallel, so progressValues needs at least as many entries as
            // visualValues. The searches below expect the points sorted by ascending Value.
            _progressPoints = new ProgressPoint[visualValues.Length];

            for (int i = 0; i < visualValues.Length; i++)
            {
                _progressPoints[i] = new ProgressPoint { Value = progressValues[i], VisualValue = visualValues[i] };
            }
        }

        public void SetProgress(float value)
        {
            // With points (0.5 → 0.3) and (1 → 1), a value of 0.75 falls between them at t 0.5 and
            // draws at 0.65. Below the first point the left end becomes (0, 0); above the last
            // point the right end becomes (1, 1).
            ProgressPoint leftOrCurrent = _progressPoints.LastOrDefault(point => point.Value <= value);
            ProgressPoint rightOrCurrent = _progressPoints.FirstOrDefault(point => point.Value >= value);

            float leftOrCurrentValue = leftOrCurrent == null ? 0f : leftOrCurrent.Value;
            float rightOrCurrentValue = rightOrCurrent == null ? 1f : rightOrCurrent.Value;

            float leftOrCurrentVisualValue = leftOrCurrent == null ? 0f : leftOrCurrent.VisualValue;
            float rightOrCurrentVisualValue = rightOrCurrent == null ? 1f : rightOrCurrent.VisualValue;

            // On an exact point, left and right are the same point, and InverseLerp with equal
            // bounds returns 0, which yields that point's visual value.
            float lerpValue = Mathf.InverseLerp(leftOrCurrentValue, rightOrCurrentValue, value);
            float lerppedValue = Mathf.Lerp(leftOrCurrentVisualValue, rightOrCurrentVisualValue, lerpValue);

            _progressBar.SetValue(lerppedValue);
        }
    }
}
