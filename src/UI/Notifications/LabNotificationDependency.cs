/*
 * Tracks whether the lab feature needs a notification. It raises a flag for each of four cases:
 * the reactor is at or over capacity, any user technology is unvisited, there is an unvisited tech
 * discount, or any technology has finished learning. SubscribeForRelatedItems must run first. It
 * fetches user info, storage and the reactor, subscribes to their changes and computes the first
 * flag values through Refresh. Each handler recomputes the flags it affects and publishes
 * "FeaturesNotificationsController.EventStateUpdate", so the controller can re-read IsActive and
 * GetCameraPriorityItem. Dispose releases every subscription.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Yarx;
using Yarx.Subjects;

namespace UI.Notifications
{
    public class LabNotificationDependency : INotificationDependency, IDisposable
    {
        private UserInfo _userInfo;
        private Storage _storage;

        /// <summary>
        /// Holds every subscription made in SubscribeForRelatedItems, so a single Dispose call
        /// releases them all and sets the field to null.
        /// </summary>
        private CompositeDisposable _subscriptions;

        // Result Parameters
        private ReactorInfo _reactor;
        private bool _hasFullReactor;
        private bool _hasNewUnviewedTech;
        private bool _hasUnviewedTechDiscount;
        private bool _hasLearnedTech;

        /// <summary>
        /// The flags are only as current as the last handler or Refresh call; nothing is recomputed
        /// here.
        /// </summary>
        public bool IsActive() =>
            _hasFullReactor || _hasNewUnviewedTech || _hasUnviewedTechDiscount || _hasLearnedTech;

        public FeaturesNotificationsController.PriorityEntry GetCameraPriorityItem()
        {
            // A full reactor outranks every technology state. For example, a full reactor plus an
            // unvisited technology yields LabReactorFull.
            if (_hasFullReactor)
            {
                return FeaturesNotificationsController.PriorityEntry.LabReactorFull;
            }

            return _hasNewUnviewedTech || _hasUnviewedTechDiscount || _hasLearnedTech
                ? FeaturesNotificationsController.PriorityEntry.LabTechnologies
                : FeaturesNotificationsController.PriorityEntry.None;
        }

        /// <summary>
        /// Recomputes all four flags without publishing the update event; callers that need the
        /// controller to react publish it themselves.
        /// </summary>
        public void Refresh()
        {
            // Counts as full once the collected count reaches capacity. With capacity 100, a count
            // of 100 or more gives true and 99 gives false.
            _hasFullReactor = _reactor.GetCollectedCount() >= _reactor.ReactorSettings.Capacity;
            _hasNewUnviewedTech = _userInfo.Technologies.Any(tech =>
                tech.StorageTech.LearningState.CurrentValue == Technology.LearningStateE.Unvisited);
            _hasUnviewedTechDiscount = _userInfo.HasTechUnvisitedDiscount();
            _hasLearnedTech = _userInfo.Technologies.Any(tech =>
                tech.StorageTech.LearningState.CurrentValue == Technology.LearningStateE.LearningComplete);
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void SubscribeForRelatedItems()
        {
            // The reactor must be stored before any subscription is made, because the reactor
            // handlers read _reactor.
            _userInfo = UserInfo.GetUserInfo();
            _storage = Storage.GetStorage();
            _subscriptions = new CompositeDisposable();
            _reactor = _userInfo.Buildings.ReactorController.Reactor;

            _subscriptions.Add(
                _reactor.Collected.Subscribe(OnReactorCollectedChange));
            _subscriptions.Add(
                _userInfo.Level.Subscribe(OnUserLevelUpdate));
            _subscriptions.Add(
                _userInfo.Technologies.Subscribe(OnTechChanged));
            _subscriptions.Add(
                CommandsStreams.Main.Subscribe("ReactorEvents.ResourcesCollected", OnEventResourcesCollected));
            // Subscribes to the learning state of every technology in storage, not only the
            // user's. A state change on any stored technology therefore rescans the user's list.
            foreach (var tech in _storage.Technologys.Values)
            {
                _subscriptions.Add(tech.LearningState.Subscribe(OnTechLearningStateChanged));
            }

            // A change in any currency count runs a full Refresh and publishes an update.
            foreach (var money in _userInfo.Money)
            {
                _subscriptions.Add(money.Count.Subscribe(OnMoneyCountChange));
            }

            // Sets the first flag values without publishing the update event.
            Refresh();
        }

        /// <summary>
        /// Reached through the named reactor command rather than a direct call; it recomputes only
        /// the full-reactor flag.
        /// </summary>
        [UsedImplicitly]
        private void OnEventResourcesCollected()
        {
            _hasFullReactor = _reactor.GetCollectedCount() >= _reactor.ReactorSettings.Capacity;
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnMoneyCountChange(int value)
        {
            Refresh();
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnTechLearningStateChanged(Technology.LearningStateE state)
        {
            // The state argument is ignored; the three technology flags are rescanned over the
            // user's technologies.
            _hasNewUnviewedTech = _userInfo.Technologies.Any(tech =>
                tech.StorageTech.LearningState.CurrentValue == Technology.LearningStateE.Unvisited);
            _hasUnviewedTechDiscount = _userInfo.HasTechUnvisitedDiscount();
            _hasLearnedTech = _userInfo.Technologies.Any(tech =>
                tech.StorageTech.LearningState.CurrentValue == Technology.LearningStateE.LearningComplete);
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnTechChanged(ReactiveListCommand command, UserInfo.Technology[] technologies)
        {
            _hasNewUnviewedTech = _userInfo.Technologies.Any(tech =>
                tech.StorageTech.LearningState.CurrentValue == Technology.LearningStateE.Unvisited);
            _hasUnviewedTechDiscount = _userInfo.HasTechUnvisitedDiscount();
            _hasLearnedTech = _userInfo.Technologies.Any(tech =>
                tech.StorageTech.LearningState.CurrentValue == Technology.LearningStateE.LearningComplete);
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnUserLevelUpdate(int level)
        {
            // Level changes recompute the unvisited and discount flags but leave _hasLearnedTech
            // at its previous value.
            _hasNewUnviewedTech = _userInfo.Technologies.Any(tech =>
                tech.StorageTech.LearningState.CurrentValue == Technology.LearningStateE.Unvisited);
            _hasUnviewedTechDiscount = _userInfo.HasTechUnvisitedDiscount();
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }

        private void OnReactorCollectedChange(int value)
        {
            // Uses the same capacity rule as Refresh, so the reactor flag stays consistent
            // whichever path sets it.
            _hasFullReactor = _reactor.GetCollectedCount() >= _reactor.ReactorSettings.Capacity;
            CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
        }
    }
}
