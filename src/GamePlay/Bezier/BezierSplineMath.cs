/*
 * Stores a piecewise cubic Bézier spline as local-space control points and evaluates it in world
 * space through `transform`. Points run anchor, handle, handle, anchor, so curve k uses indices 3k
 * to 3k+3. There is one mode per anchor, and neighbouring anchors share a point. The editing
 * methods move points and then call EnforceMode to keep the handles around an anchor aligned or
 * mirrored. When Loop is set, they also keep the first and last anchor identical. Evaluation maps
 * a global t in [0,1] onto one curve, optionally reweighted by curve length once
 * RebuildCurvesWeight has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay.Bezier
{
    [Serializable]
    public partial class BezierSplineMath
    {
        public BezierSplineMath()
        {
        }

        [Serializable]
        public partial class Spline
        {
            /// <summary>
            /// Control points in local space; length is 3·curves+1, with anchors at multiples of 3.
            /// </summary>
            public Vector3[] Points;
            /// <summary>
            /// One entry per anchor, so Modes.Length equals CurveCount + 1; a point's mode is
            /// Modes[(index + 1) / 3].
            /// </summary>
            public BezierControlPointMode[] Modes;
            /// <summary>
            /// When true, the last anchor mirrors the first and EnforceMode wraps handle indices
            /// around the ends.
            /// </summary>
            public bool Loop;

            /// <summary>
            /// Defaults to a single straight curve along x with two Aligned anchors.
            /// </summary>
            public Spline()
            {
                Points = new[] {
                    new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f),
                    new Vector3(3f, 0f, 0f), new Vector3(4f, 0f, 0f)
                };
                Modes = new[] { BezierControlPointMode.Aligned, BezierControlPointMode.Aligned };
            }
        }
        
        /// <summary>
        /// Converts stored local points to world space in GetPoint, GetVelocity and AddSection, so
        /// it must be assigned before any of them is called.
        /// </summary>
        public Transform transform;
        [SerializeField]
        public Spline _spline = new Spline();
        [SerializeField]
        public float _step = 0.01f;

        /// <summary>
        /// Bounds applied by the Step setter only; Init assigns the step unclamped.
        /// </summary>
        private const float MIN_STEP = 0.01f;
        private const float MAX_STEP = 0.49f;
        /// <summary>
        /// Per-curve share of total control-polygon length, summing to 1; null until
        /// RebuildCurvesWeight, and while null, time is used unweighted.
        /// </summary>
        private float[] _curvesWeight;

        public Spline SplineData { get => _spline; set => _spline = value; }

        public int ControlPointCount => _spline.Points.Length;

        /// <summary>
        /// Example: 7 points give (7-1)/3 = 2 curves.
        /// </summary>
        public int CurveCount => (_spline.Points.Length - 1) / 3;

        public float Step { 
            get { return _step; }
            set { 
                _step = value; 
                // Out-of-range values are clamped, e.g. 0.8 becomes 0.49 and 0 becomes 0.01.
                _step = Mathf.Clamp(_step,MIN_STEP,MAX_STEP);
            } 
        }

        /// <summary>
        /// Copies the arrays through lists, so later edits here do not change the source spline's
        /// arrays.
        /// </summary>
        public void Init(Spline spline,float step)
        {
            _step = step;
            var points = new List<Vector3>(spline.Points);
            var modes = new List<BezierControlPointMode>(spline.Modes);
            _spline = new Spline {
                Points = points.ToArray(),
                Modes = modes.ToArray(),
                Loop = spline.Loop
            };
        }

        /// <summary>
        /// The clone shares the same transform but gets its own point and mode arrays; it starts
        /// without curve weights.
        /// </summary>
        public BezierSplineMath BuildClone()
        {
            var instance = new BezierSplineMath();
            instance.transform = transform;
            instance.Init(_spline,_step);
            return instance;
        }

        internal void SetLoop(bool value)
        {
            SplineData.Loop = value;
            if (value)
            {
                _spline.Modes[_spline.Modes.Length - 1] = _spline.Modes[0];
                // Moving anchor 0 onto itself has a zero delta, so this only snaps the last anchor
                // onto the first and re-enforces the mode at the seam.
                SetControlPoint(0, _spline.Points[0]);
            }
        }

        /// <summary>
        /// Moving an anchor drags both of its handles by the same delta so the shape around it
        /// keeps its form; a handle is simply set. The mode is enforced afterwards in either case.
        /// </summary>
        public void SetControlPoint(int index, Vector3 point)
        {
            if(index % 3 == 0)
            {
                Vector3 delta = point - _spline.Points[index];
                // In a loop, the first and last anchors are one point, so each drags the handles
                // on both sides of the seam.
                if (_spline.Loop)
                {
                    if (index == 0)
                    {
                        _spline.Points[1] += delta;
                        _spline.Points[_spline.Points.Length - 2] += delta;
                        _spline.Points[_spline.Points.Length - 1] = point;
                    }
                    else if (index == _spline.Points.Length - 1)
                    {
                        _spline.Points[0] = point;
                        _spline.Points[1] += delta;
                        _spline.Points[index - 1] += delta;
                    }
                    else
                    {
                        _spline.Points[index - 1] += delta;
                        _spline.Points[index + 1] += delta;
                    }
                }
                else
                {
                    // An open spline's end anchors have only one handle, hence the bounds checks.
                    if (index > 0)
                    {
                        _spline.Points[index - 1] += delta;
                    }
                    if (index + 1 < _spline.Points.Length)
                    {
                        _spline.Points[index + 1] += delta;
                    }
                }
            }
            _spline.Points[index] = point;
            EnforceMode(index);
        }

        /// <summary>
        /// Sets the point without dragging handles or enforcing the mode.
        /// </summary>
        public void UpdateControlPoint(int index, Vector3 point)
        {
            _spline.Points[index] = point;
        }

        /// <summary>
        /// Rebuilds the handle opposite the one just edited, around their shared anchor. Mirrored
        /// makes it the exact reflection; Aligned keeps its own length but the reflected direction.
        /// Example: anchor (0,0,0), fixed handle (-1,0,0), other handle at (0,2,0) gives (2,0,0)
        /// when Aligned and (1,0,0) when Mirrored.
        /// </summary>
        private void EnforceMode(int index)
        {
            // Handles 3k-1 and 3k+1 both map to anchor k, e.g. index 2 and index 4 both give 1.
            var modeIndex = (index + 1) / 3;
            var mode = _spline.Modes[modeIndex];
            // Free anchors are left alone, as are the two end anchors of an open spline, which
            // have only one handle.
            if (mode == BezierControlPointMode.Free || !_spline.Loop && (modeIndex == 0 || modeIndex == _spline.Modes.Length - 1))
            {
                return;
            }

            var middleIndex = modeIndex * 3;
            int fixedIndex, enforcedIndex;
            // Editing the anchor or its incoming handle keeps the incoming side fixed and adjusts
            // the outgoing one; editing the outgoing handle reverses the roles.
            if (index <= middleIndex)
            {
                fixedIndex = middleIndex - 1;
                if (fixedIndex < 0)
                {
                    // Index -1 wraps to the handle before the last anchor, which in a loop sits at
                    // the same anchor.
                    fixedIndex = _spline.Points.Length - 2;
                }
                enforcedIndex = middleIndex + 1;
                if (enforcedIndex >= _spline.Points.Length)
                {
                    // Past the end wraps to the handle after anchor 0.
                    enforcedIndex = 1;
                }
            }
            else
            {
                fixedIndex = middleIndex + 1;
                if (fixedIndex >= _spline.Points.Length)
                {
                    fixedIndex = 1;
                }
                enforcedIndex = middleIndex - 1;
                if (enforcedIndex < 0)
                {
                    enforcedIndex = _spline.Points.Length - 2;
                }
            }

            var middle = _spline.Points[middleIndex];
            var enforcedTangent = middle - _spline.Points[fixedIndex];
            if (mode == BezierControlPointMode.Aligned)
            {
                enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, _spline.Points[enforcedIndex]);
            }
            _spline.Points[enforcedIndex] = middle + enforcedTangent;
        }

        /// <summary>
        /// In a loop, the first and last anchors share one mode, so setting either copies it to the
        /// other.
        /// </summary>
        internal void SetControlPointMode(int index, BezierControlPointMode mode)
        {
            int modeIndex = (index + 1) / 3;
            _spline.Modes[modeIndex] = mode;
            if (_spline.Loop)
            {
                if (modeIndex == 0)
                {
                    _spline.Modes[_spline.Modes.Length - 1] = mode;
                }
                else if (modeIndex == _spline.Modes.Length - 1)
                {
                    _spline.Modes[0] = mode;
                }
            }
            EnforceMode(index);
        }

        /// <summary>
        /// Appends a curve whose new points step +1 in x from the old last anchor, then re-enforces
        /// the mode at that anchor, now an interior one.
        /// </summary>
        internal void AddCurveAtEnd()
        {
            var point = _spline.Points[_spline.Points.Length - 1];
            Array.Resize<Vector3>(ref _spline.Points,_spline.Points.Length + 3);
            // `point` is a local copy, so each increment shifts only the next new point.
            point.x++;
            _spline.Points[_spline.Points.Length - 3] = point;
            point.x++;
            _spline.Points[_spline.Points.Length - 2] = point;
            point.x++;
            _spline.Points[_spline.Points.Length - 1] = point;
            Array.Resize(ref _spline.Modes,_spline.Modes.Length + 1);
            _spline.Modes[_spline.Modes.Length - 1] = _spline.Modes[_spline.Modes.Length - 2];
            EnforceMode(_spline.Points.Length - 4);
            // For a loop, the new end is pulled back onto anchor 0 and the seam is re-enforced.
            if (_spline.Loop)
            {
                _spline.Points[_spline.Points.Length - 1] = _spline.Points[0];
                _spline.Modes[_spline.Modes.Length - 1] = _spline.Modes[0];
                EnforceMode(0);
            }
        }

        /// <summary>
        /// Prepends three points placed at +1, +2 and +3 in x from the old first anchor, with the
        /// new first mode copied from the old first one.
        /// </summary>
        internal void AddCurveAtStart()
        {
            var point = _spline.Points[0];
            Array.Resize<Vector3>(ref _spline.Points, _spline.Points.Length + 3);
            // Shifts the old points up by three places to free indices 0 to 2.
            Array.Copy(_spline.Points, 0, _spline.Points, 3, _spline.Points.Length - 3);
            point.x++;
            _spline.Points[0] = point;
            point.x++;
            _spline.Points[1] = point;
            point.x++;
            _spline.Points[2] = point;
            Array.Resize(ref _spline.Modes,_spline.Modes.Length + 1);
            // Shifts the modes up by one place so the old first mode moves to index 1.
            Array.Copy(_spline.Modes, 0, _spline.Modes, 1, _spline.Modes.Length - 1);
            _spline.Modes[0] = _spline.Modes[1];
            EnforceMode(_spline.Points.Length - 4);
            if (_spline.Loop)
            {
                _spline.Points[_spline.Points.Length - 1] = _spline.Points[0];
                _spline.Modes[_spline.Modes.Length - 1] = _spline.Modes[0];
                EnforceMode(0);
            }
        }

        /// <summary>
        /// Adds a curve by resampling the current spline: the point count grows by three and every
        /// point is replaced by a curve sample at an even step of t.
        /// </summary>
        internal void AddSection()
        {
            var newCurve = _spline.Points.ToList();
            newCurve.Add(newCurve.Last());
            newCurve.Add(newCurve.Last());
            newCurve.Add(newCurve.Last());
            for (int i = 0; i < newCurve.Count; i++)
            {
                // GetPoint still reads the old _spline.Points here, because newCurve is a separate
                // list; samples are converted back to local space before they are stored.
                newCurve[i] = transform.InverseTransformPoint(GetPoint((float)i / (newCurve.Count - 1)));
            }
            _spline.Points = newCurve.ToArray();
            Array.Resize(ref _spline.Modes,_spline.Modes.Length + 1);
            _spline.Modes[_spline.Modes.Length - 1] = _spline.Modes[_spline.Modes.Length - 2];
            // Re-enforces the mode at the anchor that begins the last curve.
            EnforceMode(_spline.Points.Length - 4);
            if (_spline.Loop)
            {
                _spline.Points[_spline.Points.Length - 1] = _spline.Points[0];
                _spline.Modes[_spline.Modes.Length - 1] = _spline.Modes[0];
                EnforceMode(0);
            }
        }

        /// <summary>
        /// Subdivide the curves in the given interval of the spline
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="to"></param>
        public void Double(int startIndex, int to)
        {
            // With startIndex and to on anchors (multiples of 3), each curve between them becomes
            // two curves joined by a new Aligned anchor. Example: 4 points and Double(0, 3) give 7
            // points and 3 modes.
            var oldArray = _spline.Points;
            var oldModes = _spline.Modes;
            var result = new List<Vector3>();
            var resultModes = new List<BezierControlPointMode>();
            for (int i = 0; i < startIndex; i++)
            {
                result.Add(oldArray[i]);
                // Modes are copied only at anchor indices, keeping one mode per anchor.
                if(i % 3 == 0)
                {
                    resultModes.Add(oldModes[i / 3]);
                }
            }
            for (int i = startIndex; i < to; i++)
            {
                if (i % 3 == 0)
                {
                    result.Add(oldArray[i]);
                    resultModes.Add(oldModes[i / 3]);
                }
                else if(i % 3 == 1)
                {
                    // From the first handle, three points are written: a new first handle halfway
                    // from the anchor, a handle two-thirds of the way from the handle midpoint
                    // back towards this handle, and the midpoint of both handles as the new
                    // anchor.
                    var middle = (oldArray[i] + oldArray[i + 1]) / 2f;
                    result.Add(oldArray[i - 1] + (oldArray[i] - oldArray[i - 1]) / 2f);
                    result.Add(middle + (oldArray[i] - middle) / 3 * 2);
                    result.Add(middle);
                    resultModes.Add(BezierControlPointMode.Aligned);
                }
                else if(i % 3 == 2)
                {
                    // From the second handle, the new anchor's outgoing handle and a handle
                    // two-thirds of the way from the next anchor towards this handle are written.
                    var middle = (oldArray[i] + oldArray[i - 1]) / 2f;
                    result.Add(middle + (oldArray[i] - middle) / 2f);
                    result.Add(oldArray[i + 1] + (oldArray[i] - oldArray[i + 1]) / 3 * 2);
                }
            }
            // Copying resumes at `to`, so the anchor there is copied once, with its mode.
            for (int i = to; i < oldArray.Length; i++)
            {
                result.Add(oldArray[i]);
                if(i % 3 == 0)
                {
                    resultModes.Add(oldModes[i / 3]);
                }
            }
            _spline.Points = result.ToArray();
            _spline.Modes = resultModes.ToArray();
        }

        /// <summary>
        /// Sums 16 chord lengths at t steps of 1/16 from `start`; steps past t = 1 all evaluate to
        /// the end point and add nothing.
        /// </summary>
        public float GetLength(float start = 0f)
        {
            float length = 0f;
            float cur = start + .0625f;
            var prevPoint = GetPoint(start);
            var point = default(Vector3);
            for (int i = 0; i < 16; i++)
            {
                point = GetPoint(cur);
                length += Vector3.Distance(prevPoint, point);
                prevPoint = point;
                cur += .0625f;
            }
            return length;
        }

        /// <summary>
        /// Returns a world-space point; t is reweighted first, then split into a curve index and a
        /// local t.
        /// </summary>
        public Vector3 GetPoint(float t)
        {
            t = TransformTimeWithSplineLength(t);
            int i;
            // Exactly 1 or above selects the last curve at its end, because the general path would
            // index a curve past the array.
            if (t >= 1f)
            {
                t = 1f;
                i = _spline.Points.Length - 4;
            }
            else
            {
                // Example: 3 curves and t = 0.5 give 1.5, so curve 1 (points 3 to 6) at local t
                // 0.5.
                t = Mathf.Clamp01(t) * CurveCount;
                i = (int)t;
                t -= i;
                i *= 3;
            }
            return transform.TransformPoint(BezierTools.GetPoint(
                _spline.Points[i], _spline.Points[i + 1], _spline.Points[i + 2], _spline.Points[i + 3], t));
        }

        /// <summary>
        /// Finds the curve whose weight range holds t and maps t linearly into that curve's equal
        /// slice of the unweighted range. Example: weights 0.25 and 0.75 with t = 0.5 give index 1,
        /// cur 0.25 and 0.5 + 0.25/1.5 ≈ 0.667.
        /// </summary>
        private float TransformTimeWithSplineLength(float t)
        {
            //transform normalized time of spline to normalized time of spline with sections of different length
            if (_curvesWeight != null && _curvesWeight.Length > 0)
            {
                //index of curve we using
                int index = 0;
                float cur = 0f;
                // The loop stops before the last weight, so any remaining t falls in the last
                // curve.
                for (int i = 0; i < _curvesWeight.Length - 1; i++)
                {
                    if (cur + _curvesWeight[i] < t)
                    {
                        cur += _curvesWeight[i];
                        index++;
                    }
                    else
                    {
                        break;
                    }
                }

                var result = (float)index / CurveCount + (t - cur) / (_curvesWeight[index] * CurveCount);
                return result;
            }

            return t;
        }

        public Vector3 GetDirection(float t)
        {
            return GetVelocity(t).normalized;
        }

        /// <summary>
        /// Same curve selection as GetPoint, but it evaluates the first derivative instead.
        /// </summary>
        public Vector3 GetVelocity(float t)
        {
            t = TransformTimeWithSplineLength(t);
            int i;
            if (t >= 1f)
            {
                t = 1f;
                i = _spline.Points.Length - 4;
            }
            else
            {
                t = Mathf.Clamp01(t) * CurveCount;
                i = (int)t;
                t -= i;
                i *= 3;
            }
            // The derivative is transformed as a point and then transform.position is subtracted,
            // so the result gets rotation and scale but no translation.
            return transform.TransformPoint(BezierTools.GetFirstDerivative(
                _spline.Points[i], _spline.Points[i + 1], _spline.Points[i + 2], _spline.Points[i + 3], t)) - transform.position;
        }

        public void RebuildCurvesWeight()
        {
            // Computed once per instance; later point edits do not refresh the weights here.
            if (_curvesWeight != null) return;
            var weights = new List<float>();
            var points = _spline.Points;
            for (int i = 0; i < points.Length - 1; i += 3)
            {
                // The weight of a curve is the length of its control polygon: anchor to handle,
                // handle to handle, handle to anchor.
                weights.Add((points[i] - points[i + 1]).magnitude + (points[i + 1] - points[i + 2]).magnitude + (points[i + 2] - points[i + 3]).magnitude);
            }
            var sum = weights.Aggregate((x, z) => x + z);
            for (int i = 0; i < weights.Count; i++)
            {
                weights[i] = weights[i] / sum;
            }
            _curvesWeight = weights.ToArray();
        }

        public Vector3 GetControlPoint(int index)
        {
            return _spline.Points[index];
        }

        public BezierControlPointMode GetControlPointMode(int index)
        {
            return _spline.Modes[(index + 1) / 3];
        }

        /// <summary>
        /// Returns a world-space spline point near `position` by halving the t interval ten times.
        /// Each step keeps the half on the side whose current end is closer, ending within 1/1024
        /// of t.
        /// </summary>
        public Vector3 GetNearPoint(Vector3 position)
        {
            float currentDeep = 0;
            float sectionDeep = 1;
            var firstPoint = GetPoint(currentDeep);
            var endPoint = GetPoint(sectionDeep);
            var firstPointDistance = Vector3.Distance(firstPoint, position);
            var endPointDistance = Vector3.Distance(endPoint, position);
            int iter = 10;
            var result = position;
            while(iter-- > 0)
            {
                var middlePointNormalized = currentDeep + (sectionDeep - currentDeep) / 2f;
                var middlePoint = GetPoint(middlePointNormalized);
                var middlePointDistance = Vector3.Distance(middlePoint, position);
                // The result is the nearer end of the interval before halving, not the new
                // midpoint.
                if (firstPointDistance < endPointDistance)
                {
                    sectionDeep = middlePointNormalized;
                    endPoint = middlePoint;
                    endPointDistance = middlePointDistance;
                    result = firstPoint;
                }
                else
                {
                    currentDeep = middlePointNormalized;
                    firstPoint = middlePoint;
                    firstPointDistance = middlePointDistance;
                    result = endPoint;
                }
            }
            return result;
        }

        /// <summary>
        /// Samples the spline at evenly spaced t from 0 to 1. Distance is the chord from the
        /// previous sample; Time gets the running total before this sample's chord is added and is
        /// divided by the total length at the end.
        /// </summary>
        public void FillSamples(SplineSample[] samples)
        {
            if(samples == null || samples.Length == 0) return;
            float totalLength = 0f;
            samples[0] = new SplineSample { Point =  GetPoint(0f), Distance = 0f};
            for (int i = 1; i < samples.Length; i++)
            {
                var prevPoint = samples[i - 1].Point;
                var point = GetPoint((float)i / (samples.Length - 1));
                float length = Vector3.Distance(prevPoint, point);
                samples[i] = new SplineSample { Point = point, Distance = length, Time = totalLength };
                totalLength += length;
            }
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i].Time /= totalLength;
            }
        }

        /// <summary>
        /// Compares position with the stored points directly, so it must be in the same space as
        /// Points.
        /// </summary>
        public void AlignToPoint(Vector3 position)
        {
            var first = _spline.Points.First();
            var last = _spline.Points.Last();
            var fromFirst = Vector3.Distance(first, position);
            var fromLast = Vector3.Distance(last, position);
            var fromLeftSide = fromFirst < fromLast;
            AlignToPoint(position,fromLeftSide);
        }

        public void AlignToPoint(Vector3 position, bool fromLeftSide)
        {
            // Reverse works on a copy through LINQ, so the stored array stays in order while the
            // far end is treated as the start.
            var points = (fromLeftSide ? _spline.Points : _spline.Points.Reverse()).ToList();
            // Only points before this one, counted from the chosen end, are moved. Example: 10
            // points give 5.
            var middleIndex = Mathf.Max(1, Mathf.RoundToInt(_spline.Points.Length / 2f));
            var oldMiddle = points[middleIndex];
            var intervals = new List<Interval>();
            float totalLength = 0f;
            for (int i = 0; i < middleIndex; i++)
            {
                int index = middleIndex - i;
                // Falls off quadratically from the end: with middleIndex 5 the factors are 1,
                // 0.64, 0.36, 0.16 and 0.04.
                float impactFactor = index * index / ((float)middleIndex * middleIndex);
                var nextPoint = points[i + 1];
                var interval = new Interval(points[i], nextPoint, impactFactor);
                intervals.Add(interval);
                totalLength += interval.Length;
            }
            var middleDelta = oldMiddle - position;
            float currentLenght = 0f;
            foreach(var interval in intervals)
            {
                // Target point on the straight line from `position` towards the old middle, at the
                // fraction of the first half's polygon length already covered.
                var middlePointOnCurrentLength = position + middleDelta * currentLenght;
                currentLenght += interval.Length / totalLength;
                // The first point has factor 1 and fraction 0, so it lands exactly on `position`;
                // later points move only partly towards the line.
                Vector3 delta = (middlePointOnCurrentLength - interval.From) * interval.ImpactFactor;
                // Points are found in the stored array by value, since the list may be reversed;
                // modes are not re-enforced afterwards.
                var indexOf = Utils.IndexOf(_spline.Points, interval.From);
                _spline.Points[indexOf] += delta;
            }
        }

        private partial class Interval
        {
            public Vector3 From;
            public Vector3 To;
            public float ImpactFactor;

            public Interval(Vector3 from, Vector3 to, float impactFactor)
            {
                From = from;
                To = to;
                ImpactFactor = impactFactor;
            }

            /// <summary>
            /// Recomputed from From and To on every read.
            /// </summary>
            public float Length => Vector3.Distance(From, To);
        }
    }
}
