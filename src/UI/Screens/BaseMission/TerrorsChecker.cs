/*
 * Makes sure terror points exist while the terror task is active. On a refresh or globe-shown
 * event, if the terror task is incomplete and there are no points, it shows a loader and schedules
 * a 5 second timeout that forces a reconnect. A points update that brings points hides the loader
 * and cancels the timeout. WhenTerrorPointReceived wraps this in a one-shot promise that settles
 * on the next reconnect, and Dispose drops the event subscriptions and any pending timeout.
 */
using System;
using GamePlay;
using ServerSide;
using ServerSide.UserInfoComponents;
using ServerData;
using Common.Scheduler;
using Yarx;


namespace UI.Screens.BaseMission
{
    public class TerrorsChecker : IDisposable
    {
        public const string EVENT_REFRESH_TERRORS = "TerrorsChecker.EventRefreshTerrors";

        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Pending timeout action; when it is non-null, a loader was shown and a points update is
        /// awaited.
        /// </summary>
        private IScheduledAction _getTerrorsTimeout;

        public TerrorsChecker()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(EVENT_REFRESH_TERRORS, OnRefreshTerrors),
                CommandsStreams.Main.Subscribe("GlobeUIController.globeShowed", OnRefreshTerrors),
                CommandsStreams.Main.Subscribe("TerrorInfo.EventTerrorPointsUpdates", OnTerrorPointsUpdated)
            };
        }

        public void Dispose()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _getTerrorsTimeout);
        }

        private void OnRefreshTerrors()
        {
            var user = UserInfo.GetUserInfo();
            var terrorsTaskId = Storage.GetStorage().TerrorsSettings.Task.Id;
            var terrorsTask = user.Tasks.TaskInfos.Find(info => info.Id == terrorsTaskId);
            // Does nothing when the task is absent, already completed, or points already exist.
            if (terrorsTask != null && !terrorsTask.IsCompleted && user.TerrorInfo.Points.Count == 0)
            {
                LoaderScreenController.ShowLoader(this);

                // Disposing the old action first keeps repeated refreshes from scheduling several
                // timeouts.
                Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _getTerrorsTimeout);
                // The lambda does not clear the field, so after it fires a later points update
                // still hides the loader and disposes the action.
                _getTerrorsTimeout = ScheduledActionFactory.CreateDelayedAction(()=>
                    {
                        AuthServer.Get().Disconnect();
                        AuthServer.Get().Reconnect();
                        CommandsStreams.Main.OnNext("ConnectionScreensController.ConnectionLost");
                    }, 5f
                );
                CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", _getTerrorsTimeout);
            }
        }


        private void OnTerrorPointsUpdated()
        {
            // Updates that arrive with no pending request are ignored.
            if (_getTerrorsTimeout == null)
                return;

            UserInfo user = UserInfo.GetUserInfo();
            // A points update that still has zero points leaves the loader and the timeout in
            // place.
            if(user.TerrorInfo.Points.Count>0)
            {
                LoaderScreenController.HideLoader(this);
                Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _getTerrorsTimeout);
            }
        }


        public static RSG.Promise<TerrorInfo.Point> WhenTerrorPointReceived()
        {
            var promise = new RSG.Promise<TerrorInfo.Point>();


            // Declared before the subscription so the handler can dispose its own subscription and
            // act only on the first reconnect.
            IDisposable disposable = null;

            // The promise settles only when the reconnected event arrives; until then it stays
            // pending.
            disposable = CommandsStreams.Main.Subscribe("AuthServer.reconnected", () =>
            {
                Assets.Scripts.Common.Utils.DisposeAndSetNull(ref disposable);
                var terrorPoint = FocusLastFightController.FindEasiestTerror(Storage.GetStorage(), UserInfo.GetUserInfo());
                if (terrorPoint != null)
                {
                    promise.Resolve(terrorPoint);
                }
                else
                {
                    // Rejects with a bare exception when no terror point is found after the
                    // reconnect.
                    promise.Reject(new Exception());
                }
            });

            // Raised after subscribing, so a reconnected event raised while the refresh is handled
            // is still caught.
            CommandsStreams.Main.OnNext(EVENT_REFRESH_TERRORS);

            return promise;
        }
    }
}
