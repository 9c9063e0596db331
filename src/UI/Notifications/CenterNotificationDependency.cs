/*
 * Decides whether the center scene button shows a notification badge, from four flags: a pending
 * incoming dialog, an unlocked Gorgona task, unviewed base defence logs or upgrade-ready base
 * units, and a newly answered support ticket. SubscribeForRelatedItems must run first, since it
 * loads the user info that Refresh and the handlers read. After that, dialog and locker events
 * update single flags and publish the controller's state update event. Other listeners can fetch
 * the shared state object through the get-state event.
 */
using Assets.Scripts.Common;
using ServerSide;
using System;
using System.Linq;
using Yarx;
using Yarx.Subjects;

namespace UI.Notifications
{
    public class CenterNotificationDependency : INotificationDependency
    {
        public const string EVENT_GET_STATE = "CenterNotificationDependency.EVENT_GET_STATE";

        public class CenterState
        {
            private readonly ISupportTicketNotificationManager _supportTicketNotificationManager = new SupportTicketNotificationManager();

            public readonly UnityBehavior<bool> HasIncomingDialog = new UnityBehavior<bool>(false);
            public readonly UnityBehavior<bool> HasGorgonaDialog = new UnityBehavior<bool>(false);
            public readonly UnityBehavior<bool> HasUnviewedBaseDefenceHistoryLogs = new UnityBehavior<bool>(false);

            public ISupportTicketNotificationManager SupportTicketNotificationManager
            {
                get { return _supportTicketNotificationManager; }
            }

            public bool IsActive()
            {
                return HasIncomingDialog.CurrentValue || HasGorgonaDialog.CurrentValue || HasUnviewedBaseDefenceHistoryLogs.CurrentValue || SupportTicketNotificationManager.HasNewAnsweredSupportTicket.CurrentValue;
            }
        }

        private readonly CenterState _state = new CenterState();

        private CompositeDisposable _subscriptions;
        private UserInfo _userInfo;

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public bool IsActive()
        {
            return _state.IsActive();
        }

        /// <summary>
        /// Only the two dialog flags map to a camera target, and Gorgona wins when both are set.
        /// Logs or tickets alone give None even though IsActive is true.
        /// </summary>
        public FeaturesNotificationsController.PriorityEntry GetCameraPriorityItem()
        {
            if (_state.HasGorgonaDialog.CurrentValue)
                return FeaturesNotificationsController.PriorityEntry.CenterGorgonaDialog;

            if (_state.HasIncomingDialog.CurrentValue)
                return FeaturesNotificationsController.PriorityEntry.CenterIncomingDialog;

            return FeaturesNotificationsController.PriorityEntry.None;
        }

        /// <summary>
        /// Reads _userInfo, so it throws a NullReferenceException if called before
        /// SubscribeForRelatedItems. Unlike the event handlers, it does not publish a state update
        /// itself.
        /// </summary>
        public void Refresh()
        {
            _state.HasIncomingDialog.OnNext(_userInfo.PeekDialog() > 0);
            _state.HasGorgonaDialog.OnNext(_userInfo.InteraceLockerState.IsItemUnlocked(InterfaceLockersState.UnlockableItems.GorgonaTask));
            _state.HasUnviewedBaseDefenceHistoryLogs.OnNext(CheckUnviewedBaseDefenceHistoryLogs());
            _state.SupportTicketNotificationManager.CheckNewTickets();
        }

        private bool CheckUnviewedBaseDefenceHistoryLogs()
        {
            // Also true when no history entry is unviewed but some base unit is ready to upgrade.
            return _userInfo.BaseDefenceHistory.BaseDefenceHistoryItems.Any(i => !i.IsViewed.CurrentValue) ||
                   _userInfo.BaseUnits.List.Any(u => u.BaseUnit.GetUpgradeState() == ServerData.BaseUnits.UpgradeState.ReadyToUpgrade);
        }

        public void SubscribeForRelatedItems()
        {
            _userInfo = UserInfo.GetUserInfo();

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Action<CenterState>>(EVENT_GET_STATE, OnEventGetState),
                CommandsStreams.Main.Subscribe("IncomingDialogManager.EventRefresh", OnIncomingDialogRefresh),
                CommandsStreams.Main.Subscribe<InterfaceLockersState.UnlockableItems, bool>("InterfaceLockersState.EventStateChenged", OnInterfaceLockersStateChanged)
            };

            Refresh();
        }

        /// <summary>
        /// Hands the caller the live state object this dependency keeps updating, so the caller can
        /// subscribe to its flags.
        /// </summary>
        private void OnEventGetState(Action<CenterState> callback)
        {
            callback(_state);
        }

        private void OnInterfaceLockersStateChanged(InterfaceLockersState.UnlockableItems item, bool unlocked)
        {
            // Only the Gorgona task lock affects this dependency; the controller handles every
            // locker change with its own full refresh.
            if (item != InterfaceLockersState.UnlockableItems.GorgonaTask) return;
            _state.HasGorgonaDialog.OnNext(_userInfo.InteraceLockerState.IsItemUnlocked(InterfaceLockersState.UnlockableItems.GorgonaTask));
            CommandsStreams.Main.OnNext(FeaturesNotificationsController.EVENT_STATE_UPDATE);
        }

        private void OnIncomingDialogRefresh()
        {
            _state.HasIncomingDialog.OnNext(_userInfo.PeekDialog() > 0);
            // Publishing makes the controller recompute every scene badge, not just the center
            // one.
            CommandsStreams.Main.OnNext(FeaturesNotificationsController.EVENT_STATE_UPDATE);
        }
    }
}
