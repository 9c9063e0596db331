/*
 * Publishes a countdown of remaining time through a UnityBehavior subject that starts at zero. It
 * lives on a single GameObject created in the static constructor and kept across scene loads. Set
 * loads the PvP fight-free cooldown, in seconds, from Storage. UpdateTimeLeft reads a server end
 * time from a data dictionary. Update then lowers the value every frame and stops publishing once
 * it reaches zero.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Yarx.Subjects;

using ServerSide.UserInfoComponents;

using ServerData;

namespace Common.Timer
{
    public class ObservableTimer : MonoBehaviour, IUnityObservable<TimeSpan>
    {
        private static readonly ObservableTimer _timerInstance;

        static ObservableTimer()
        {
            var timerObject = new GameObject("Timer");
            _timerInstance = timerObject.AddComponent<ObservableTimer>();
            DontDestroyOnLoad(_timerInstance.gameObject);
        }
        
        private readonly UnityBehavior<TimeSpan> _observableCore = new UnityBehavior<TimeSpan>(TimeSpan.Zero);

        public static ObservableTimer GetTimer()
        {
            return _timerInstance;
        }

        public IDisposable Subscribe(Action<TimeSpan> observer)
        {
            return _observableCore.Subscribe(observer);
        }

        public void UpdateTimeLeft(Dictionary<string, object> data)
        {
            // The value is converted to a double and turned into a date by
            // TimeManager.GetServerDate. The remaining time changes only when the key exists and
            // that date lies after now.
            if (data.TryGetValue("fightFreeCooldown", out object val))
            {
                var now = TimeManager.Get().Now;
                var cooldownEnds = TimeManager.GetServerDate(Convert.ToDouble(val));

                if (cooldownEnds > now)
                {
                    SetTimeLeft(cooldownEnds - now);
                }
            }
        }

        public void Set()
        {
            var storage = Storage.GetStorage();

            SetTimeLeft(storage.PvpSettings.FightFreeCooldown);
        }

        private void SetTimeLeft(int time)
        {
            SetTimeLeft(TimeSpan.FromSeconds(time));
        }

        private void SetTimeLeft(TimeSpan time)
        {
            _observableCore.OnNext(time);
        }

        private void Update()
        {
            if (_observableCore.CurrentValue <= TimeSpan.Zero)
            {
                return;
            }

            // Unscaled frame time keeps the countdown independent of Time.timeScale.
            var timeDiff = _observableCore.CurrentValue - TimeSpan.FromSeconds(Time.unscaledDeltaTime);

            // The subtraction is clamped so subscribers get exactly zero once, after which the
            // guard above stops further updates.
            if (timeDiff < TimeSpan.Zero)
            {
                timeDiff = TimeSpan.Zero;
            }

            _observableCore.OnNext(timeDiff);
        }
    }
}
