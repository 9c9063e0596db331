/*
 * Builds the curved route a drone flies above the globe between a base point and a mine point.
 * GetPathPoint linearly interpolates the two points' Rotation values, turns the result into Euler
 * angles and rotates a forward vector whose length follows a height curve. The constructor draws
 * the LineRenderer from base to mine through CreatePath and caches PathLength. ReversePath later
 * flips the drawn positions in place, while GetPathPoint takes its direction as an argument and
 * ignores IsDirectionToMine.
 */
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class DronePath
    {
        /// <summary>
        /// Sampling interval for CalculatePathLength, as a fraction of the whole path.
        /// </summary>
        private const float _step = 0.05f;
        private readonly AnimationCurve _radiusByReachedPercent;
        private readonly float _globeRadius;
        private readonly int _countPointsOnLongestPath;
        /// <summary>
        /// Diagonal of a 360 by 360 rotation square, about 509.1; CreatePath divides the actual
        /// rotation distance by it to scale the point count.
        /// </summary>
        private readonly float _maximumDistance = Vector2.Distance(Vector2.zero, new Vector2(360, 360));
        private float _outerRadius;


        public DronePath(LineRenderer lineRenderer, GlobePoint basePoint, GlobePoint minePoint, float globeRadius,
            int countPointsOnLongestPath, AnimationCurve radiusCurve)
        {
            _radiusByReachedPercent = radiusCurve;
            LineRenderer = lineRenderer;
            MinePoint = minePoint;
            BasePoint = basePoint;
            _countPointsOnLongestPath = countPointsOnLongestPath;
            _globeRadius = globeRadius;
            // Dividing by cos(π/N), where N is the point count on the longest path, gives a
            // regular N-sided polygon at this radius an inner radius equal to the globe radius;
            // for 3.2 and 62 the result is about 3.204.
            _outerRadius = _globeRadius / Mathf.Cos(Mathf.PI * 2f / (_countPointsOnLongestPath * 2f));
            CreatePath();
            PathLength = CalculatePathLength();
        }

        public LineRenderer LineRenderer { get; private set; }
        public GlobePoint MinePoint { get; private set; }
        public GlobePoint BasePoint { get; private set; }
        public float PathLength { get; private set; }
        public bool IsDirectionToMine { get; private set; }

        private float CalculatePathLength()
        {
            var pathLength = 0f;
            // Sums straight chords between samples taken every _step along the mine-to-base
            // direction with no height offset; it reads the curve directly, not the LineRenderer.
            for (var pathPercent = 0f; pathPercent <= 1 - _step; pathPercent += _step)
            {
                var pathPoint = GetPathPoint(pathPercent, false,0f);
                var nextPathPoint = GetPathPoint(pathPercent + _step, false,0f);
                pathLength += Vector3.Distance(pathPoint, nextPathPoint);
            }

            return pathLength;
        }

        public void CreatePath()
        {
            // CreatePath always draws from base to mine, so the flag is reset here even if
            // ReversePath flipped it earlier.
            IsDirectionToMine = true;
            var pathLength = Vector2.Distance(BasePoint.Rotation, MinePoint.Rotation);
            // Point count scales with rotation distance, e.g. half the maximum distance with 62
            // points gives 31 segments. A very short path still gets at least one segment.
            var countPointsOnPath = Mathf.Max(1, Mathf.RoundToInt(pathLength / _maximumDistance * _countPointsOnLongestPath));
            LineRenderer.positionCount = countPointsOnPath + 1;
            for (var i = 0; i <= countPointsOnPath; i++)
            {
                // i / count runs from 0 to exactly 1, so the first and last positions sit over the
                // base and the mine.
                var pathPercent = Mathf.Clamp01((float)i / countPointsOnPath);

                LineRenderer.SetPosition(i, GetPathPoint(pathPercent,true));
            }
        }


        public void ReversePath()
        {
            // Swaps position i with its mirror from the end; with an odd count the middle one
            // stays put, and nothing is recomputed, so the height profile is mirrored along with
            // the points.
            for (var i = 0; i < LineRenderer.positionCount / 2; i++)
            {
                var first = LineRenderer.GetPosition(i);
                var secondIndex = LineRenderer.positionCount - 1 - i;
                var second = LineRenderer.GetPosition(secondIndex);
                LineRenderer.SetPosition(i, second);
                LineRenderer.SetPosition(secondIndex, first);
            }

            IsDirectionToMine = !IsDirectionToMine;
        }

        public Vector3 GetPathPoint(float pathPercent, bool isGoesToMine, float heightOffset = 0f)
        {
            var startPoint = isGoesToMine ? BasePoint : MinePoint;
            var endPoint = isGoesToMine ? MinePoint : BasePoint;
            var slerpPoint = Vector2.Lerp(startPoint.Rotation, endPoint.Rotation, pathPercent);
            //convert longitude and latitude to x and z, as long as globe's x rotation is 90
            //we must swap them to get true position
            var swapped = slerpPoint.x;
            // A pair (a, b) becomes the Euler angles (-b, a, 0), e.g. (10, 40) becomes (-40, 10,
            // 0).
            slerpPoint.x = -1 * slerpPoint.y;
            slerpPoint.y = swapped;

            //calculate radius of path in depending of path height curve
            var pathRadius = _outerRadius + _radiusByReachedPercent.Evaluate(pathPercent) * _outerRadius + heightOffset;
            //calculate final position and rotate to fit target
            return Quaternion.Euler(slerpPoint) * new Vector3(0f, 0f, pathRadius);
        }
    }
}
