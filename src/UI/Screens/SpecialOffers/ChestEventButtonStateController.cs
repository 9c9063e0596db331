/*
 * Keeps an observable flag saying whether the chest event offer should be shown, and schedules a
 * recheck for when the active chest event ends. The constructor publishes the current state and
 * plans the end timer. TryUpdateChestEventState publishes and replans only when the state has
 * changed. When the timer fires, it republishes and plans again for any next active event, and
 * Dispose disposes the pending scheduled action.
 */
using System;
using Common.Scheduler;
using ServerSide;
using ServerSide.UserInfoComponents;
using Yarx.Subjects;

namespace UI.Screens.SpecialOffers
{
    public class ChestEventButtonStateController : IDisposable
    {
        public UnityBehavior<bool> ShouldShowChestEventOffer { get; private set; }
        private IDisposable _onNewChestEventBought;
        private IDisposable _onDailyTimeUpdated;
        private IScheduledAction _onChestEventEnded;
        private readonly UserInfo _userInfo = UserInfo.GetUserInfo();
        private readonly Scheduler _scheduler;

        public ChestEventButtonStateController(Scheduler scheduler)
        {
            ShouldShowChestEventOffer = new UnityBehavior<bool>(false);
            _scheduler = scheduler;
            UpdateChestEventState();
            PlanUpdateOnEndChestEvent();
        }
		
        private void UpdateChestEventState()
        {
            var hasChestEvent = _userInfo.Events.HasActiveChestEvents;
            ShouldShowChestEventOffer.OnNext(hasChestEvent);
        }

        public void TryUpdateChestEventState()
        {
            var hasChestEvent = _userInfo.Events.HasActiveChestEvents;
            // An unchanged state skips both the publish and the replan, so subscribers get no
            // repeated values.
            if (ShouldShowChestEventOffer.CurrentValue == hasChestEvent)
                return;
            ShouldShowChestEventOffer.OnNext(hasChestEvent);
            PlanUpdateOnEndChestEvent();
        }

        private void PlanUpdateOnEndChestEvent()
        {
            var now = TimeManager.Get().Now;
            EventsInfo eventsInfo = _userInfo.Events.ActiveChestEvent;
            if (eventsInfo == null)
                return;

            var until = eventsInfo.FinishTime.CurrentValue;
            // Events already past their finish time are not scheduled.
            if (now > until)
                return;

            // The timer fires one second before the finish; 90.4 seconds left gives a delay of
            // 89.4.
            var span = (float) until.Subtract(now).TotalSeconds - 1;
            Assets.Scripts.Common.Utils.Log(Assets.Scripts.Common.Utils.AddParam(Assets.Scripts.Common.Utils.AddParam(
                    "Chest event finish planned", "now", now), "span", span),
                until);
            ReplanAction(ref _onChestEventEnded, OnEndChestEvent, span);
        }

        private void ReplanAction(ref IScheduledAction scheduledAction, Action someAction, float time)
        {
            // The earlier scheduled action is disposed before a new one is created and scheduled,
            // so replanning replaces the previous timer.
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref scheduledAction);
            scheduledAction = ScheduledActionFactory.CreateDelayedAction(someAction, time);
            _scheduler.ScheduleAction(scheduledAction);
        }

        private void OnEndChestEvent()
        {
            UpdateChestEventState();
            PlanUpdateOnEndChestEvent();
        }

        public void Dispose()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _onNewChestEventBought);
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _onChestEventEnded);
        }
    }
}
