/*
 * Holds a Bezier spline's math object with a table of samples (time, point, distance) and answers
 * position and direction for a parameter t by searching the table and interpolating between
 * neighbours. The public constructor fills the caller's array in place and keeps that same array,
 * so data built on a shared buffer changes when the buffer is refilled. Copy gives independent
 * samples while still sharing the math object. Lookups need samples sorted by ascending Time.
 */
using GamePlay.Bezier;
using UnityEngine;

namespace Network
{
    public class SplineMovementData
    {
        public const int SAMPLES_COUNT = 64;

        private readonly BezierSplineMath _spline;
        private SplineSample[] _samples;

        private SplineMovementData(BezierSplineMath spline)
        {
            _spline = spline;
        }

        public SplineMovementData(BezierSplineMath spline, SplineSample[] samples)
        {
            _spline = spline;
            _samples = samples;
            _spline.FillSamples(_samples);
        }

        public SplineSample[] Samples {
            get { return _samples; }
        }

        public BezierSplineMath Spline { get { return _spline; } }

        /// <summary>
        /// Copies each sample field by field into a new array, so refilling the original buffer
        /// leaves the copy unchanged.
        /// </summary>
        public SplineMovementData Copy()
        {
            var data = new SplineMovementData(_spline);
            data._samples = new SplineSample[_samples.Length];
            for (var i = 0; i < _samples.Length; i++)
            {
                SplineSample source = _samples[i];
                var sample = new SplineSample {
                    Distance = source.Distance,
                    Point = source.Point,
                    Time = source.Time
                };
                data._samples[i] = sample;
            }
            return data;
        }

        public Vector3 GetDirection(float t)
        {
            SplineSample sample1;
            SplineSample sample2;
            // canBeSame is false, so the two samples are different entries and the Time difference
            // below is taken between them.
            int index = GetSample(t, out sample1, out sample2, false);

            // since we interpolate direction between 2 samples, we use index - 1 as the start.
            if (index > 0)
                index--;
            SplineSample sample0 = _samples[index];
            Vector3 direction01 = sample1.Point - sample0.Point;
            Vector3 direction12 = sample2.Point - sample1.Point;
            // At the first sample there is no earlier one, so the incoming direction is zero and
            // the outgoing one is used instead.
            if (direction01 == Vector3.zero)
                direction01 = direction12;
            float lerp = (t - sample1.Time) / (sample2.Time - sample1.Time);
            // Blends the direction into sample1 with the direction out of it; Vector3.Lerp clamps
            // the weight to 0–1.
            Vector3 direction = Vector3.Lerp(direction01, direction12, lerp);
            return direction;
        }

        public Vector3 GetPosition(float t)
        {
            Vector3 position;
            // Outside 0–1, t is clamped to the end samples.
            if (t <= 0)
                position = _samples[0].Point;
            else if (t >= 1)
                position = _samples[_samples.Length - 1].Point;
            else
            {
                SplineSample left;
                SplineSample right;
                GetSample(t, out left, out right);
                float lerp = (t - left.Time) / (right.Time - left.Time);
                position = Vector3.Lerp(left.Point, right.Point, lerp);
            }
            return position;
        }

        public float GetLength(float moveAmount)
        {
            return _spline.GetLength(moveAmount);
        }

        public float GetLength()
        {
            return _spline.GetLength(0);
        }

        /// <summary>
        /// Binary search for the pair of neighbouring samples around t; it returns the left index.
        /// At the ends, canBeSame gives the end sample twice; otherwise it gives the end pair,
        /// which needs at least two samples. The probe is kept strictly between first and last, so
        /// each pass narrows the range: with times 0, .25, .5, .75, 1 and t 0.6, probes 2 then 3
        /// leave first 2 and last 3.
        /// </summary>
        private int GetSample(float t, out SplineSample left, out SplineSample right, bool canBeSame = true)
        {
            if (_samples[0].Time >= t)
            {
                if (canBeSame)
                    left = right = _samples[0];
                else
                {
                    left = _samples[0];
                    right = _samples[1];
                }
                return 0;
            }
            if (_samples[_samples.Length - 1].Time <= t)
            {
                if (canBeSame)
                {
                    left = right = _samples[_samples.Length - 1];
                    return _samples.Length - 1;
                }
                left = _samples[_samples.Length - 2];
                right = _samples[_samples.Length - 1];
                return _samples.Length - 2;
            }
            int first = 0, last = _samples.Length - 1;
            int index = (last - first) / 2;
            while (first < last - 1)
            {
                if (_samples[index].Time > t)
                    last = index;
                else
                    first = index;
                index = (last - first) / 2;
                if (index <= first)
                    index = first + 1;
                if (index >= last)
                    index = last - 1;
            }
            left = _samples[first];
            right = _samples[last];
            return first;
        }
    }
}
