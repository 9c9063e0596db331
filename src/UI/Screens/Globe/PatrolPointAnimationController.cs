/*
 * Shows a set of patrol animation objects while any of the user's companions has a PointId equal
 * to this hex's data Id. OnEnable subscribes to the hex's observable point id. Each emission
 * throws away the previous SubscriptionCore and builds a new one, which follows the user's
 * companion list and each companion's PointId. Whenever a tracked PointId emits, the core runs
 * CheckCompanions over the whole list and passes the result to SetPatrolAnimationState. OnDisable
 * disposes both the point id subscription and the core.
 */
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Screens.BaseMission;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Globe
{
    public class PatrolPointAnimationController : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _patrolAnimationRoots;
        [SerializeField]
        private GlobeHex _globeHex;

        private CompositeDisposable _subscriptions;
        private IDisposable _pointIdSubscription;

        private void OnEnable()
        {
            // With no roots there is nothing to toggle, so no subscription is made.
            if (_patrolAnimationRoots == null || _patrolAnimationRoots.Length <= 0) return;

            if (_globeHex == null)
            {
                Debug.LogError("Could not retrieve sector ID", gameObject);
                return;
            }

            _pointIdSubscription = _globeHex.ObservablePointId.Subscribe(OnPointIdChange);
        }

        private void OnPointIdChange(int pointId)
        {
            // Disposes the core built for the previous point id before a new one is made, so an
            // old core cannot go on toggling the roots.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
                {
                    new SubscriptionCore(UserInfo.GetUserInfo().Companions, CheckCompanions, SetPatrolAnimationState)
                };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _pointIdSubscription);
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private bool CheckCompanions(IEnumerable<CompanionInfo> companions)
        {
            // Without hex data the check is false, which hides every root.
            if (_globeHex.Data == null) return false;

            var sectorId = _globeHex.Data.Id;

            // Example: companions at points 3 and 7 on a hex whose Id is 7 give true. When the
            // second companion moves to 4, the result becomes false.
            return companions.Any(companion => companion.PointId.CurrentValue == sectorId);
        }

        private void SetPatrolAnimationState(bool enable)
        {
            foreach (var root in _patrolAnimationRoots)
            {
                root.gameObject.SetActive(enable);
            }
        }

        /// <summary>
        /// Keeps one PointId subscription for each companion in the list. Any PointId emission
        /// re-runs the predicate over the full list and passes the result to the callback.
        /// </summary>
        private sealed class SubscriptionCore : IDisposable
        {
            private IDisposable _companionsSubscription;
            private Action _onUpdate;
            private readonly Dictionary<CompanionInfo, IDisposable> _patrolPointsSubscriptions = new Dictionary<CompanionInfo, IDisposable>();

            public SubscriptionCore(ReactiveList<CompanionInfo> companions, Func<IEnumerable<CompanionInfo>, bool> predicate, Action<bool> onUpdate)
            {
                // The predicate runs over the whole companion list on every call, not only over
                // the companion that changed.
                _onUpdate = () => onUpdate(predicate(companions));
                _companionsSubscription = companions.Subscribe(OnCompanionsUpdate);
            }

            private void OnCompanionsUpdate(ReactiveListCommand command, CompanionInfo[] companions)
            {
                switch (command)
                {
                    case ReactiveListCommand.NewList:
                    case ReactiveListCommand.Add:
                    case ReactiveListCommand.AddRange:
                    case ReactiveListCommand.NewElements:
                        foreach (var companion in companions)
                        {
                            // Guards against a second subscription when a NewList or NewElements
                            // command delivers a companion that is already tracked.
                            if (!_patrolPointsSubscriptions.ContainsKey(companion))
                            {
                                _patrolPointsSubscriptions[companion] = companion.PointId.Subscribe(_ => _onUpdate());
                            }
                        }
                        break;
                    // Remove and Clear pass the affected companions. Only companions that are
                    // tracked are disposed and dropped from the dictionary.
                    case ReactiveListCommand.Remove:
                    case ReactiveListCommand.Clear:
                        foreach (var companion in companions)
                        {
                            if (_patrolPointsSubscriptions.ContainsKey(companion))
                            {
                                _patrolPointsSubscriptions[companion].Dispose();
                                _patrolPointsSubscriptions.Remove(companion);
                            }
                        }
                        break;
                }
            }

            public void Dispose()
            {
                Utils.DisposeAndSetNull(ref _companionsSubscription);
                Utils.DisposeAndSetNull(ref _onUpdate);
                // Releases every per-companion PointId subscription and empties the dictionary.
                foreach (var patrolPointSubscription in _patrolPointsSubscriptions.Values)
                {
                    patrolPointSubscription.Dispose();
                }
                _patrolPointsSubscriptions.Clear();
            }
        }
    }
}
