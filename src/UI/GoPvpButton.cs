/*
 * Drives the PVP button's animator and reward progress bar. Awake reads the daily PVP score and
 * the reward table, creates an availability checker, and subscribes to globe availability, the
 * free-fight timer and score changes. The availability bool goes straight to an animator flag.
 * Timer changes, score changes and every enable refresh the progress fill, the reward icon and the
 * reward-state integer. OnDestroy disposes the subscriptions and the checker.
 */
using Common.Scheduler;

namespace UI
{
    using ServerData;
    using ServerSide;
    using ServerSide.UserInfoComponents;
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using Yarx;
    using Yarx.Subjects;

    public class GoPvpButton : MonoBehaviour
    {
        private const string PVP_AVAILABLE_TAG = "isGlobus";
        private const string REWARD_STATE_ANIMATOR_INT = "RewardState";

        [SerializeField]
        private Image _scoreProgress;

        [SerializeField]
        private Image _icon;
        
        private GoPvpAvailabilityChecker _goPvpAvailability;
        private Animator _animator;
        private UnityBehavior<int> _dailyPvpScore;
        private bool _hasFreeFight;
        private PvpRewards.RewardsItem _prevReward;
        private PvpRewards.RewardsItem _nextReward;
        private PvpRewards.RewardsItem _maxReward;
        /// <summary>
        /// Created at field initialization, so Awake can add to it directly.
        /// </summary>
        private CompositeDisposable _subscriptions = new CompositeDisposable();

        // MonoBehaviour

        private void Awake()
        {
            this._animator = this.GetComponent<Animator>();
            var userInfo = UserInfo.GetUserInfo();
            this._dailyPvpScore = userInfo.DailyPvpScore;
            
            // The next and previous rewards are computed here from the score at Awake and are
            // recomputed whenever the score changes.
            var rewards = Storage.GetStorage().PvpRewards;
            this._maxReward = rewards.GetMaxReward();
            this._nextReward = rewards.GetNextReward(this._dailyPvpScore.CurrentValue);
            this._prevReward = rewards.GetPrevReward(this._dailyPvpScore.CurrentValue);

            this._goPvpAvailability = new GoPvpAvailabilityChecker();

            this._subscriptions.Add(this._goPvpAvailability.IsAvailable.Subscribe(this.OnPvpAvailableStateChanged));
            this._subscriptions.Add(userInfo.FreePvPTimer.Subscribe(this.OnTimerChanged));
            this._subscriptions.Add(this._dailyPvpScore.Subscribe(score =>
            {
                this._nextReward = rewards.GetNextReward(score);
                this._prevReward = rewards.GetPrevReward(score);
                this.UpdateRewardState();
            }));
        }

        private void OnTimerChanged(TimeSpan freeFightCooldown)
        {
            // A free fight counts as available only when the cooldown is exactly zero.
            this._hasFreeFight = freeFightCooldown == TimeSpan.Zero;
            this.UpdateRewardState();
        }

        private void OnEnable()
        {
            this.UpdateRewardState();
        }

        private void UpdateRewardState()
        {
            // No next reward means the top reward has been reached: the bar is full and the
            // maximum reward's icon is shown.
            if (this._nextReward == null)
            {
                this._scoreProgress.fillAmount = 1f;
                this._icon.sprite = StorageAtlasExt.LoadSmallIconSprite(this._maxReward.MoneyType);
            }
            else
            {
                // Progress is measured from the previous threshold, or from zero before the first
                // one. Example: previous 100, next 300 and score 200 give (200 - 100) / 200 = 0.5.
                var prevScore = this._prevReward != null ? this._prevReward.Score : 0;
                // The float cast keeps the division from being an integer division.
                this._scoreProgress.fillAmount = (this._dailyPvpScore.CurrentValue - prevScore)/
                                                 ((float) (this._nextReward.Score - prevScore));
                this._icon.sprite = StorageAtlasExt.LoadSmallIconSprite(this._nextReward.MoneyType);
            }

            // Animator state 0 means a free fight is available. Otherwise the state is 1 while
            // rewards remain and 2 once the maximum is reached.
            if (this._hasFreeFight)
            {
                this._animator.SetInteger(REWARD_STATE_ANIMATOR_INT, 0);
            }
            else
            {
                var isMaxReward = this._nextReward == null;
                this._animator.SetInteger(REWARD_STATE_ANIMATOR_INT, isMaxReward ? 2 : 1);
            }
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref this._subscriptions);
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref this._goPvpAvailability);
        }

        private void OnPvpAvailableStateChanged(bool isAvailable)
        {
            this._animator.SetBool(PVP_AVAILABLE_TAG, isAvailable);
        }
    }
}
