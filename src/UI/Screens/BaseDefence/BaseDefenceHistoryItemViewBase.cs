/*
 * Base view for one base defence history entry, shared by the full-screen row and the compact
 * widget row. Init rebinds the viewed-state subscription and fills attacker details unless the
 * entry is a first mission. It then sets the attack time through the subclass's FormatDate and
 * shows the lost resource when there is one. The subscription is dropped on disable or when Init
 * runs again, so a reused view follows only its latest item.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using System;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.BaseDefence
{
    public abstract class BaseDefenceHistoryItemViewBase : MonoBehaviour
    {
        protected const string PHRASE_KEY_YESTERDAY = "Date_Yesterday";
        protected const string PHRASE_KEY_TODAY = "Date_Today";

        [SerializeField] protected Animator _animator;

        [SerializeField] private Image _countryFlagIcon;
        [SerializeField] private Image _premiumIcon;
        [SerializeField] private Text _userName;
        [SerializeField] private Text _attackTime;
        [SerializeField] private Text _ratingDelta;
        [SerializeField] private Image _resourceIcon;
        [SerializeField] private Text _resourceDelta;

        private IDisposable _subscription;

        /// <summary>
        /// Each shown subclass returns GetFormattedDate with its own shortVersion flag.
        /// </summary>
        protected abstract string FormatDate(Storage storage, DateTime time);

        public virtual void Init(Storage storage, BaseDefenceHistory.BaseDefenceHistoryItem baseDefenceHistoryItem)
        {
            // Disposing before subscribing stops a reused view from reacting to the previous
            // item's viewed state.
            ClearSubscription();
            _subscription = baseDefenceHistoryItem.IsViewed.Subscribe(OnViewedStateChanged);

            // PlayerState 0 shows the attacker details. First-mission entries get state 2 and
            // leave the flag, premium icon, name and rating fields as they were.
            if (!baseDefenceHistoryItem.IsFirstMission)
            {
                _countryFlagIcon.sprite = FlagUtils.GetFlagSprite(baseDefenceHistoryItem.CountryCode, Network.Groups.Blue);
                _premiumIcon.gameObject.SetActive(baseDefenceHistoryItem.HasPremium);
                _userName.text = baseDefenceHistoryItem.Name;
                _ratingDelta.text = FormatDelta(baseDefenceHistoryItem.RatingDelta);
                _animator.SetInteger("PlayerState", 0);
            }
            else
            {
                _animator.SetInteger("PlayerState", 2);
            }

            _attackTime.text = FormatDate(storage, baseDefenceHistoryItem.AttackTime);

            // A non-null LostResource marks a lost defence, and its count is shown negated, so 150
            // lost becomes -150.
            var isDefeated = baseDefenceHistoryItem.LostResource != null;
            _animator.SetBool("isDefeated", isDefeated);

            if (isDefeated)
            {
                _resourceIcon.sprite = StorageAtlasExt.LoadSmallIconSprite(baseDefenceHistoryItem.LostResource.MoneyType);
                _resourceDelta.text = FormatDelta(-baseDefenceHistoryItem.LostResource.Count.CurrentValue);
            }
        }

        protected virtual void OnViewedStateChanged(bool isViewed)
        {
            _animator.SetBool("isViewed", isViewed);
        }

        /// <summary>
        /// Builds a relative date text: today gives the time (prefixed by the today phrase in the
        /// long form), yesterday gives the yesterday phrase (plus time in the long form), and older
        /// days give day.month (plus year and time in the long form).
        /// </summary>
        protected string GetFormattedDate(Storage storage, DateTime time, bool shortVersion = false)
        {
            // Hours and minutes are taken from time as passed, without the local conversion used
            // for the day comparison.
            var strTime = $"{time.TimeOfDay.Hours:D2}:{time.TimeOfDay.Minutes:D2}";
            // Both days become counts of whole days since DateTime.MinValue, so the difference
            // counts calendar days: 23:50 yesterday against 00:10 today gives 1.
            var nowDay = (DateTime.Now.Date - DateTime.MinValue).Days;
            var attackDay = (time.ToLocalTime().Date - DateTime.MinValue).Days;
            // Compares whole calendar days, so only a future time gives a negative difference, and
            // the result is then an empty string.
            if (nowDay - attackDay == 0)
                return shortVersion
                    ? strTime
                    : $"{GeneratorUtils.GetPhrase(storage, PHRASE_KEY_TODAY)} {strTime}";
            if (nowDay - attackDay == 1)
                return shortVersion
                    ? GeneratorUtils.GetPhrase(storage, PHRASE_KEY_YESTERDAY)
                    : $"{GeneratorUtils.GetPhrase(storage, PHRASE_KEY_YESTERDAY)} {strTime}";
            // D2 only pads the year, so a four-digit year prints in full as DD.MM.YYYY HH:MM.
            if (nowDay - attackDay > 1)
            {
                var result = shortVersion
                    ? $"{time.Date.Day:D2}.{time.Date.Month:D2}"
                    : $"{time.Date.Day:D2}.{time.Date.Month:D2}.{time.Date.Year:D2} {strTime}";
                return result;
            }

            return string.Empty;
        }

        /// <summary>
        /// A sign is always prefixed: 0 gives +0, 25 gives +25 and -150 gives -150.
        /// </summary>
        private string FormatDelta(int value)
        {
            string sign = value >= 0 ? "+" : "-";
            return $"{sign}{Mathf.Abs(value)}";
        }

        private void OnDisable()
        {
            ClearSubscription();
        }

        private void ClearSubscription()
        {
            if (_subscription != null)
                Utils.DisposeAndSetNull(ref _subscription);
        }
    }
}
