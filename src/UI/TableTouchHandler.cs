/*
 * Counts clicks on this table object in player prefs and reports the total to the server. Each
 * click opens the polygon screen and raises the stored count. When the auth server reconnects or
 * the base finishes loading, the count is read, reset and, if positive, sent as a table stat
 * command. Subscriptions made in Awake are disposed in OnDestroy.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide.Commands;
using UnityEngine;
using Yarx;

namespace UI
{
    public class TableTouchHandler : OpenScreenOnClick
    {
        private const string TABLE_TOUCH_COUNT_PREF = "TableTouchCount";

        private CompositeDisposable _subscriptions;

        public int TouchCount
        {
            // Unity's GetInt returns 0 when the key was never set, so a fresh install starts at
            // zero.
            get => PlayerPrefs.GetInt(TABLE_TOUCH_COUNT_PREF);
            set => PlayerPrefs.SetInt(TABLE_TOUCH_COUNT_PREF, value);
        }

        void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("AuthServer.reconnected", SendTouchStats),
                CommandsStreams.Main.Subscribe<bool>("ConnectionScreensController.BaseLoaded", _ => SendTouchStats())
            };
        }

        [UsedImplicitly]
        protected override void PerformClickAction()
        {
            CommandsStreams.Main.OnNext("PolygonManager.Open");

            ++TouchCount;
        }

        private void SendTouchStats()
        {
            var touchCount = TouchCount;

            // The reset comes before the send, so a second event does not report the same touches
            // again: stored 3 sends 3 and leaves 0, and the next event sends nothing.
            TouchCount = 0;

            if (touchCount > 0)
                CommandsStreams.Main.OnNext(
                    "AuthServerBehaviour.sendCommand",
                    new HolographicTableStatCommand(touchCount) as GameCommandBase);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
