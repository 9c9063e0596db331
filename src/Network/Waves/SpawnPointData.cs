/*
 * Keeps a cooldown for one map point. Reset sets the timer to Time. Cool counts down only while
 * the point has a free slot. Cooled requires the timer at or below zero, a free slot and no busy
 * related point.
 */
using UnityEngine;

namespace Network.Waves
{
    public class SpawnPointData
    {
        public float DEBUG_RADIUS = 1.0f;

        public MapPoint Point { get; private set; }
        public float Time { get; private set; }
        public bool Cooled
        {
            get { return _timer <= 0 && Point.HasFreeSlot() && !Point.HasBusyRelated(); }
        }

        private float _timer;
        private float _time;

        public SpawnPointData(MapPoint point, float time)
        {
            Point = point;
            Time = time;
            _timer = 0.0f;
            _time = _timer;
        }

        public void Reset()
        {
            _timer = Time;
            _time = _timer;
        }

        public void Cool(float deltaTime)
        {
            if (_timer > 0 && Point.HasFreeSlot())
            {
                _timer -= deltaTime;
            }
        }

        public void DrawGizmos()
        {
            // The radius shrinks with the remaining fraction; for example, Time 4 and timer 1 give
            // 0.25 times DEBUG_RADIUS.
            Gizmos.DrawSphere(Point.transform.position, (_timer / _time) * DEBUG_RADIUS);
        }
    }
}
