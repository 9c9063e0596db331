using Assets.Scripts.Common;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay.Bezier
{
    /// <summary>
    /// Scene wrapper over BezierSplineMath. It supplies the transform, so the math is in world
    /// space only after Awake or SetupInEditor has run.
    /// </summary>
    public class BezierSpline : MonoBehaviour
    {
        private const string POSITION_KEY = "position";
        private const string ROTATION_KEY = "rotation";
        private const string POINTS_KEY = "points";

        [SerializeField]
        private LineRenderer _renderer;

        [SerializeField]
        private BezierSplineMath _math = new BezierSplineMath();

        /// <summary>
        /// Coordinate of original spline without transformation
        /// </summary>
        public BezierSplineMath.Spline TargetSpline
        {
            get { return _math.SplineData; }
            set { _math.SplineData = value; }
        }

        /// <summary>
        /// Component which displays spline.
        /// Can be switched in runtime.
        /// </summary>
        public LineRenderer Renderer
        {
            get { return _renderer; }
            set { _renderer = value; }
        }

        /// <summary>
        /// How much units for calculating next section.
        /// </summary>
        public float Step
        {
            get { return _math.Step; }
            set { _math.Step = value; }
        }

        public bool Loop
        {
            get { return _math.SplineData.Loop; }
            set { _math.SetLoop(value); }
        }

        public int ControlPointCount
        {
            get { return _math.ControlPointCount; }
        }

        public int CurveCount
        {
            get { return _math.CurveCount; }
        }

        /// <summary>
        /// Without this the math has no transform, and calls made before Awake see an unset
        /// transform.
        /// </summary>
        public void Awake()
        {
            _math.transform = transform;
        }

        /// <summary>
        /// Edit mode does not run Awake, so editor tools must call this before using the math.
        /// </summary>
        public void SetupInEditor()
        {
            _math.transform = transform;
        }

        public void SetControlPointMode(int index, BezierControlPointMode mode)
        {
            _math.SetControlPointMode(index, mode);
        }

        public Vector3 GetDirection(float t)
        {
            return _math.GetVelocity(t);
        }

        /// <summary>
        /// Add new curve to the end of spline, based on the previous last curve
        /// </summary>
        public void AddCurveAtEnd()
        {
            _math.AddCurveAtEnd();
        }

        /// <summary>
        /// Add new curve to the start of spline, based on the previous first curve
        /// </summary>
        public void AddCurveAtStart()
        {
            _math.AddCurveAtStart();
        }

        /// <summary>
        /// Add new curve to the end of spline, based on end control point of the current last curve
        /// </summary>
        public void AddSection()
        {
            _math.AddSection();
        }

        /// <summary>
        /// Rebuild spline from coordinates by doubling each point
        /// </summary>
        public void Double(int startIndex = 0, int to = -1)
        {
            // A negative 'to' means the whole point array. For example, with 7 points, Double()
            // covers indices 0..7.
            if(to < 0)
            {
                to = TargetSpline.Points.Length;
            }
            _math.Double(startIndex, to);
        }

        /// <summary>
        /// Returns a helper object, designed for serialization
        /// </summary>
        public object Serialize()
        {
            return new Dictionary<string, object>()
            {
                {POSITION_KEY, JsonUtility.ToJson(transform.position)},
                {ROTATION_KEY, JsonUtility.ToJson(transform.rotation)},
                {POINTS_KEY, JsonUtility.ToJson(TargetSpline)},
            };
        }

        /// <summary>
        /// Restore the object from the helper object. Just after Instancing.
        /// </summary>
        public void Deserialize(Dictionary<string, object> data)
        {
            transform.position = JsonUtility.FromJson<Vector3>(JsonUtils.JsonGetString(POSITION_KEY, data));
            transform.rotation = JsonUtility.FromJson<Quaternion>(JsonUtils.JsonGetString(ROTATION_KEY, data));
            TargetSpline = JsonUtility.FromJson<BezierSplineMath.Spline>(JsonUtils.JsonGetString(POINTS_KEY, data));
        }

        /// <summary>
        /// Get the math.
        /// </summary>
        public BezierSplineMath GetMath()
        {
            return _math;
        }

        /// <summary>
        /// t fron 0 to 1
        /// </summary>
        /// <returns>Position on spline at time t, t from 0 to 1</returns>
        /// <param name="t">T from 0 to 1.</param>
        public Vector3 GetPoint(float t)
        {
            return _math.GetPoint(t);
        }

        public void RebuildCurvesWeight()
        {
            _math.RebuildCurvesWeight();
        }

        public float GetLength()
        {
            return _math.GetLength(0);
        }

        /// <summary>
        /// Get control point by index.
        /// </summary>
        public Vector3 GetControlPoint(int index)
        {
            return _math.GetControlPoint(index);
        }

        /// <summary>
        /// Get mode of control point by index.
        /// </summary>
        public BezierControlPointMode GetControlPointMode(int index)
        {
            return _math.GetControlPointMode(index);
        }

        /// <summary>
        /// Change control point by index.
        /// </summary>
        public void SetControlPoint(int index, Vector3 point)
        {
            _math.SetControlPoint(index, point);
        }

        public void UpdateControlPoint(int index, Vector3 point)
        {
            _math.UpdateControlPoint(index, point);
        }

        /// <summary>
        /// Narrows the range toward whichever end sample is closer, stopping when the two indices
        /// are adjacent. It returns the midpoint of their times. This assumes distance changes
        /// steadily along the samples; on curves that double back it can return a far section. A
        /// single sample returns its own time.
        /// </summary>
        public static float GetTimeForNearPoint(Vector3 position, SplineSample[] samples)
        {
            if (samples.Length == 0)
            {
                throw new ArgumentException("Samples array is empty");
            }

            var min = 0;
            var max = samples.Length - 1;

            while (min < max)
            {
                var minDistance = Vector3.Distance(samples[min].Point, position);
                var maxDistance = Vector3.Distance(samples[max].Point, position);

                var mid = min + (max - min) / 2;
                // Stops once min and max are neighbours, because mid can no longer move either
                // bound. For example, with min=3 and max=4, mid is 3.
                if (min >= mid || max <= mid)
                {
                    break;
                }

                if (minDistance < maxDistance)
                {
                    max = mid;
                }
                else
                {
                    min = mid;
                }
            }
            return Mathf.Lerp(samples[min].Time, samples[max].Time, 0.5f);
        }

        public void AlignToPoint(Vector3 position, bool fromLeftSide)
        {
            _math.AlignToPoint(position, fromLeftSide);
        }
    }
}
