using System.Collections;
using System.Collections.Generic;
using ServerSide.Commands;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Hero
{
    /// <summary>
    /// Matchmaking wait screen. It shows a seconds countdown and leaves automatically after
    /// MATCHING_TIMEOUT.
    /// </summary>
    public class MatchingScreen : MonoBehaviour
    {
        public const int MATCHING_TIMEOUT = 25; // in sec
        public const string EVENT_EXIT_MATCHING = "MatchingScreen.EventExitMatching";

        public Text TimerLable;

        private int _timer;

        private IEnumerator _exit;
        private IEnumerator _update;

        private CompositeDisposable _subscriptions;


        /// <summary>
        /// Two coroutines run together: one updates the label each second, and one fires the exit
        /// after the full timeout.
        /// </summary>
        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("UIManager.back", OnBack)
            };

            _timer = MATCHING_TIMEOUT;

            _exit = Exit();
            _update = UpdateTimer();

            StartCoroutine(_update);
            StartCoroutine(_exit);
        }

        private void OnDisable()
        {
            if (_subscriptions != null)
            {
                _subscriptions.Dispose();
                _subscriptions = null;
            }

            // _update always holds the latest re-spawned timer coroutine, so this stops the one
            // currently running.
            StopCoroutine(_update);
            StopCoroutine(_exit);
        }

        private void OnBack()
        {
            var fightLeaveCommand = new FightLeaveCommand
            {
                OnSuccess = data => { },
                OnError = errorMessage => { },
            };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", fightLeaveCommand);
        }

        /// <summary>
        /// Shows the value, waits one second, then restarts itself with a fresh enumerator while
        /// time remains. From 25, the label shows 25 down to 1.
        /// </summary>
        private IEnumerator UpdateTimer()
        {
            TimerLable.text = _timer.ToString();
            yield return new WaitForSeconds(1f);
            _timer--;

            if (_timer > 0)
            {
                _update = UpdateTimer();
                StartCoroutine(_update);
            }
        }

        /// <summary>
        /// Raises the exit event before navigating back, so listeners see it while this screen is
        /// still open.
        /// </summary>
        private IEnumerator Exit()
        {
            yield return new WaitForSeconds(MATCHING_TIMEOUT);
            CommandsStreams.Main.OnNext(EVENT_EXIT_MATCHING);
            CommandsStreams.Main.OnNext("UIManager.back");
        }
    }
}
