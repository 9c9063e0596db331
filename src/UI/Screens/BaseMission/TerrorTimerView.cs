/*
 * Shows a countdown to the terror reset time, but only while the user's tasks contain the terror
 * task; otherwise fake content is shown in its place. On enable it asks the main command stream
 * for user info and subscribes once to the reset time. Each new reset time restarts a coroutine
 * that rewrites the label every 0.1 s until the deadline passes. The subscription lasts until the
 * object is disabled.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.BaseMission
{
    public class TerrorTimerView : MonoBehaviour
    {
        [SerializeField]
        private Text _timerLabel;
        [SerializeField]
        private GameObject _fakeContent;

        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Created once in Awake and reused by every loop iteration, so no new wait object is
        /// allocated per tick.
        /// </summary>
        private WaitForSeconds _waitForSeconds;

        private void Awake()
        {
            _waitForSeconds = new WaitForSeconds(0.1f);
        }

        private void OnEnable()
        {
            // Hands Subscribe over as the callback for the user-info request; visibility is then
            // decided from storage and the user's tasks.
            CommandsStreams.Main.OnNext<Action<UserInfo>>("AuthServerBehaviour.getUserInfo", Subscribe);
            this.gameObject.SetActive(IsAvailable());
            _fakeContent.SetActive(!IsAvailable());
        }

        private void Subscribe(UserInfo userInfo)
        {
            // The null check stops repeated user-info callbacks from adding a second reset-time
            // subscription; OnDisable nulls the field so the next enable can subscribe again.
            if (!this.gameObject.activeSelf || _subscriptions != null)
                return;

            _subscriptions = new CompositeDisposable
            {
                userInfo.TerrorInfo.ResetTime.Subscribe(OnResetTimeChanged)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private bool IsAvailable()
        {
            var storage = Storage.GetStorage();
            if (storage == null)
                return false;

            var task = storage.TerrorsSettings.Task;
            return UserInfo.GetUserInfo().Tasks.Contains(task);
        }

        private void OnResetTimeChanged(DateTime time)
        {
            // Stopping first means only one countdown runs, and it is for the latest reset time.
            StopAllCoroutines();
            StartCoroutine(UpdateTimerValue(time));
        }

        private IEnumerator UpdateTimerValue(DateTime time)
        {
            var timeManager = ServerSide.UserInfoComponents.TimeManager.Get();
            if (timeManager == null)
                yield break;

            var storage = Storage.GetStorage();
            var reconnectTimeout = storage.Settings.ReconnectTimeout;
            var wasPinged = false;

            // Once Now passes the deadline the loop ends and the label keeps its last value.
            while (time >= timeManager.Now)
            {
                var remainTime = (time - timeManager.Now);
                // Pings at most once per countdown: with a reconnect timeout of 10 and a deadline
                // 60 s away, the ping goes out on the first tick with less than 10 s left. If no
                // auth server is available yet, it tries again on the next tick.
                if (remainTime.TotalSeconds < reconnectTimeout && !wasPinged)
                {
                    var behavior = AuthServerBehaviour.GetAuthServer();
                    if (behavior != null && behavior.CurrentValue != null)
                    {
                        behavior.CurrentValue.SendPing();
                        wasPinged = true;
                    }
                }

                _timerLabel.text = remainTime.ToGameString(true);
                yield return _waitForSeconds;
            }
        }
    }
}
