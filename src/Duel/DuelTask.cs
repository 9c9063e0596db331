/*
 * Base class for duel tasks. The constructor copies the id and required progress from the settings
 * and subscribes to its own CurrentProgress. Each progress value pushed sets IsCompleted to
 * whether progress is at least the requirement. OnHit, OnDestructableDestroy and Update are empty
 * hooks for subclasses, and Dispose removes the subscription.
 */
using System;
using Assets.Scripts.Common;
using Network;
using ServerData;
using Yarx;
using Yarx.Subjects;

namespace Duel
{
    public abstract class DuelTask : IDuelTask, IDisposable
    {
        private CompositeDisposable _subscriptions;

        protected DuelTask(DuelTasks taskSettings)
        {
            Id = taskSettings.Id;
            RequiredProgress = taskSettings.Value1;
            
            CurrentProgress = new UnityBehavior<int>(0);
            IsCompleted = new UnityBehavior<bool>(false);

            _subscriptions = new CompositeDisposable
            {
                CurrentProgress.Subscribe(OnProgressChanged)
            };
        }

        public int RequiredProgress { get; private set; }
        public UnityBehavior<int> CurrentProgress { get; private set; }
        public int Id { get; private set; }

        public UnityBehavior<bool> IsCompleted { get; private set; }

        public virtual void OnHit(HpData hpData)
        {
            
        }

        public virtual void OnDestructableDestroy(Destructable destructble)
        {
        }

        private void OnProgressChanged(int newProgress)
        {
            // Completion follows progress in both directions and is not latched: 5 of 5 gives
            // true, and a later 4 gives false again.
            IsCompleted.OnNext(newProgress >= RequiredProgress);
        }

        public virtual void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public virtual void Update()
        {}
    }
}
