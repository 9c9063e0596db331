/*
 * Tracks premium status from server data and picks the shortest and longest premium offers from
 * the bank. UpdateData sets the expiry and daily-bonus times, derives IsActive against the current
 * time and schedules a realtime coroutine that flips IsActive to false at expiry. The bank-item
 * subscription refreshes SmallOffer and BigOffer whenever the list changes.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using System.Collections.Generic;
using Network;
using UnityEngine;
using System.Linq;
using Tools.MRGS;
using Yarx.Subjects;
using Yarx;

namespace ServerSide.UserInfoComponents
{
    public class Premium : IDisposable
    {
        public const string PREMIUM_KEY = "premium";

        private CompositeDisposable _subscriptions;
        /// <summary>
        /// The pending expiry coroutine; ScheduleExpire stops it before starting another, so at
        /// most one is pending.
        /// </summary>
        private Coroutine _scheduledExpire;

        public struct PremiumOffer
        {
            public ConsumableBankItem BankItem;
            public int DaysDuration;
        }

        public readonly UnityBehavior<bool> IsActive = new UnityBehavior<bool>(false);
        public readonly UnityBehavior<DateTime> ExpireDate = new UnityBehavior<DateTime>(DateTime.MinValue);
        public readonly UnityBehavior<DateTime> DailyBonusUpdate = new UnityBehavior<DateTime>(DateTime.MinValue);

        public Premium(ReactiveList<ConsumableBankItem> bankItems)
        {
            _subscriptions = new CompositeDisposable
            {
                bankItems.Subscribe(OnAvailableBankItemsChanged)
            };
        }

        public PremiumOffer SmallOffer { get; private set; }

        public PremiumOffer BigOffer { get; private set; }

        /// <summary>
        /// Zero when inactive; otherwise the expiry date minus the current time.
        /// </summary>
        public TimeSpan TimeLeft
        {
            get
            {
                return IsActive.CurrentValue ? (ExpireDate.CurrentValue - TimeManager.Get().Now) : TimeSpan.Zero;
            }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Data without "premium" changes nothing. "timeEnd" and "dailyBonusUpdate" are Unix
        /// seconds.
        /// </summary>
        public void UpdateData(Dictionary<string, object> data)
        {
            if (data.ContainsKey(PREMIUM_KEY) == false)
            {
                return;
            }

            Dictionary<string, object> premiumData = JsonUtils.JsonGetDict(PREMIUM_KEY, data);

            int endSeconds = JsonUtils.JsonGetInt("timeEnd", premiumData);
            ExpireDate.OnNext(Utils.CreateFromUnixTime(endSeconds));

            int dailyBonusUpdate = JsonUtils.JsonGetInt("dailyBonusUpdate", premiumData);
            DailyBonusUpdate.OnNext(Utils.CreateFromUnixTime(dailyBonusUpdate));

            // Activity is decided once here against the current time; the scheduled coroutine then
            // turns it off at expiry.
            IsActive.OnNext(TimeManager.Get().Now < ExpireDate.CurrentValue);

            ScheduleExpire();
        }

        /// <summary>
        /// Clear commands are ignored, so the offers keep their earlier picks. Each premium item
        /// whose bonus is missing is logged and skipped. For durations 7, 30 and 3 seen in that
        /// order, SmallOffer goes to 7 and then 3, while BigOffer goes to 7 and then 30. Equal
        /// durations keep the first item seen.
        /// </summary>
        private void OnAvailableBankItemsChanged(ReactiveListCommand listCommand, ConsumableBankItem[] bankItems)
        {
            if (listCommand == ReactiveListCommand.Clear)
            {
                return;
            }
            var premiumItems = bankItems.ToList().FindAll(item => item.StorageItem.Type == BankItem.TypeE.premium);
            foreach (ConsumableBankItem cPremiumItem in premiumItems)
            {
                Bonus premiumBonus = cPremiumItem.StorageItem.Bonus.Find(bonus => bonus.DataIsPremium());
                if (premiumBonus == null)
                {
                    Debug.LogError(Utils.F("Premium offer {0} doesn't contain premium bonus.", cPremiumItem.StorageItem.Id));
                    continue;
                }

                // Whole days only; the fractional part of the duration is dropped.
                int premiumDaysDuration = (int)premiumBonus.DataAsPremium().Duration.TotalDays;
                if (SmallOffer.DaysDuration == 0 || SmallOffer.DaysDuration > premiumDaysDuration)
                {
                    SmallOffer = new PremiumOffer
                    {
                        DaysDuration = premiumDaysDuration,
                        BankItem = cPremiumItem,
                    };
                }

                if (BigOffer.DaysDuration == 0 || BigOffer.DaysDuration < premiumDaysDuration)
                {
                    BigOffer = new PremiumOffer
                    {
                        DaysDuration = premiumDaysDuration,
                        BankItem = cPremiumItem,
                    };
                }
            }
        }

        /// <summary>
        /// Stops any earlier pending coroutine first. When active, it waits TimeLeft seconds in
        /// real time and then pushes false to IsActive.
        /// </summary>
        private void ScheduleExpire()
        {
            if (_scheduledExpire != null)
            {
                DoOnMainThread.Instance.StopCoroutine(_scheduledExpire);
                _scheduledExpire = null;
            }

            if (IsActive.CurrentValue)
            {
                float expireSeconds = (float)(TimeLeft.TotalSeconds);
                _scheduledExpire = Utils.StartRealtimeDelayedCoroutine(DoOnMainThread.Instance, expireSeconds, () => IsActive.OnNext(false));
            }
        }
    }
}
