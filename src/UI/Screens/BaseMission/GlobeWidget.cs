/*
 * Drives the globe on the base-mission screen. It decides which group of points is shown and
 * either focuses the globe on one point or lets an Animator spin it. On enable it builds point
 * collections grouped by a priority read from RecommendSettings. It subscribes to a visibility
 * command and to animator-state mementos, then runs UpdatePointsVisibility once. Each update shows
 * only the highest-priority group that has a visible collection, rotates the globe to that group's
 * target point, and announces the target point's id one frame later. OnDisable disposes the
 * subscriptions and every collection, and the next OnEnable builds them all again.
 */
using Common.Scheduler;
using ServerData;
using ServerSide;
using UnityEngine;
using Assets.Scripts.Common;
using System.Collections.Generic;
using System.Linq;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.BaseMission
{
    public class GlobeWidget : MonoBehaviour
    {
        /// <summary>
        /// Published with the focused point's id, or -1 when the globe returns to spinning. The
        /// event is sent one frame late through the scheduler.
        /// </summary>
        public const string EVENT_TARGET_POINT_CHANGED = "GlobeWidget.TargetPointChanged";

        [SerializeField]
        private GlobeView _globeView;

        [SerializeField]
        private GlobeWidgetRotationController _rotationController;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private float _rotationDuration = 3.0f;

        private Storage _storage;

        /// <summary>
        /// Maps a priority to the collections in that tier. The terror tier holds terror,
        /// failed-terror, mission and enemy-base collections.
        /// </summary>
        private Dictionary<int, IEnumerable<GlobePointsCollection>> _pointsCollections;

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Latest memento received from GlobeWidgetRotationOriginator. It is kept across
        /// disable/enable so the spin animation can resume where it was.
        /// </summary>
        private GlobeWidgetRotationOriginator.AnimatorStateMemento _animatorStateMemento;

        // public API ////////////////////////////////////////////////////////

        public bool IsInRotationMode
        {
            // The enabled Animator is the spinning mode. Focusing on a point turns the Animator
            // off.
            get { return _animator.enabled; }
        }

        // unity lifecycle ///////////////////////////////////////////////////

        private void OnEnable()
        {
            _storage = Storage.GetStorage();
            UserInfo userInfo = UserInfo.GetUserInfo();
            // Priorities are used as dictionary keys, so two types with equal priority make this
            // initializer throw. Types absent from the settings each get a distinct value above
            // Count.
            _pointsCollections = new Dictionary<int, IEnumerable<GlobePointsCollection>>
            {
                {
                    GetPriority(RecommendSettings.GlobeWidgetPointsPriorityItem.TypesE.terror),
                    new GlobePointsCollection[]
                    {
                        new TerrorPointsCollection(userInfo, _storage, _globeView, userInfo.TerrorInfo.Points),
                        new FailedTerrorPointsCollection(userInfo, _storage, _globeView, userInfo.FailedTerrors.Points),
                        new MissionPointsCollection(userInfo, _storage, _globeView),
                        new EnemyBasePointsCollection(userInfo, _storage, _globeView, userInfo.EnemyBases.Points)
                    }
                },
                {
                    GetPriority(RecommendSettings.GlobeWidgetPointsPriorityItem.TypesE.mine),
                    new MinePointsCollection[] { new MinePointsCollection(userInfo, _storage, _globeView, userInfo.Mines.Points) }
                },
                {
                    GetPriority(RecommendSettings.GlobeWidgetPointsPriorityItem.TypesE.stash),
                    new StashPointsCollection[] { new StashPointsCollection(userInfo, _storage, _globeView, userInfo.Stashes.Points) }
                },
                {
                    GetPriority(RecommendSettings.GlobeWidgetPointsPriorityItem.TypesE.pvp),
                    new PvpPointsCollection[] { new PvpPointsCollection(userInfo, _storage, _globeView) }
                }
            };

            // The second command name is the same string as
            // GlobeWidgetRotationOriginator.EVENT_SET_MEMENTO.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("GlobePointsCollection.UpdatePointsVisibility", (Callback<bool>)UpdatePointsVisibility),
                CommandsStreams.Main.Subscribe("GlobeWidgetRotationOriginator.GetMemento",     (Callback<GlobeWidgetRotationOriginator.AnimatorStateMemento>)OnMementoSet)
            };

            // Applies the initial visibility without animation, so the globe opens already focused
            // or already spinning.
            UpdatePointsVisibility(immediate: true);

            // This runs after UpdatePointsVisibility. The state is therefore restored only when
            // nothing was focused and the Animator was left enabled.
            if (_animator.isActiveAndEnabled && _animatorStateMemento != null)
            {
                _animatorStateMemento.Restore(_animator);
            }
        }

        private void OnDisable()
        {
            // Subscriptions are disposed before the collections, so a late visibility command
            // cannot reach collections that are already disposed.
            Utils.DisposeAndSetNull(ref _subscriptions);
            
            foreach (var pointsCollection in _pointsCollections.Values)
            {
                foreach (var collection in pointsCollection)
                {
                    collection.Dispose();
                }
            }

            // The dictionary is emptied, and OnEnable assigns a fresh one.
            _pointsCollections.Clear();
        }

        // public static methods /////////////////////////////////////////////

        public static bool TryGetTargetPoint(out Vector2 targetPointRotation)
        {
            // Static, so it works without a widget instance. It reads only current user data and
            // settings, not any collection's visibility state.
            var userInfo = UserInfo.GetUserInfo();
            var storage = Storage.GetStorage();

            // Candidate stash: the one with the latest TimeEnd among stashes with no drone sent.
            var visibleStash = userInfo.Stashes.Points
                .Where(s => !s.HasSentDrone)
                .OrderByDescending(s => s.TimeEnd)
                .Select(s => storage.GlobePoints[s.GlobePointId])
                .FirstOrDefault();

            // Candidate arena: the current challenge point, but only while the challenge is
            // active.
            var visibleArena = userInfo.PvpChallenge.IsActive.CurrentValue
                ? storage.GlobePoints[userInfo.PvpChallenge.PointId.CurrentValue]
                : null;

            // Candidate mine: the attacked mine with the latest AttackTimeStart. The same rule is
            // used in MinePointsCollection.
            var start = userInfo.Mines.Points.Where(m => m.AttackInformation.IsAttacked.CurrentValue).ToList();
            var visibleMine = start.OrderByDescending(m => m.AttackInformation.AttackTimeStart)
                .Select(m => storage.GlobePoints[m.GlobePointId])
                .FirstOrDefault();

            var visiblePointsCollections = new Dictionary<int, GlobePoints>
            {
                { GetPriority(storage, RecommendSettings.GlobeWidgetPointsPriorityItem.TypesE.stash), visibleStash },
                { GetPriority(storage, RecommendSettings.GlobeWidgetPointsPriorityItem.TypesE.pvp),   visibleArena },
                { GetPriority(storage, RecommendSettings.GlobeWidgetPointsPriorityItem.TypesE.mine),  visibleMine }
            };

            // The highest priority with a candidate wins. For example, with settings ordered
            // terror, mine, pvp, stash (priorities 4, 3, 2, 1), an active arena and an attacked
            // mine give the mine. Terror points are never candidates here.
            GlobePoints targetPoint = visiblePointsCollections
                .OrderByDescending(p => p.Key)
                .Select(p => p.Value)
                .FirstOrDefault(p => p != null);

            if (targetPoint != null)
            {
                targetPointRotation = targetPoint.Rotation;
                return true;
            }

            targetPointRotation = Vector2.zero;
            return false;
        }

        // private methods ///////////////////////////////////////////////////

        private void UpdatePointsVisibility(bool immediate = true)
        {
            // Lists the tiers in which at least one collection reports itself visible.
            var priorities = _pointsCollections
                .Where(p => p.Value.Any(c => c.IsVisible))
                .Select(p => p.Key)
                .ToArray();

            // Unity's Mathf.Max returns 0 for an empty array, so 0 means no tier has anything
            // visible.
            int maxPriority = Mathf.Max(priorities);

            foreach (var p in _pointsCollections)
            {
                foreach (var collection in p.Value)
                {
                    // Every collection is toggled on each call. Only collections in the winning
                    // tier are shown; all others are hidden.
                    collection.TogglePointsVisibility(p.Key == maxPriority, immediate);
                }
            }

            // The lowest possible priority is 1, for the last settings entry. That tier is focused
            // like any other; only 0 (nothing visible) leaves the globe spinning.
            if (maxPriority > 0)
            {
                // The Animator is switched off first, so it stops driving the globe once the
                // controller takes over the rotation.
                _animator.enabled = false;

                var currentPriorityPointCollection = _pointsCollections[maxPriority];
                // Inside the tier, the first visible collection in declaration order supplies the
                // target. In the terror tier, a terror therefore comes before a failed terror, a
                // mission or an enemy base.
                var targetPoint = currentPriorityPointCollection.First(c => c.IsVisible).TargetGlobePoint;

                if (immediate)
                {
                    _rotationController.FocusOnPoint(targetPoint);
                }
                else
                {
                    // The animated focus lerps over _rotationDuration seconds through a coroutine
                    // on the rotation controller.
                    _rotationController.FocusOnPoint(targetPoint, _rotationDuration);
                }

                NotifyOnTargetPointChnage(targetPoint.Data.Id);
            }
            else
            {
                // If the globe is already spinning, nothing is done. Repeated calls with nothing
                // visible neither reset the rotation again nor send -1 again.
                if (!IsInRotationMode)
                {
                    if (immediate)
                    {
                        _rotationController.ResetRotation();
                        _animator.enabled = true;
                    }
                    else
                    {
                        // The Animator is turned back on only after the globe reaches its reset
                        // orientation.
                        _rotationController.ResetRotation(_rotationDuration, () => _animator.enabled = true);
                    }

                    // -1 tells listeners that no point is targeted.
                    NotifyOnTargetPointChnage(-1);
                }
            }
        }

        private int GetPriority(RecommendSettings.GlobeWidgetPointsPriorityItem.TypesE type)
        {
            return GetPriority(_storage, type);
        }

        private static int GetPriority(Storage storage, RecommendSettings.GlobeWidgetPointsPriorityItem.TypesE type)
        {
            List<RecommendSettings.GlobeWidgetPointsPriorityItem> priorities = storage.RecommendSettings.GlobeWidgetPointsPriority;
            var priorityItem = priorities.Find(p => p.Type == type);

            // Earlier entries rank higher. With 4 entries, index 0 gives 4 and index 3 gives 1. A
            // missing type gets Count+1 plus its enum position, above every listed type.
            int index = priorities.IndexOf(priorityItem);
            if (index < 0)
            {
                return priorities.Count + 1 + (int)type;
            }
            return priorities.Count - index;
        }

        private void NotifyOnTargetPointChnage(int targetPointId)
        {
            // The event is wrapped in a next-frame action, so listeners receive it one frame after
            // the visibility change.
            var scheduledAction = ScheduledActionFactory.CreateNextFrameAction(() =>
                CommandsStreams.Main.OnNext(EVENT_TARGET_POINT_CHANGED, targetPointId));

            // NOTE: I think this is pretty fine decision because this widget and some other widgets may be activated at the same time
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", scheduledAction);
        }

        private void OnMementoSet(GlobeWidgetRotationOriginator.AnimatorStateMemento animatorStateMemento)
        {
            // Only stored here; it is applied on the next OnEnable.
            _animatorStateMemento = animatorStateMemento;
        }
    }
}
