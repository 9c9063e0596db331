/*
 * Decides whether the hangar scene button shows a badge, from two flags: some drone holds
 * resources, or some companion has not been visited. SubscribeForRelatedItems loads the user info,
 * listens for drone updates, companion list changes, item visits and interface locker changes, and
 * then runs Refresh. Each handler recomputes the flags it affects and publishes the controller's
 * state update event so the badges are redrawn. Other code can obtain the shared flags through the
 * get-state event.
 */
using System;
using System.Linq;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Yarx;
using Yarx.Subjects;
using Assets.Scripts.Common;

namespace UI.Notifications
{
    public class HangarNotificationDependency : INotificationDependency
    {
        public const string EVENT_GET_STATE = "HangarNotificationDependency.EVENT_GET_STATE";

        public class HangarState
        {
            public readonly UnityBehavior<bool> HasDroneResourses = new UnityBehavior<bool>(false);
            public readonly UnityBehavior<bool> HasUnvisitedCompanion = new UnityBehavior<bool>(false);
        }

        private CompositeDisposable _subscriptions;
        private UserInfo _userInfo;
        private readonly HangarState _state = new HangarState();

        public bool IsActive()
        {
            return _state.HasDroneResourses.CurrentValue || _state.HasUnvisitedCompanion.CurrentValue;
        }

        public FeaturesNotificationsController.PriorityEntry GetCameraPriorityItem()
        {
            // Drone resources take priority over an unvisited companion when both are set.
            if (_state.HasDroneResourses.CurrentValue) return FeaturesNotificationsController.PriorityEntry.HangarHasDroneResourses;
            if (_state.HasUnvisitedCompanion.CurrentValue) return FeaturesNotificationsController.PriorityEntry.HangarHasUnvisitedCompanion;

            return FeaturesNotificationsController.PriorityEntry.None;
        }

        /// <summary>
        /// Needs _userInfo from SubscribeForRelatedItems and does not publish a state update; the
        /// controller does that after refreshing.
        /// </summary>
        public void Refresh()
        {
            _state.HasDroneResourses.OnNext(_userInfo.Drones.HasDronesWithResources());
            // With no companions, Any returns false, so the flag is cleared.
            _state.HasUnvisitedCompanion.OnNext(_userInfo.Companions.Any(info => !info.Item.IsVisited()));
        }

        public void Dispose()
        {
            // Releases only the event subscriptions; the state behaviours keep their last values.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void SubscribeForRelatedItems()
        {
            _userInfo = UserInfo.GetUserInfo();
            _subscriptions = new CompositeDisposable();
            _subscriptions
                .Add(CommandsStreams.Main.Subscribe<Action<HangarState>>(EVENT_GET_STATE, OnEventGetState));

            _subscriptions.Add(CommandsStreams.Main.Subscribe("DronesServerInformations.Updated", OnDronesUpdated));
            _subscriptions.Add(_userInfo.Companions.Subscribe(OnCompanionsChange));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Item>("Item.EventItemVisited", OnItemVisited));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<InterfaceLockersState.UnlockableItems, bool>("InterfaceLockersState.EventStateChenged", OnInterfaceLockersStateChanged));

            Refresh();
        }

        private void OnInterfaceLockersStateChanged(InterfaceLockersState.UnlockableItems item, bool unlocked)
        {
            // Recomputes both flags whatever item changed, then asks for a redraw.
            _state.HasDroneResourses.OnNext(_userInfo.Drones.HasDronesWithResources());
            _state.HasUnvisitedCompanion.OnNext(_userInfo.Companions.Any(info => !info.Item.IsVisited()));
            CommandsStreams.Main.OnNext(FeaturesNotificationsController.EVENT_STATE_UPDATE);
        }

        private void OnEventGetState(Action<HangarState> callback)
        {
            // Gives the caller the same state instance this dependency updates.
            callback(_state);
        }

        private void OnItemVisited(Item item)
        {
            // A visit to an item that is not a companion cannot change either flag.
            if (!item.IsCompanion()) return;
            _state.HasUnvisitedCompanion.OnNext(_userInfo.Companions.Any(info => !info.Item.IsVisited()));
            CommandsStreams.Main.OnNext(FeaturesNotificationsController.EVENT_STATE_UPDATE);
        }

        private void OnCompanionsChange(ReactiveListCommand command, CompanionInfo[] companions)
        {
            // The command and the changed entries are not used; the whole list is scanned again.
            _state.HasUnvisitedCompanion.OnNext(_userInfo.Companions.Any(info => !info.Item.IsVisited()));
            CommandsStreams.Main.OnNext(FeaturesNotificationsController.EVENT_STATE_UPDATE);
        }

        private void OnDronesUpdated()
        {
            _state.HasDroneResourses.OnNext(_userInfo.Drones.HasDronesWithResources());
            CommandsStreams.Main.OnNext(FeaturesNotificationsController.EVENT_STATE_UPDATE);
        }
    }
}
