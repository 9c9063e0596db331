/*
 * Hosts one Scheduler on a MonoBehaviour and exposes it through the CommandsStreams.Main command
 * bus. In Awake it subscribes to three named events: one queues an action, one queues a
 * late-update action, and one hands the scheduler to a caller's callback. Unity's Update and
 * LateUpdate then drive the scheduler each frame, and OnDestroy disposes the subscriptions.
 */
using System;
using UnityEngine;
using UI.Screens.Common;
using Assets.Scripts.Common;
using Yarx;
using Yarx.Subjects;

namespace Common.Scheduler
{
    public class SchedulerBehaviour : MonoBehaviour
    {
        public const string EVENT_SCHEDULE_ACTION = "SchedulerBehaviour.ScheduleAction";
        public const string EVENT_GET_SCHEDULER = "SchedulerBehaviour.getScheduler";
        public const string EVENT_SCHEDULE_ACTION_ON_LATE_UPDATE = "SchedulerBehaviour.ScheduleActionOnLateUpdate";

        private Scheduler _scheduler = new Scheduler();
        private CompositeDisposable _subscriptions = new CompositeDisposable();

        private void Awake()
        {
            _subscriptions.Add(CommandsStreams.Main.Subscribe<IScheduledAction>(EVENT_SCHEDULE_ACTION, ScheduleAction));
            // The requester sends a callback and this handler answers by calling it with this
            // instance's scheduler; GetScheduler relies on this request-and-reply pattern.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<Scheduler>>(EVENT_GET_SCHEDULER, callback => callback.SafeInvoke(_scheduler)));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScheduledFrameAction>(EVENT_SCHEDULE_ACTION_ON_LATE_UPDATE, ScheduleActionOnLateUpdate));
        }

        private void Update()
        {
            _scheduler.Update();
        }

        private void LateUpdate()
        {
            _scheduler.LateUpdate();
        }

        private void ScheduleAction(IScheduledAction scheduledAction)
        {
            _scheduler.ScheduleAction(scheduledAction);
        }

        private void ScheduleActionOnLateUpdate(ScheduledFrameAction action)
        {
            _scheduler.ScheduleOnLateUpdate(action);
        }

        public static Scheduler GetScheduler()
        {
            Scheduler scheduler = null;
            // The lambda captures the local variable, so the scheduler is known only if a handler
            // invokes the callback before OnNext returns; otherwise the method returns null.
            CommandsStreams.Main.OnNext<Action<Scheduler>>(EVENT_GET_SCHEDULER, sch => scheduler = sch);
            return scheduler;
        }

        private void OnDestroy()
        {
            // Disposing the subscriptions stops a destroyed component from receiving commands on
            // the shared bus.
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
