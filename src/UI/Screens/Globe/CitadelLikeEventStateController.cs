/*
 * Broadcasts a citadel-like state update and schedules the next one. When no event is active, the
 * next update comes at the nearest possible event's start; when one is active, it comes at that
 * event's finish. Each scheduled callback reruns the same broadcast-and-plan step, so the plans
 * chain from one event boundary to the next. TryUpdateCitadelLikeEventState reruns it only when
 * the active flag changes. Start and end plans share one slot, so at most one delayed action is
 * pending.
 */
using System;
using Assets.Scripts.Common;
using Common.Scheduler;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Citadel;

namespace UI.Screens.Globe
{
    public class CitadelLikeEventStateController : IDisposable
    {
        public static string EVENT_UPDATE_CITADEL_LIKE_STATE = "CitadelLikeEventStateController.UpdateState";

        private readonly UserInfo _userInfo = UserInfo.GetUserInfo();

        /// <summary>
        /// The constructor does not set this, so the first TryUpdateCitadelLikeEventState always
        /// reruns the broadcast and planning.
        /// </summary>
        private bool? _hasActiveEvent;

        private IScheduledAction _onCitadelLikeEventEnded;
        private IDisposable _onNewCitadelLikeEventBought;

        private IDisposable _onDailyTimeUpdated;

        private readonly Scheduler _scheduler;

        public CitadelLikeEventStateController(Scheduler scheduler)
        {
            _scheduler = scheduler;
            OnCitadelLikeEvent();
        }

        private void UpdateCitadelLikeEventState()
        {
            CommandsStreams.Main.OnNext(EVENT_UPDATE_CITADEL_LIKE_STATE);
        }

        public void TryUpdateCitadelLikeEventState()
        {
            var hasActiveCitadelLikeEvent = _userInfo.Events.HasActiveCitadelLikeEvent;
            if (hasActiveCitadelLikeEvent != _hasActiveEvent || _hasActiveEvent == null)
            {
                _hasActiveEvent = hasActiveCitadelLikeEvent;
                OnCitadelLikeEvent();
            }
        }

        private void OnCitadelLikeEvent()
        {
            UpdateCitadelLikeEventState();

            // At most one of these schedules anything: the start planner needs no active event,
            // and the end planner needs one.
            PlanUpdateOnStartCitadelLikeEvent();
            PlanUpdateOnEndCitadelLikeEvent();
        }

        private void PlanUpdateOnStartCitadelLikeEvent()
        {
            var now = TimeManager.Get().Now;
            var citadelEvent = _userInfo.Events.ActiveCitadelLikeEvent;
            if (citadelEvent != null) return;

            var possibleEventsCitadel = CitadelInfo.GetPossibleEvents();
            // The smallest start time wins, even a negative one. With -30 and 600 seconds, -30 is
            // picked and the next check returns without planning.
            var nearestEvent = possibleEventsCitadel.FindMin(@event => @event.TimeToStart.TotalSeconds);
            if (nearestEvent == null) return;

            var span = nearestEvent.TimeToStart;
            if (span.TotalSeconds < 0) return;

            Utils.Log("CitadelLike event start planned".AddParam("now", now).AddParam("span", span.TotalSeconds), now.Add(span));
            // The start plan reuses the slot named for the end plan, so it replaces any pending
            // action.
            ReplanAction(ref _onCitadelLikeEventEnded, OnCitadelLikeEvent, (float)span.TotalSeconds);
        }

        private void PlanUpdateOnEndCitadelLikeEvent()
        {
            var now = TimeManager.Get().Now;
            var citadelEvent = _userInfo.Events.ActiveCitadelLikeEvent;
            if (citadelEvent == null) return;

            var finishTime = citadelEvent.FinishTime.CurrentValue;
            // An event whose finish time has already passed gets no plan.
            if (now > finishTime) return;

            // For example, a finish 90 seconds after now gives a delay of 90.
            var span = (float) finishTime.Subtract(now).TotalSeconds;

            Utils.Log("CitadelLike event finish planned".AddParam("now", now).AddParam("span", span), finishTime);
            ReplanAction(ref _onCitadelLikeEventEnded, OnCitadelLikeEvent, span);
        }

        private void ReplanAction(ref IScheduledAction scheduledAction, Action someAction, float time)
        {
            // The previous pending action is disposed first, so only the newest plan can fire.
            Utils.DisposeAndSetNull(ref scheduledAction);
            scheduledAction = ScheduledActionFactory.CreateDelayedAction(someAction, time);
            _scheduler.ScheduleAction(scheduledAction);
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _onNewCitadelLikeEventBought);
            Utils.DisposeAndSetNull(ref _onCitadelLikeEventEnded);
        }
    }
}
