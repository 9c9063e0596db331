/*
 * Keeps a server-based clock: SetServerTime stores the server's moment together with the local
 * clock reading, and Now adds the local time elapsed since then. IsValidDate turns true on each
 * SetServerTime and false on Reset. Reset also runs on every foreground change, whichever way it
 * goes, so the clock must be set again after the app goes to or from the background.
 */
using System;
using Assets.Scripts.Common;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class TimeManager : ITimeManager
    {
        private DateTime _startSystemTime;

        public TimeManager()
        {
            IsValidDate = new UnityBehavior<bool>(false);
            LastServerTime = DateTime.MinValue;
            CommandsStreams.Main.OnNext<Action<UnityBehavior<bool>>>(
                "AuthServerBehaviour.EventOnGetForegroundState", value => value.Subscribe(OnForegroundChange));
        }

        public UnityBehavior<bool> IsValidDate { get; private set; }
        public DateTime LastServerTime { get; private set; }

        public DateTime Now
        {
            get
            {
                // Example: the server time was set to 12:00:00 when the local clock read 09:00:00;
                // at local 09:00:30, Now is 12:00:30.
                var offset = DateTime.Now.Subtract(_startSystemTime);
                return LastServerTime.Add(offset);
            }
        }

        private void OnForegroundChange(bool foreground) {
            Reset();
        }

        public void Reset() {
            IsValidDate.OnNext(false);
        }

        public void SetServerTime(double time)
        {
            var result = Utils.CreateFromUnixTime(time);
            SetBaseTime(result);
        }

        public static DateTime GetServerDate(double time) {
            return Utils.CreateFromUnixTime(time);
        }

        private void SetBaseTime(DateTime baseTime)
        {
            LastServerTime = baseTime;
            _startSystemTime = DateTime.Now;
            IsValidDate.OnNext(true);
        }

        public static TimeManager Get()
        {
            // Stays null unless a handler of the command runs the callback before OnNext returns.
            TimeManager _timeManager = null;
            CommandsStreams.Main.OnNext<Action<TimeManager>>(
                "AuthServerBehaviour.getTimeManager",
                timeManager => _timeManager = timeManager);
            return _timeManager;
        }
    }
}
