/*
 * Gates the start of a PvP fight: a search command arms a countdown and a gate, and the fight
 * callback runs once the countdown has ended and the fight-auth flag is set. The constructor
 * builds a timer that republishes its start, ticks and end on CommandsStreams.Main, and subscribes
 * to the search, countdown and end-countdown commands. OnStartPvpSearch must run first, since it
 * creates the per-search subscriptions that react to the three flags.
 */
using System;
using Assets.Scripts.Common;
using Common.Timer;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace Network
{
    public class PvpStarter: IDisposable
    {
        private IntervalTimer _timer;
        /// <summary>
        /// Set by OnFightAuthKey and cleared on Dispose.
        /// </summary>
        private Action _onFightAuthKey;

        private readonly UnityBehavior<bool> _timerStartCountdownBehaviour = new UnityBehavior<bool>(false);
        private readonly UnityBehavior<bool> _timerEndCountdownBehaviour = new UnityBehavior<bool>(false);
        private readonly UnityBehavior<bool> _onFightAuthBehaviour = new UnityBehavior<bool>(false);

        private IUnityObservable<bool> _zipBehaviour;
        private IDisposable _timerStartCountdownDisposable;
        private IDisposable _zipDisposable;
        private CompositeDisposable _subscriptions;

        public PvpStarter()
        {
            _timer = IntervalTimer.Create().
                DoOnStartScountdown(() => CommandsStreams.Main.OnNext(Server.EVENT_START_COUNTDOWN)).
                DoOnTick(time => CommandsStreams.Main.OnNext(Server.EVENT_TICK, time)).
                DoOnEndCountdown(() =>
                {
                    CommandsStreams.Main.OnNext(Server.EVENT_END_COUNTDOWN);
                    _timerEndCountdownBehaviour.OnNext(true);
                });

            // ANDs the end-of-countdown and fight-auth flags; it is subscribed once per search in
            // OnStartPvpSearch.
            _zipBehaviour = Zip<bool>.Create<bool>((a, b) => a && b, new IUnityObservable<bool>[] { _timerEndCountdownBehaviour, _onFightAuthBehaviour });

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("PvpController.startPvpSearch", OnStartPvpSearch),
                CommandsStreams.Main.Subscribe("PvpController.startPvpCountdown", OnStartPvpCountdown),
                CommandsStreams.Main.Subscribe(Server.EVENT_END_COUNTDOWN, OnEndCountdown)
            };
        }

        public void OnFightAuthKey(Action onFightAuthKey)
        {
            _onFightAuthKey = onFightAuthKey;

            // Also requests the countdown; the First(t => t) subscription keeps the timer to one
            // start per search.
            OnStartPvpCountdown();
            _onFightAuthBehaviour.OnNext(true);


        }

        #region Hadlers Internet Event

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _timer);
            Utils.DisposeAndSetNull(ref _zipBehaviour);
           
            Unsubscribe();

            _onFightAuthKey = null;
        }

        private void OnStartPvpSearch()
        {
            Unsubscribe();

            // Cleared before subscribing so that a true left over from an earlier round does not
            // start the timer at once.
            _timerStartCountdownBehaviour.OnNext(false);
            _timerStartCountdownDisposable = _timerStartCountdownBehaviour.
                First(t => t).
                Subscribe(_ => StartPvpCountdown());

            _onFightAuthBehaviour.OnNext(false);
            _timerEndCountdownBehaviour.OnNext(false);

            // Runs the callback only when the combined value is true, that is, after both the
            // countdown end and the key have arrived.
            _zipDisposable = _zipBehaviour.Subscribe(result =>
            {
                if (result)
                    _onFightAuthKey();
            });
        }

        private void OnStartPvpCountdown()
        {
            _timerStartCountdownBehaviour.OnNext(true);
        }


        private void StartPvpCountdown()
        {
            /* Запуск обратного отсчета 3 секунды, таймаут 1 секунда*/
            _timer.Start(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(1));
        }

        private void OnEndCountdown()
        {
            // Sets the same flag that the timer's end callback sets, so an end event published by
            // another source also counts.
            _timerEndCountdownBehaviour.OnNext(true);
        }

        #endregion


        private void Unsubscribe()
        {
            Utils.DisposeAndSetNull(ref _zipDisposable);
            Utils.DisposeAndSetNull(ref _timerStartCountdownDisposable);
        }
    }
}
