/*
 * Shows one production slot as a UI element: the item sprite, the same remaining-time text in
 * every timer label, a progress fill, and animator flags for empty, selected and needs-buy. Only
 * the slot marked first counts down live through a coroutine, while other slots show their full
 * production duration. A click publishes either a buy request or a slot-click event carrying this
 * slot's index. Every slot listens to slot-click events and marks itself selected only when the
 * index matches its own. When the time manager reports an invalid date, the time methods return
 * the last computed values. The timer restarts each time the date becomes valid again while the
 * view is enabled.
 */
using System;
using System.Collections;
using BaseScene;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using ServerSide;
using ServerSide.UserInfoComponents;
using Assets.Scripts.Common;
using ServerData;

namespace UI.Screens.WeaponProduction
{
    public class ProductionSlotView : MonoBehaviour
    {
        public const string EVENT_SLOT_CLICK = "ProductionSlotView.EventSlotClick";
        public const string EVENT_BUY_SLOT = "ProductionSlotView.EventBuySlot";

        [SerializeField] private Image _image;
        [SerializeField] private Text[] _timers;

        
        [SerializeField] private Animator _animator;
        [SerializeField] private Image _progress;
        
        public Item Item { get; private set; }
        public ProductionInfo.Slot SlotInfo { get; private set; }

        private TimeManager _timeManager;
        private int _index;
        /// <summary>
        /// Marks the slot whose production is currently running. Only this slot gets a live
        /// countdown and progress fill.
        /// </summary>
        private bool _isFirst;
        private CompositeDisposable _subscriptions;
        private bool _isNeedBuy;
        /// <summary>
        /// The last time text and span that were computed, returned unchanged while the slot or
        /// date is unavailable.
        /// </summary>
        private string _prevGameString;
        private TimeSpan _prevTimeSpan;
        private Coroutine _updateTimer;

        void Awake()
        {
            _timeManager = AuthServer.Get().UserInfo.CurrentValue.TimeManager;
            Clear();
        }

        /// <summary>
        /// Subscriptions live only while the view is enabled and are disposed in OnDisable.
        /// </summary>
        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable();

            _subscriptions.Add(CommandsStreams.Main.Subscribe<int>(EVENT_SLOT_CLICK, OnEventSlotClick));

            _subscriptions.Add(
                _timeManager.IsValidDate
                .Subscribe(isValid =>
                {
                    if (isValid)
                    {
                        ResetTimer();
                    }
                }));

            _progress.fillAmount = 0;

            UpdateItemView();
        }

        /// <summary>
        /// Stops any running countdown before possibly starting a new one, so two coroutines never
        /// update the same fill.
        /// </summary>
        private void ResetTimer()
        {
            UpdateTime();

            if (_updateTimer != null)
            {
                StopCoroutine(_updateTimer);
                _updateTimer = null;
            }

            if (_isFirst && SlotInfo != null && SlotInfo.ItemId > 0)
            {
                _updateTimer = StartCoroutine(UpdateTimer());
            }
        }

        private void OnEventSlotClick(int slotId)
        {
            _animator.SetBool("isSelected", slotId == _index);
        }

        void OnDisable()
        {
            // Clearing SlotInfo on disable makes the next SetItem after re-enabling apply in full
            // instead of being skipped as already set.
            SlotInfo = null;
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Clear()
        {
            Item = null;
            SlotInfo = null;
            _isFirst = false;

            // Clear also runs from Awake. The animator and progress steps are skipped when no
            // animator is assigned.
            if (_animator == null)
            {
                return;
            }

            if (_updateTimer != null)
            {
                StopCoroutine(_updateTimer);
                _updateTimer = null;
            }

            _animator.SetBool("isEmpty", true);
            _animator.SetBool("isSelected", false);
            _progress.fillAmount = 0;
        }

        public void SetItem(Item storageItem, ProductionInfo.Slot slotInfo, bool isFirst)
        {
            // A slot with the same StartTime as the shown one counts as the same production, so
            // the view and the running timer are left as they are.
            bool alreadySet = SlotInfo != null && slotInfo.StartTime == SlotInfo.StartTime;
            if (alreadySet)
            {
                return;
            }

            Clear();
            Item = storageItem;
            SlotInfo = slotInfo;
            _isFirst = isFirst;

            UpdateItemView();
            UpdateTime();
            if (isFirst && slotInfo.ItemId > 0)
            {
                _updateTimer = StartCoroutine(UpdateTimer());
            }
        }

        private void UpdateItemView()
        {
            if (_animator == null || Item == null || SlotInfo == null)
                return;

            _animator.SetBool("isEmpty", false);

            _image.sprite = Item.LoadSprite();
        }

        /// <summary>
        /// The selection sound plays when the slot is not yet selected or a buy is pending. A buy
        /// request takes precedence over selection. An empty slot publishes nothing else.
        /// </summary>
        public void OnClick()
        {
            bool isSelected = _animator.GetBool("isSelected");
            if (!isSelected || _isNeedBuy)
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.ProductionItemSelect);
            }

            if (_isNeedBuy)
            {
                CommandsStreams.Main.OnNext(EVENT_BUY_SLOT);
                return;
            }

            if (Item != null)
            {
                CommandsStreams.Main.OnNext(EVENT_SLOT_CLICK, _index);
            }
        }

        public void SetIndex(int i)
        {
            _index = i;
        }

        public void SetIsNeedBuy(bool value)
        {
            _isNeedBuy = value;
            _animator.SetBool("isNeedBuy", value);
        }

        public void SetSelection(bool value)
        {
            _animator.SetBool("isSelected", value);
        }

        /// <summary>
        /// The remaining time is read once and then reduced locally by frame time, while the text
        /// is re-read from the clock each frame. For example, with total 100 s and 25 s left, the
        /// fill is 1 - 25/100 = 0.75. Mathf.Max keeps the fill from moving backwards.
        /// </summary>
        public IEnumerator UpdateTimer()
        {
            if (SlotInfo == null || _timeManager == null || _timeManager.IsValidDate.CurrentValue == false)
            {
                yield break;
            }

            float remain = (float) GetRemainDuration().TotalSeconds;
            float total = (float) GetTotalDuration().TotalSeconds;

            while (remain > 0)
            {
                UpdateTime();
                float fillValue = 1 - (remain / total);
                _progress.fillAmount = Mathf.Max(fillValue, _progress.fillAmount);

                remain -= Time.deltaTime;
                yield return null;
            }
        }

        private void UpdateTime()
        {
            foreach (var timer in _timers)
            {
                timer.text = GetTimeString();

            }
        }

        public string GetTimeString()
        {
            if (SlotInfo == null || _timeManager == null || _timeManager.IsValidDate.CurrentValue == false)
            {
                return _prevGameString;
            }

            _prevGameString = Utils.ToGameString(GetRemainDuration(), false);
            return _prevGameString;
        }

        public TimeSpan GetRemainDuration()
        {
            if (SlotInfo == null || _timeManager == null || _timeManager.IsValidDate.CurrentValue == false)
            {
                return _prevTimeSpan;
            }

            // The first slot shows time until its end. Other slots show their whole length, so a
            // slot from 10:00 to 10:30 shows 30 minutes.
            _prevTimeSpan = _isFirst
                ? SlotInfo.EndTime - _timeManager.Now
                : GetTotalDuration();

            return _prevTimeSpan;
        }

        private TimeSpan GetTotalDuration()
        {
            return SlotInfo.EndTime - SlotInfo.StartTime;
        }

        public void PlayProductionAnimation()
        {
            _animator.SetTrigger("SetItem2Slot");
        }
    }
}
