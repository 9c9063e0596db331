/*
 * Decides whether the premium button should advertise the daily bonus or the premium offer and
 * publishes the answer through two reactive bools. The state is recomputed from the current time,
 * the premium end time and the next daily bonus time. It is recomputed whenever those two values
 * change and at three scheduled moments: the end of the current server day, the premium end and
 * the daily bonus time. Each timer re-plans itself after it fires, and Dispose cancels the timers
 * and both value subscriptions.
 */
using System;
using System.Diagnostics;
using Assets.Scripts.Common;
using Common.Scheduler;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.SpecialOffers
{
    public class PremiumButtonStateController : IDisposable
    {
        /// <summary>
        /// Pending timers, one per slot; ReplanAction disposes the old action before storing the
        /// new one, so at most one is pending per slot.
        /// </summary>
        private IScheduledAction _onEndServerDay;
        private IScheduledAction _onPremiumEnded;
        private IScheduledAction _onTimeToNewDaily;

        private IDisposable _onNewPremiumBought;
        private IDisposable _onDailyTimeUpdated;

        private readonly global::Common.Scheduler.Scheduler _scheduler;
        private readonly PremiumInfo _premiumInfo;
        /// <summary>
        /// Time of day at which a server day begins; GetAlignedServerDate measures day boundaries
        /// from it.
        /// </summary>
        private readonly TimeSpan _dayStartOffset;

        public PremiumButtonStateController(TimeSpan dayStartOffset, global::Common.Scheduler.Scheduler scheduler,
            PremiumInfo premiumInfo)
        {
            _dayStartOffset = dayStartOffset;
            ShouldShowDailyBonus = new Yarx.Subjects.UnityBehavior<bool>(false);
            ShouldShowPremiumOffer = new Yarx.Subjects.UnityBehavior<bool>(false);

            _premiumInfo = premiumInfo;
            _scheduler = scheduler;

            _onNewPremiumBought = premiumInfo.TimeEnd.Subscribe(time => OnPremiumEndTimeChanged());
            _onDailyTimeUpdated = premiumInfo.DailyBonusUpdate.Subscribe(time => OnDailyTimeChanged());

            // The state is computed once up front, so both bools have a real value before any
            // timer fires or any value changes.
            UpdatePremiumState();
            PlanUpdateOnEndServerDay();
            PlanUpdateOnEndPremium();
            PlanUpdateOnDailyTime();
        }

        public Yarx.Subjects.UnityBehavior<bool> ShouldShowDailyBonus { get; private set; }

        public Yarx.Subjects.UnityBehavior<bool> ShouldShowPremiumOffer { get; private set; }

        private void OnPremiumEndTimeChanged()
        {
            // A new premium end moves both the premium timer and the server-day timer before the
            // state is recomputed.
            PlanUpdateOnEndServerDay();
            PlanUpdateOnEndPremium();
            UpdatePremiumState();
        }

        private void OnDailyTimeChanged()
        {
            PlanUpdateOnDailyTime();
            UpdatePremiumState();
        }

        public void UpdatePremiumState()
        {
            var now = TimeManager.Get().Now;
            var startOfNewDaily = _premiumInfo.DailyBonusUpdate.CurrentValue;
            var premiumEnd = _premiumInfo.TimeEnd.CurrentValue;
            // The end of the server day that contains the premium end; the daily bonus stays
            // available until then, even after the raw end time.
            var premiumEndAligned = GetAlignedPremiumEnd(_dayStartOffset, _premiumInfo);

            // When the next daily start lies after the premium end, the daily bonus branch is
            // skipped and the premium offer may show instead.
            var isPremiumBoughtThisDay = startOfNewDaily > premiumEnd;
            var isPremiumStillActive = now < premiumEndAligned;
            var isNewDailyAvailable = now > startOfNewDaily;

            // The daily bonus takes precedence, and the premium offer shows only when this branch
            // fails and the raw premium end has passed. For example, with a 4h offset, a premium
            // ending at 15:00 aligns to 04:00 the next day. At 20:00, with the daily time at 10:00
            // already passed, the daily bonus is shown.
            if (isNewDailyAvailable && !isPremiumBoughtThisDay && isPremiumStillActive)
            {
                ShouldShowDailyBonus.OnNext(true);
                ShouldShowPremiumOffer.OnNext(false);
            }
            else if (now > premiumEnd)
            {
                ShouldShowPremiumOffer.OnNext(true);
                ShouldShowDailyBonus.OnNext(false);
            }
            else
            {
                // Neither is shown otherwise, for example while premium still runs and the daily
                // bonus is not yet due.
                ShouldShowDailyBonus.OnNext(false);
                ShouldShowPremiumOffer.OnNext(false);
            }
        }

        private static DateTime GetAlignedPremiumEnd(TimeSpan dayStartOffset, PremiumInfo premiumInfo)
        {
            var premiumEnd = premiumInfo.TimeEnd.CurrentValue;
            return GetAlignedServerDate(dayStartOffset, premiumEnd);
        }

        public static DateTime GetAlignedServerDate(TimeSpan serverDayOffset, DateTime date)
        {
            // Returns the next offset boundary at or after the date: with a 4h offset, 15:00 gives
            // 04:00 the next day, 03:00 gives 04:00 the same day, and exactly 04:00 stays as is.
            var offsetFromStartOfDay = date.Date.Add(serverDayOffset);
            var servedDayEnd = offsetFromStartOfDay < date ? offsetFromStartOfDay.AddDays(1) : offsetFromStartOfDay;
            return servedDayEnd;
        }

        /// <summary>
        /// Unlike the other two plans this has no guard, because the next server-day end is never
        /// before now, so this timer repeats every day.
        /// </summary>
        private void PlanUpdateOnEndServerDay()
        {
            var now = TimeManager.Get().Now;
            var servedDayEnd = GetAlignedServerDate(_dayStartOffset, now);
            // One second is added so the action runs just after the boundary, where the strict
            // time comparisons in UpdatePremiumState already see the new state.
            var dayTimeEnd = (float) servedDayEnd.Subtract(now).TotalSeconds + 1;
            ReplanAction(ref _onEndServerDay, OnEndServerDay, dayTimeEnd);
        }

        private void PlanUpdateOnEndPremium()
        {
            var now = TimeManager.Get().Now;
            // No timer is set once premium has ended; a later TimeEnd change plans it again
            // through OnPremiumEndTimeChanged.
            if (now > _premiumInfo.TimeEnd.CurrentValue)
            {
                return;
            }

            var premiumEnd = (float) _premiumInfo.TimeEnd.CurrentValue.Subtract(now).TotalSeconds + 1;
            ReplanAction(ref _onPremiumEnded, OnEndPremium, premiumEnd);
        }

        private void PlanUpdateOnDailyTime()
        {
            var now = TimeManager.Get().Now;
            // The same rule holds for the daily time: a past value schedules nothing until
            // DailyBonusUpdate changes.
            if (now > _premiumInfo.DailyBonusUpdate.CurrentValue)
            {
                return;
            }

            var dailyTimeEnd = (float) _premiumInfo.DailyBonusUpdate.CurrentValue.Subtract(now).TotalSeconds + 1;
            ReplanAction(ref _onTimeToNewDaily, OnDailyTime, dailyTimeEnd);
        }

        /// <summary>
        /// The callers pass the delay in seconds, converted from a TimeSpan to float.
        /// </summary>
        private void ReplanAction(ref IScheduledAction scheduledAction, Action someAction, float time)
        {
            Utils.DisposeAndSetNull(ref scheduledAction);
            scheduledAction = ScheduledActionFactory.CreateDelayedAction(someAction, time);
            _scheduler.ScheduleAction(scheduledAction);
        }

        /// <summary>
        /// Each handler recomputes the state and then re-plans its own timer; the premium and daily
        /// plans stop once their time is past.
        /// </summary>
        private void OnDailyTime()
        {
            UpdatePremiumState();
            PlanUpdateOnDailyTime();
        }

        private void OnEndPremium()
        {
            UpdatePremiumState();
            PlanUpdateOnEndPremium();
        }

        private void OnEndServerDay()
        {
            UpdatePremiumState();
            PlanUpdateOnEndServerDay();
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _onEndServerDay);
            Utils.DisposeAndSetNull(ref _onNewPremiumBought);
            Utils.DisposeAndSetNull(ref _onDailyTimeUpdated);
            Utils.DisposeAndSetNull(ref _onTimeToNewDaily);
            Utils.DisposeAndSetNull(ref _onPremiumEnded);
        }

        /// <summary>
        /// Calls to this method exist only in builds that define DEBUG_PREMIUM_BUTTON.
        /// </summary>
        [Conditional("DEBUG_PREMIUM_BUTTON")]
        private void DebugPrint()
        {
            // The backslash makes the slash print literally instead of as the culture's date
            // separator.
            const string dateFormat = "MM\\/dd HH:mm";
            var alignedPremiumEnd = GetAlignedPremiumEnd(_dayStartOffset, _premiumInfo);
            var now = TimeManager.Get().Now;

            UnityEngine.Debug.LogFormat("Premium Ended = {0}, Aligned = {1},\nNow = {2}, NextDaily = {3}",
                _premiumInfo.TimeEnd.CurrentValue.ToString(dateFormat),
                alignedPremiumEnd.ToString(dateFormat),
                now.ToString(dateFormat),
                _premiumInfo.DailyBonusUpdate.CurrentValue.ToString(dateFormat));
        }

        [Conditional("DEBUG_PREMIUM_BUTTON")]
        private void LogFormat(string log, params object[] args)
        {
            UnityEngine.Debug.LogFormat(log, args);
        }
    }
}
