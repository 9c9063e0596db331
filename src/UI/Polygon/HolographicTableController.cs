/*
 * Switches the objects on a holographic table between four display states by priority: base
 * defence unavailable, unviewed defence logs, units ready to upgrade, and no events. Each state
 * exposes an IsActive flag. Whenever any flag emits, UpdateCurrentState walks the list in that
 * order and enables the first active state, which turns on its own objects from the shared list
 * and turns off the rest. The states are built and subscribed in OnEnable and disposed in
 * OnDisable, so they live only while the table is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using static ServerData.Fight.Battle;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;
using Storage = ServerData.Storage;

namespace UI.Polygon
{
    public class HolographicTableController : MonoBehaviour
    {
        [Serializable]
        private sealed class HolographicTableStateCommonSettings
        {
            /// <summary>
            /// Every object any state may toggle; Enable only touches objects in this list.
            /// </summary>
            [SerializeField] private List<GameObject> _allObjects;

            public List<GameObject> AllObjects
            {
                get { return _allObjects; }
            }
        }
        
        [Serializable]
        private sealed class HolographicTableStateSettings
        {
            /// <summary>
            /// The subset of the shared objects that is on while this state shows.
            /// </summary>
            [SerializeField] private List<GameObject> _objectsToEnable;

            public List<GameObject> ObjectsToEnable
            {
                get { return _objectsToEnable; }
            }
        }

        /// <summary>
        /// Base for one display state: holds the shared and own object lists and an IsActive flag
        /// that starts false.
        /// </summary>
        private abstract class HolographicTableState : IDisposable
        {
            private readonly HolographicTableStateCommonSettings _commonSettings;
            private readonly HolographicTableStateSettings _settings;

            protected HolographicTableState(HolographicTableStateCommonSettings commonSettings, HolographicTableStateSettings settings)
            {
                _commonSettings = commonSettings;
                _settings = settings;
                IsActive = new Yarx.Subjects.UnityBehavior<bool>(false);
            }

            public Yarx.Subjects.UnityBehavior<bool> IsActive { get; private set; }

            public void Enable()
            {
                var allObjects = _commonSettings.AllObjects;
                var objectsToEnable = _settings.ObjectsToEnable;
                // An object in the shared list is active exactly when this state lists it, so
                // switching states needs no record of the previous one; Contains makes this a scan
                // of the state list for each object.
                foreach (var @object in allObjects)
                {
                    @object.SetActive(objectsToEnable.Contains(@object));
                }
            }

            public virtual void Dispose()
            {
            }
        }

        /// <summary>
        /// Adds nothing to the base, so its IsActive keeps the false given by the base constructor.
        /// </summary>
        private sealed class BaseDefenceUnavailableState : HolographicTableState
        {
            public BaseDefenceUnavailableState(HolographicTableStateCommonSettings commonSettings, HolographicTableStateSettings settings) : base(commonSettings, settings)
            {
            }
        }

        private sealed class UnviewedLogsAvailableState : HolographicTableState
        {
            /// <summary>
            /// Per-item subscriptions to IsViewed, keyed by history item id so removals can find
            /// and dispose them.
            /// </summary>
            private Dictionary<string, IDisposable>                                        _elementsSubscriptions = new Dictionary<string, IDisposable>();

            private IDisposable                                                            _itemsSubscription;
            private Yarx.Subjects.ReactiveList<BaseDefenceHistory.BaseDefenceHistoryItem> _items;

            public UnviewedLogsAvailableState(UserInfo userInfo, HolographicTableStateCommonSettings commonSettings, HolographicTableStateSettings settings) : base(commonSettings, settings)
            {
                _items = userInfo.BaseDefenceHistory.BaseDefenceHistoryItems;
                // Changes arrive as a list command plus the affected items and are handled in
                // OnItemsChange.
                _itemsSubscription = _items.Subscribe(OnItemsChange);
            }

            private void OnItemsChange(Yarx.Subjects.ReactiveListCommand command, BaseDefenceHistory.BaseDefenceHistoryItem[] items)
            {
                switch (command)
                {
                    case Yarx.Subjects.ReactiveListCommand.NewList:
                    case Yarx.Subjects.ReactiveListCommand.Add:
                    case Yarx.Subjects.ReactiveListCommand.AddRange:
                    case Yarx.Subjects.ReactiveListCommand.NewElements:
                        foreach (var item in items)
                        {
                            // Keyed by item id, so a repeated id disposes the earlier subscription
                            // before replacing the dictionary entry.
                            IDisposable previous;
                            if (_elementsSubscriptions.TryGetValue(item.Id, out previous))
                            {
                                previous.Dispose();
                            }
                            _elementsSubscriptions[item.Id] = item.IsViewed.Subscribe(OnViewedStateChanged);
                        }
                        break;
                    case Yarx.Subjects.ReactiveListCommand.Remove:
                    case Yarx.Subjects.ReactiveListCommand.Clear:
                        // Only items that still have an entry are disposed and removed; unknown
                        // ids are skipped.
                        foreach (var item in items)
                        {
                            IDisposable subscription;
                            if (_elementsSubscriptions.TryGetValue(item.Id, out subscription))
                            {
                                subscription.Dispose();
                                _elementsSubscriptions.Remove(item.Id);
                            }
                        }
                        break;
                }
            }

            private void OnViewedStateChanged(bool isViewed)
            {
                // Recomputed from the whole list instead of the passed value. The state stays
                // active while at least one item is unviewed, so one item turning viewed leaves it
                // active if another is still unviewed.
                IsActive.OnNext(_items.Any(i => !i.IsViewed.CurrentValue));
            }

            public override void Dispose()
            {
                // The list subscription goes first so no new element subscription is added while
                // the existing ones are disposed.
                Utils.DisposeAndSetNull(ref _itemsSubscription);
                foreach (var subscription in _elementsSubscriptions.Values)
                {
                    subscription.Dispose();
                }
                _elementsSubscriptions.Clear();
                _elementsSubscriptions = null;
                _items = null;
            }
        }

        private sealed class ReadyToUpgradeUnitsState : HolographicTableState
        {
            public ReadyToUpgradeUnitsState(UserInfo storage, HolographicTableStateCommonSettings commonSettings, HolographicTableStateSettings settings) : base(commonSettings, settings)
            {
                // Evaluated once when the state is built: true if any of the user's base units is
                // ReadyToUpgrade. It changes only when the table is enabled again.
                IsActive.OnNext(storage.BaseUnits.List.Any(unit => unit.BaseUnit.GetUpgradeState() == ServerData.BaseUnits.UpgradeState.ReadyToUpgrade));
            }
        }

        private sealed class NoEventsState : HolographicTableState
        {
            public NoEventsState(HolographicTableStateCommonSettings commonSettings, HolographicTableStateSettings settings) : base(commonSettings, settings)
            {
                // Always active and last in the list, so it is the fallback when no earlier state
                // is active, and UpdateCurrentState always finds a state to enable.
                IsActive.OnNext(true);
            }
        }

        [SerializeField] private HolographicTableStateCommonSettings  _commonSettings;
        [SerializeField] private HolographicTableStateSettings        _baseDefenceUnavailableStateSettings;
        [SerializeField] private HolographicTableStateSettings        _unviewedLogsAvailableStateSettings;
        [SerializeField] private HolographicTableStateSettings        _readyToUpgradeStateSettings;
        [SerializeField] private HolographicTableStateSettings        _noEventsStateSettings;
        
        private List<HolographicTableState>                           _states;
        private Yarx.CompositeDisposable                               _subscriptions;

        private void OnEnable()
        {
            var userInfo = UserInfo.GetUserInfo();
            // List order is the priority order; UpdateCurrentState enables the first active state,
            // so an earlier state wins over later ones.
            _states = new List<HolographicTableState>
            {
                new BaseDefenceUnavailableState(_commonSettings, _baseDefenceUnavailableStateSettings),
                new UnviewedLogsAvailableState(userInfo, _commonSettings, _unviewedLogsAvailableStateSettings),
                new ReadyToUpgradeUnitsState(userInfo, _commonSettings, _readyToUpgradeStateSettings),
                new NoEventsState(_commonSettings, _noEventsStateSettings)
            };

            _subscriptions = new Yarx.CompositeDisposable();
            foreach (var state in _states)
            {
                // Every state's flag feeds the same handler, which rechecks all states each time.
                _subscriptions.Add(state.IsActive.Subscribe(UpdateCurrentState));
            }
        }

        /// <summary>
        /// The argument is not used; the current value of each flag decides. For example, with logs
        /// unviewed and units ready to upgrade, the logs state is enabled and the loop stops there.
        /// </summary>
        private void UpdateCurrentState(bool isActive)
        {
            foreach (var state in _states)
            {
                if (!state.IsActive.CurrentValue)
                {
                    continue;
                }
                state.Enable();
                break;
            }
        }

        private void OnDisable()
        {
            // Subscriptions are disposed before the states, so no UpdateCurrentState runs while
            // the states are being torn down.
            Utils.DisposeAndSetNull(ref _subscriptions);
            foreach (var state in _states)
            {
                state.Dispose();
            }
            _states.Clear();
            _states = null;
        }
    }
}
