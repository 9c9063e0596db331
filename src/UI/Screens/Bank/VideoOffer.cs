/*
 * Shows the bank's video reward offer and a countdown while its cooldown runs. UpdateSlot fetches
 * the video bank item. It hides the slot when there is none; otherwise it refreshes the cooldown
 * state and fills the reward view. Update recomputes the timer each frame only while _isCooldown
 * is set. The click handler passes the item stored by UpdateSlot to the video ad controller only
 * when no cooldown is running.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using Common.Scheduler;
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.Bank
{
    [RequireComponent(typeof(Animator))]
    public class VideoOffer : MonoBehaviour
    {
        [SerializeField]
        private OfferRewardInformation _rewardInformation;
        [SerializeField]
        private Text _timerLabel;

        private Animator _animator;
        private ServerData.BankItem _bankItem;
        /// <summary>
        /// True while TimeManager's current time is before the video offer cooldown end; it gates
        /// both the per-frame timer refresh and clicks.
        /// </summary>
        private bool _isCooldown;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            var userInfo = UserInfo.GetUserInfo();
            _animator.SetBool("isNoPrem", !userInfo.HasPremium());
        }

        public void UpdateSlot()
        {
            // The item is looked up again on each call, so a slot whose offer has gone away hides
            // itself here.
            _bankItem = UserInfoComponents.BankPayments.GetVideoBankItem();
            if (_bankItem == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // The timer is refreshed before activation, so _isCooldown and the label are already
            // set when the slot becomes visible.
            UpdateTimer();

            gameObject.SetActive(true);
            _rewardInformation.Init(_bankItem);
        }

        private void Update()
        {
            if (_isCooldown)
                UpdateTimer();
        }

        private void UpdateTimer()
        {
            var userInfo = UserInfo.GetUserInfo();
            var cooldownEndTime = userInfo.Bank.GetVideoOfferCooldownEnd();
            var nowTime = UserInfoComponents.TimeManager.Get().Now;
            _isCooldown = nowTime < cooldownEndTime;
            _animator.SetBool("isFree", _isCooldown);
            // The label is written only during cooldown, from the remaining span: an end at
            // 12:05:00 with now at 12:03:30 formats 90 seconds.
            if (_isCooldown) 
                _timerLabel.text = Utils.ToGameString(cooldownEndTime - nowTime, false);
        }

        [UsedImplicitly]
	    public void OnButtonClick()
	    {
	        // Clicks during cooldown do nothing.
	        if (!_isCooldown)
	            VideoAdController.Instance.ShowVideo(_bankItem);
	    }
    }
}
