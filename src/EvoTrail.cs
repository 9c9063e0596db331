/*
 * Turns the object's motion into a fading trail by driving the point list of a Line on the same
 * GameObject. Start seeds the Line with one recorded point plus a head point. The head always sits
 * last in the Line and follows the transform, while _points mirrors every other Line point in the
 * same order and tracks each point's age. Update records a new point once the object has moved
 * SectionLength from the newest recorded one. It then ages every point, removes expired ones, and
 * recolours, resizes or retiles what remains according to the public settings.
 */
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(Line))]
public partial class EvoTrail : MonoBehaviour
{
    /// <summary>
    /// Pairs a point shared with the Line with the seconds it has existed; because Line.Point is a
    /// class, edits here show up in the Line directly.
    /// </summary>
    class TrailPoint
    {
        public Line.Point Point;
        public float      Lifetime;
    }

    private Line               _line;
    private List<TrailPoint>   _points = new List<TrailPoint>();
    private Vector3            _lastPos;
    public float               PointLifetime = 1.0f;
    public float               SectionLength = 1.0f;
    public float               StartWidth = 1.0f;
    public float               EndWidth;
    public bool                IsUseUVWorldScale;
    public Color               StartColor = Color.white;
    public Color               EndColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    public bool                IsLifetimeToColor;
    public float               UVWorldScale = 1.0f;

    void Start()
    {
        _line       = GetComponent<Line>();
        _lastPos    = transform.position;
        
        TrailPoint point = new TrailPoint();
        point.Point = new Line.Point(transform.position, StartColor, StartWidth);
        _points.Add(point);
        _line.Points.Add(point.Point);
        
        // original value
        _line.Points.Add(new Line.Point(transform.position, StartColor, StartWidth));

    }

    void Update()
    {
        if (_lastPos != transform.position)
        {
            // Count - 2 is the newest recorded point, because the head occupies the last slot.
            Line.Point point1 = _line.Points[_line.Points.Count - 2];
            if (Vector3.Distance(point1.Position, transform.position) >= SectionLength)
            {
                TrailPoint point = new TrailPoint();
                // The new point uses _lastPos, the position before this frame's move, while the
                // head moves on to the current position.
                point.Point     = new Line.Point(_lastPos, StartColor, StartWidth);
                _points.Add(point);
                // need to insert new point into line 2 steps before last
                _line.Points.Insert(_line.Points.Count - 1, point.Point);
            }

            _lastPos = transform.position;

            // update original line's last point position
            Line.Point point2       = _line.Points[_line.Points.Count - 1];
            point2.Position         = transform.position;
            point2.Color            = StartColor;
            point2.Width            = StartWidth;
        }

        float lineLength = 0.0f;
        for (int i = 0; i < _points.Count; i++)
        {
            TrailPoint point = _points[i];
            point.Lifetime += Time.deltaTime;
            // An expiring point removes its predecessor rather than itself, and index 0 is never
            // removed directly. So the oldest point lingers until the next one also expires, and
            // at least one recorded point always remains. With a lifetime of 1, ages 1.2 and 0.5
            // keep both points; once the second reaches 1, the first is dropped and the loop steps
            // back one index.
            if (point.Lifetime >= PointLifetime && i > 0)
            {
                TrailPoint prevPoint = _points[i - 1];
                _points.RemoveAt(i - 1);
                _line.Points.Remove(prevPoint.Point);
                
                // used to make animated effect on trail
                if (IsUseUVWorldScale)
                {
                    // Advancing the offset by the removed segment's length in UV units keeps the
                    // texture fixed on the remaining points instead of sliding as the tail
                    // shortens.
                    _line.Offset.x += Vector3.Distance(prevPoint.Point.Position, point.Point.Position) / UVWorldScale;
                }

                --i;
            }

            if (IsUseUVWorldScale && i > 0)
            {
                // Line indices line up with _points because both lists receive the same inserts
                // and removals, and the head sits only at the end.
                lineLength += Vector3.Distance(_line.Points[i].Position, _line.Points[i - 1].Position);
            }

            float lerpValue = Mathf.Clamp01(point.Lifetime / PointLifetime);
            if (IsLifetimeToColor)
            {
                // In this mode, width is left unchanged and the normalized age goes into all four
                // channels; half the lifetime gives (0.5, 0.5, 0.5, 0.5).
                point.Point.Color = new Color(lerpValue, lerpValue, lerpValue, lerpValue);
            }
            else
            {
                point.Point.Color = Color.Lerp(StartColor, EndColor, lerpValue);
                point.Point.Width = Mathf.Lerp(StartWidth, EndWidth, lerpValue);
            }
        }

        if (IsUseUVWorldScale)
        {
            // because we have line construction in EvoTrail script we need to calculate proper last segment length manually
            lineLength += Vector3.Distance(transform.position, _points[_points.Count - 1].Point.Position);
            // Tiling becomes length divided by UVWorldScale, so a 5-unit trail with UVWorldScale 2
            // repeats the texture 2.5 times.
            _line.Tiling.x = lineLength / UVWorldScale;
        }
    }


}
