/*
 * Opens queued screens one at a time. Enquee stores an opening request, and Update opens the
 * oldest one whenever the queue has entries and is not blocked. Opening a screen sets the block,
 * and only a UIManager.back event clears it, so the next queued screen waits until the user goes
 * back.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Yarx;

namespace UI
{
    public class ResourcesPopupScheduler : Singleton<ResourcesPopupScheduler>
    {
        private CompositeDisposable _subscriptions;
        private bool _blocked;
        private readonly Queue<Action> _queue = new Queue<Action>();

        protected override void Awake()
        {
            base.Awake();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("UIManager.back", Unblock)
            };
        }

        private void Unblock()
        {
            _blocked = false;
        }

        private void ShowNextScreen()
        {
            if (_queue.Count == 0)
            {
                return;
            }
            
            // Blocked before invoking, so a back event raised during the opening itself clears the
            // block again.
            _blocked = true;
            _queue.Dequeue().Invoke();
        }
        
        public void Enquee(ScreenType type, object context = null, bool shouldHidePrevScreen = false)
        {
            _queue.Enqueue(()=>UIManager.OpenScreen(type, context, shouldHidePrevScreen));
        }

        void Update()
        {
            if (_queue.Count == 0 || _blocked)
            {
                return;
            }
            
            ShowNextScreen();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
