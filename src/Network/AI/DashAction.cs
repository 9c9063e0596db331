/*
 * Dashes the bot to a free slot on a nearby map point whose horizontal distance lies between
 * DistanceMin and DistanceMax. BeginInvoke saves the orientation mode and either waits out
 * PrepareTime or dashes at once. Invoke counts down the prepare timer and then the exit timer.
 * Once the dash movement stops, OnStopMove either starts an ExitTime countdown or stops the action
 * immediately. LastInvoke restores the saved orientation mode.
 */
using System;
using System.Collections.Generic;

namespace Network.AI
{
    [Serializable]
    public class DashAction : ActionBase
    {
        public float DistanceMin;
        public float DistanceMax;
        public float Duration;
        public float PrepareTime;
        public float ExitTime;

        /// <summary>
        /// Orientation mode saved at start, because Dash switches it to ByTransform; LastInvoke
        /// puts it back.
        /// </summary>
        private Client.Movement.OrientationType _orientationMode;
        private float _prepareTimer;
        private float _exitTimer;

        public override bool IsAvailable(Bot bot)
        {
            return base.IsAvailable(bot) && GetPoints(bot).Count > 0;
        }

        public override float BeginInvoke(Bot bot)
        {
            _orientationMode = bot.OrientationMode;
            _prepareTimer = PrepareTime;
            _exitTimer = 0;

            // An infinite duration keeps the action running until StopAction is called. Zero ends
            // it at once, which happens only when there is no prepare time and no slot could be
            // taken.
            return _prepareTimer > 0 || Dash(bot) ? float.PositiveInfinity : 0f;
        }

        public override void Invoke(Bot bot)
        {
            if (_prepareTimer > 0)
            {
                _prepareTimer -= ServerSide.Time.GameTime.DeltaTime;
                // Once the prepare time has elapsed, the bot dashes now, or the action stops if no
                // point or free slot is left.
                if (_prepareTimer <= 0f && !Dash(bot))
                {
                    bot.StopAction();
                }
            }

            if (_exitTimer > 0)
            {
                _exitTimer -= ServerSide.Time.GameTime.DeltaTime;
                if (_exitTimer <= 0)
                {
                    bot.StopAction();
                }
            }
        }

        public override void OnStopMove(Bot bot)
        {
            if (ExitTime > 0)
            {
                _exitTimer = ExitTime;
            }
            else
            {
                bot.StopAction();
            }
        }

        public override void LastInvoke(Bot bot)
        {
            bot.OrientationMode = _orientationMode;
        }

        private bool Dash(Bot bot)
        {
            bot.OrientationMode = Client.Movement.OrientationType.ByTransform;
            var points = GetPoints(bot);
            if (points.Count == 0)
            {
                return false;
            }

            // Random.Range with int arguments excludes the maximum, so the value is non-negative
            // and the modulo yields an index from 0 to Count - 1.
            var point = points[UnityEngine.Random.Range(0, int.MaxValue) % points.Count];
            var slot = point.TakeFreeSlot();
            if (slot == null)
            {
                return false;
            }

            bot.Dash(slot, Duration);
            return true;
        }

        private List<MapPoint> GetPoints(Bot bot)
        {
            var currentSlotData = bot.CurrentSlot;
            var from = currentSlotData.Transform.position;
            // Heights are zeroed so that DistanceMin and DistanceMax compare horizontal distance
            // only. Example: a point 3 units up and 4 units across counts as 4.
            from.y = 0;
            var points = bot.GetNearPoints();
            return points.FindAll(item =>
            {
                var pos = item.transform.position;
                pos.y = 0;
                var distance = UnityEngine.Vector3.Distance(from, pos);
                return distance >= DistanceMin && distance <= DistanceMax;
            });
        }
    }
}
