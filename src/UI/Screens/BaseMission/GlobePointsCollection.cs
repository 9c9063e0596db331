/*
 * Keeps a set of globe point views that mirrors a server-side reactive list. The non-generic base
 * exposes visibility and a target point and drives each point's Animator state. The generic class
 * subscribes to the list on construction. It turns Add, AddRange and NewList into views through
 * the subclass's TryAddPoint, and turns Remove and Clear into removals from the GlobeView. Each
 * add, remove or clear command publishes the points-visibility command so listeners can
 * re-evaluate.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Common;
using ServerData;
using ServerSide;
using UI.Screens;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public abstract class GlobePointsCollection : IDisposable
    {
        public const string EVENT_UPDATE_POINTS_VISIBILITY = "GlobePointsCollection.UpdatePointsVisibility";

        private enum States
        {
            Idle,
            Show,
            Hide,
            Disabled
        }

        public abstract bool IsVisible { get; }
        public abstract GlobePoint TargetGlobePoint { get; }

        public abstract void Dispose();

        public abstract void TogglePointsVisibility(bool visible, bool immediate);

        protected GlobePointsCollection()
        {
        }

        /// <summary>
        /// Immediate toggles select Idle or Disabled, and animated ones select Show or Hide. The
        /// point's object needs an Animator, as the result of GetComponent is used without a check.
        /// </summary>
        protected void ToggleVisibility(GlobePoint globePoint, bool visible, bool immediate)
        {
            Animator animator = globePoint.GetComponent<Animator>();
            if (immediate)
            {
                animator.SetEnum("State", visible ? States.Idle : States.Disabled);
            }
            else
            {
                animator.SetEnum("State", visible ? States.Show : States.Hide);
            }
            animator.SetTrigger("ChangeState");
        }
    }

    public abstract class GlobePointsCollection<T> : GlobePointsCollection
    {
        protected readonly UserInfo _userInfo;
        protected readonly Storage _storage;
        protected readonly GlobeView _globeView;
        private readonly int _priority;

        /// <summary>
        /// Keyed by list element, so element equality decides which view a Remove finds. Adding an
        /// equal element again replaces the stored view.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<T, GlobePoint> _globePoints =
            new System.Collections.Generic.Dictionary<T, GlobePoint>();

        private System.IDisposable _subscriptions;

        protected GlobePointsCollection(UserInfo userInfo, Storage storage, GlobeView globeView, Yarx.Subjects.ReactiveList<T> reactiveCollection)
        {
            _userInfo = userInfo;
            _storage = storage;
            _globeView = globeView;
            _subscriptions = new Yarx.CompositeDisposable
            {
                reactiveCollection.Subscribe(OnCollectionChange)
            };
        }

        public override bool IsVisible
        {
            get { return _globePoints.Count > 0; }
        }

        public override GlobePoint TargetGlobePoint
        {
            // Returns whichever stored view the dictionary enumerates first, or null when there
            // are none.
            get { return _globePoints.Values.FirstOrDefault(); }
        }

        private void OnCollectionChange(Yarx.Subjects.ReactiveListCommand command, T[] elements)
        {
            switch (command)
            {
                // NewList is handled like Add, so existing views are not cleared first.
                case Yarx.Subjects.ReactiveListCommand.NewList:
                case Yarx.Subjects.ReactiveListCommand.Add:
                case Yarx.Subjects.ReactiveListCommand.AddRange:
                {
                    foreach (T element in elements)
                    {
                        // The subclass maps the element to a storage id and decides, through
                        // TryAddPoint, whether a view is made. A false result skips the element
                        // without firing the visibility command.
                        GlobePoints storagePoint = _storage.GlobePoints[GetPointId(element)];
                        GlobePoint globePoint;
                        bool success = TryAddPoint(storagePoint, element, out globePoint);
                        if (!success)
                        {
                            continue;
                        }
                        AddPoint(element, globePoint);
                    }
                    break;
                }
                case Yarx.Subjects.ReactiveListCommand.Remove:
                {
                    foreach (T element in elements)
                    {
                        RemovePoint(element);
                    }
                    break;
                }
                case Yarx.Subjects.ReactiveListCommand.Clear:
                {
                    ClearPoints();
                    break;
                }
                default:
                    throw new InvalidOperationException();
            }
        }

        public override void Dispose()
        {
            // Clear removes the views without firing the visibility command, unlike ClearPoints,
            // before the list subscription is dropped.
            Clear();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public override void TogglePointsVisibility(bool visible, bool immediate)
        {
            foreach (GlobePoint globePoint in _globePoints.Values)
            {
                ToggleVisibility(globePoint, visible, immediate);
            }
        }

        protected abstract int GetPointId(T element);

        protected abstract bool TryAddPoint(GlobePoints storagePoint, T element, out GlobePoint globePoint);

        /// <summary>
        /// Removing an element that has no stored view does nothing.
        /// </summary>
        protected virtual void RemovePoint(T element)
        {
            GlobePoint globePoint;
            bool success = _globePoints.TryGetValue(element, out globePoint);
            if (!success)
            {
                return;
            }
            _globeView.RemovePoint(globePoint);
            _globePoints.Remove(element);
            FireUpdatePointsVisibilityEvent();
        }

        /// <summary>
        /// Shared by Dispose and the Clear list command; only ClearPoints adds the visibility
        /// command.
        /// </summary>
        protected virtual void Clear()
        {
            foreach (GlobePoint globePoint in _globePoints.Values)
            {
                _globeView.RemovePoint(globePoint);
            }
            _globePoints.Clear();
        }

        protected void AddPoint(T element, GlobePoint globePoint)
        {
            _globePoints[element] = globePoint;
            FireUpdatePointsVisibilityEvent();
        }

        private void FireUpdatePointsVisibilityEvent()
        {
            // Publishes with false as its argument. Each added point fires it once, so an AddRange
            // that creates three views fires it three times.
            CommandsStreams.Main.OnNext(EVENT_UPDATE_POINTS_VISIBILITY, false);
        }

        private void ClearPoints()
        {
            Clear();
            FireUpdatePointsVisibilityEvent();
        }
    }
}
