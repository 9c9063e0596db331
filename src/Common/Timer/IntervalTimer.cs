/*
 * Runs a countdown as a coroutine on the runner that the Dispatchable base receives. Start invokes
 * the start callback, then ticks with the remaining time once per interval until it reaches zero,
 * then ticks once with zero and invokes the end callback. Time advances by the time manager's
 * DeltaTime each frame. All three callbacks must be set through the Do methods before Start,
 * because TimerCore calls them directly.
 */
using System;
using System.Collections;

using ServerSide;
using ServerSide.Time;
using ServerSide.UserInfoComponents;

namespace Common.Timer
{
    public class IntervalTimer : Dispatchable, IDisposable
    {
        private readonly IGameTimeManager _timeManager;

        private Action _onStartCountdown;
        private Action<TimeSpan> _onTick;
        private Action _onEndCountdown;

        private UnityEngine.Coroutine _coroutine;

        private IntervalTimer(IGameTimeManager timeManager)
        {
            _timeManager = timeManager;
        }

        public static IntervalTimer Create()
        {
            return Create(SimpleSingleton<GameTime>.Instance);
        }

        public static IntervalTimer Create(IGameTimeManager timeManager)
        {
            return new IntervalTimer(timeManager);
        }

        public IntervalTimer DoOnStartScountdown(Action onStartCountdown)
        {
            _onStartCountdown = onStartCountdown;
            return this;
        }

        public IntervalTimer DoOnTick(Action<TimeSpan> onTick)
        {
            _onTick = onTick;
            return this;
        }

        public IntervalTimer DoOnEndCountdown(Action onEndCountdown)
        {
            _onEndCountdown = onEndCountdown;
            return this;
        }

        public void Start(TimeSpan duration, TimeSpan interval)
        {
            // Restarting stops the previous coroutine, so only one countdown per timer is active.
            if (_coroutine != null)
            {
                CoroutinesRunner.StopCoroutine(_coroutine);
            }

            _coroutine = CoroutinesRunner.StartCoroutine(TimerCore(duration, interval));
        }

        private IEnumerator TimerCore(TimeSpan duration, TimeSpan interval)
        {
            _onStartCountdown();

            var overtimeHolder = new OvertimeHolder();

            while (duration.TotalSeconds > 0.0)
            {
                _onTick(duration);

                yield return WaitForInterval(interval, overtimeHolder);
               
                // For example, with a duration of 10s and an interval of 3s, ticks report 10, 7, 4
                // and 1. The duration then becomes -2, the loop exits, and a final tick of zero
                // precedes the end callback.
                duration -= interval;
            }

            _onTick(TimeSpan.Zero);
            _onEndCountdown();
        }

        private IEnumerator WaitForInterval(TimeSpan interval, OvertimeHolder overtimeHolder)
        {
            // The previous wait ends at zero or below, and that non-positive remainder is added
            // here. An overshoot of 0.02s therefore makes a 1s wait count only 0.98s, which keeps
            // the ticks from drifting later.
            var secondsDuration = interval.TotalSeconds + overtimeHolder.Overtime;

            while (secondsDuration > 0.0)
            {
                secondsDuration -= _timeManager.DeltaTime;
                yield return null;
            }

            overtimeHolder.Overtime = secondsDuration;
        }

        /// <summary>
        /// Only the coroutine is stopped; neither tick nor end callback is invoked.
        /// </summary>
        public void Dispose()
        {
            if (_coroutine != null && CoroutinesRunner != null)
            {
                CoroutinesRunner.StopCoroutine(_coroutine);
            }
        }

        private class OvertimeHolder
        {
            public double Overtime;
        }
    }
}
