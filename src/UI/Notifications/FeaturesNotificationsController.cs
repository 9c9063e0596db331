/*
 * Drives the notification badges on the bottom scene buttons. Each button gets a boolean behaviour
 * whose value is written to the button animator, and six scene types have a dependency object that
 * decides whether their badge is on. The constructor subscribes those dependencies and sets the
 * initial values. After that, the state update event, interface locker changes and the back
 * command recompute the badges; the latter two first refresh every dependency. Dispose releases
 * the controller's subscriptions and then each dependency.
 */
using Assets.Scripts.Common;
using static UI.BottomConroller;
using ServerSide;
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Screens.Story;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using ServerData;

namespace UI.Notifications {
    public class FeaturesNotificationsController : IDisposable {
        public enum PriorityEntry {
            /// <summary>
            /// None is -1, so the real entries are numbered from 0 in declaration order.
            /// </summary>
            None = -1,
            CenterGorgonaDialog,
            CenterIncomingDialog,
            WorkshopNewArmor,
            LabReactorFull,
            LabTechnologies,
            WorkshopNewItemInProduction,
            HangarHasDroneResourses,
            HangarHasUnvisitedCompanion,
            HqVeronicaDialog,
            HqMail,
        }

        public const string EVENT_STATE_UPDATE = "FeaturesNotificationsController.EventStateUpdate";
        private const string ANIMATOR_KEY_IS_INFO_ENABLED = "isInfoEnabled";

        private readonly Dictionary<BaseSceneType, UnityBehavior<bool>> _sceneNotificationBehaviours = new Dictionary<BaseSceneType, UnityBehavior<bool>>();
        private CompositeDisposable _subscriptions;
        private Dictionary<BaseSceneType, INotificationDependency> _dependencies;
        private UserInfo _userInfo;
        private List<BottomConroller.BaseScene> _buttons;
        private Storage _storage;

        public FeaturesNotificationsController(List<BottomConroller.BaseScene> buttons)
        {
            _buttons = buttons;
            _userInfo = UserInfo.GetUserInfo();
            _subscriptions = new CompositeDisposable();
            _storage = Storage.GetStorage();

            MarkStartItemsAsViewedIfNeed();

            _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_STATE_UPDATE, OnEventStateUpdate));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<InterfaceLockersState.UnlockableItems, bool>("InterfaceLockersState.EventStateChenged", OnInterfaceLockersStateChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("UIManager.back", Refresh));

            // Buttons must have distinct scene types, because Dictionary.Add throws on a duplicate
            // key.
            foreach (var button in buttons)
                _sceneNotificationBehaviours.Add(button.SceneType, new UnityBehavior<bool>(false));

            _dependencies = new Dictionary<BaseSceneType, INotificationDependency>
            {
                { BaseSceneType.Center, new CenterNotificationDependency() },
                { BaseSceneType.Production, new WorkshopNotificationDependency() },
                { BaseSceneType.Hangar, new HangarNotificationDependency() },
                { BaseSceneType.Lab, new LabNotificationDependency() },
                { BaseSceneType.Hq, new HqNotificationDependency() },
                { BaseSceneType.Polygon, new PolygonNotificationDependency() },
            };

            foreach (var behaviourPair in _sceneNotificationBehaviours)
            {
                var scene = behaviourPair.Key;

                // The behaviour only carries its value to the animator. The button is looked up by
                // scene type each time, and a missing button is ignored.
                _subscriptions.Add(behaviourPair.Value.Subscribe(value =>
                {
                    var sceneButton = buttons.Find(baseScene => baseScene.SceneType == scene);
                    if (sceneButton == null) return;

                    sceneButton.ButtonAnimator.SetBool(ANIMATOR_KEY_IS_INFO_ENABLED, value);
                }));

                // Scenes without a dependency keep a false badge.
                if (_dependencies.ContainsKey(scene))
                {
                    // Subscribing loads each dependency's user info and refreshes it, so the
                    // IsActive call below reads current data.
                    _dependencies[scene].SubscribeForRelatedItems();
                    behaviourPair.Value.OnNext(_dependencies[scene].IsActive());
                }
            }
        }

        private void MarkStartItemsAsViewedIfNeed()
        {
            // Gathers the weapons and armors granted by level 1 bonuses.
            var firstLevel = _storage.Levels.FindValue(levels => levels.Level == 1);
            var items = new List<Item>();

            foreach (var bonus in firstLevel.Bonus)
            {
                if (bonus.DataIsBonus())
                    items.AddRange(bonus.DataAsBonus().Bonus.GetWeaponsAndArmors());
            }

            // If the first such item is already viewed, the whole set is taken as already marked,
            // so the marking happens once. With no items, nothing is done.
            if (items.Count > 0 && items.First().IsViewed())
                return;

            foreach (var item in items)
                item.MarkAsVieved();
        }

        public PriorityEntry GetCameraFocusPriorityEntry(BaseSceneType sceneType)
        {
            // The indexer throws KeyNotFoundException for a scene type without a dependency, so
            // only the six listed types may be passed.
            var dependency = _dependencies[sceneType];
            return dependency.IsActive() ? dependency.GetCameraPriorityItem() : PriorityEntry.None;
        }

        private void Refresh()
        {
            foreach (var pair in _dependencies)
                pair.Value.Refresh();

            // Recomputes the badges, since Refresh on the center and hangar dependencies only
            // updates their flags.
            OnEventStateUpdate();
        }

        private void OnInterfaceLockersStateChanged(InterfaceLockersState.UnlockableItems item, bool unlocked)
        {
            Refresh();
        }

        private void OnEventStateUpdate()
        {
            foreach (KeyValuePair<BaseSceneType, UnityBehavior<bool>> pair in _sceneNotificationBehaviours)
            {
                var sceneType = pair.Key;
                var isActive = _dependencies.ContainsKey(sceneType) && _dependencies[sceneType].IsActive();

                // Pushing the opposite value first makes the last push differ from the one before
                // it. Subscribers that react only to changes then still rewrite the animator, even
                // when isActive did not change.
                pair.Value.OnNext(!isActive);
                pair.Value.OnNext(isActive);

                var scene = _buttons.Find(baseScene => baseScene.SceneType == sceneType);
                if (scene == null) return;

                var interfaceLocker = scene.ButtonAnimator.gameObject.GetComponent<InterfaceLocker>();
                // A button whose interface locker item is still locked keeps its badge off,
                // whatever the dependency says.
                if (interfaceLocker != null && !_userInfo.InteraceLockerState.IsItemUnlocked(interfaceLocker.Item))
                {
                    scene.ButtonAnimator.SetBool(ANIMATOR_KEY_IS_INFO_ENABLED, false);
                }
            }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);

            foreach (var dependency in _dependencies.Values)
                dependency.Dispose();
        }
    }
}
