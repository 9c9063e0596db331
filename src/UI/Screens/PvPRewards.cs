/*
 * Shows daily PvP rewards. PvpDailyReward groups the inspector widgets of one reward slot.
 * PvpDailyRewards fills its slots on enable from the reward table in Storage and the user's daily
 * score, marks the rewards already reached, and sets up a progress bar whose markers match the
 * reward thresholds. PvpDailyRewardsPopup lists the rewards the user has received using a pooled
 * view, shows when the daily reset happens, and tells how many points remain to the next reward.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using Tools;
using UI.Screens.Campaign;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
    [Serializable]
    public class PvpDailyReward
    {
        public Text Score;
        public Animator Animator;
        public Image Icon;
        public Text Count;
    }

    public class PvpDailyRewards : MonoBehaviour
    {
        [SerializeField] private PvpDailyReward[] _rewards;

        [SerializeField] private IntervalProgressBar _progressBar;

        [SerializeField] private GameObject[] _progressBarPoints;        

        private void OnEnable()
        {
            var storage = Storage.GetStorage();
            var rewards = storage.PvpRewards;
            var dailyPvpScore = UserInfo.GetUserInfo().DailyPvpScore;
            // The slots are indexed in the same order as the storage reward list, so slot i shows
            // reward i.
            for (int i = 0; i < rewards.Rewards.Count; i++)
            {
                var reward = rewards.Rewards[i];
                var rewardView = _rewards[i];
                
                rewardView.Score.text = reward.Score.ToString();
                rewardView.Icon.sprite = reward.MoneyType.LoadSmallIconSprite();
                rewardView.Count.text = reward.Amount.ToString();
                // A reward counts as gathered once the score reaches its threshold. For example, a
                // score of 120 gathers the 50 and 100 rewards but not the 150 one.
                var isGathered = reward.Score <= dailyPvpScore.CurrentValue;
                rewardView.Animator.SetBool("isGathered", isGathered);
            }

            InitializeProgressBar(dailyPvpScore.CurrentValue);
        }

        private void InitializeProgressBar(float dailyPvpScore)
        {
            var totalHeight = _progressBar.GetTotalSize();
            // Each marker's anchored y is divided by the bar's total size, giving its position as
            // a fraction of the bar.
            var partsArray = _progressBarPoints
                .Select(point => point.GetComponent<RectTransform>().anchoredPosition.y / totalHeight)
                .ToArray();
            var storage = Storage.GetStorage();
            var rewards = storage.PvpRewards;
            var maxScore = rewards.GetMaxReward().Score;

            // Each threshold is a fraction of the top reward's score. For example, with a maximum
            // of 200, a reward at 50 becomes 0.25.
            var partValues = rewards.Rewards
                .Select(reward => reward.Score / ((float)maxScore))
                .ToArray();

            _progressBar.Initialize(partsArray, partValues);
            // The parameter is a float, so this is not integer division: 120 / 200 gives 0.6.
            _progressBar.SetProgress(dailyPvpScore / maxScore);
        }
    }


    [UiScreen(Type = ScreenType.PvpDailyRewards)]
    public class PvpDailyRewardsPopup : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private GameObject _rewardsParent;
        [SerializeField] private PvpDailyRewardView _rewardItem;

        [SerializeField] private Text _rewardUpdateTime;
        [SerializeField] private Text _nextRewardPhrase;

        private MonoBehaviourPool<PvpDailyRewardView> _rewardItems;

        private void Awake()
        {
            // The pool clones the _rewardItem template under _rewardsParent.
            _rewardItems = new MonoBehaviourPool<PvpDailyRewardView>(_rewardItem, _rewardsParent.transform, 4);
        }

        [UsedImplicitly]
        public void OnClose()
        {
            UIManager.CloseScreen(ScreenType.PvpDailyRewards);
        }

        public void InitWithContext(object context)
        {
            // Releasing every pooled view first drops the items from an earlier opening before the
            // current list is built.
            _rewardItems.ReleaseAll();

            var userInfo = UserInfo.GetUserInfo();
            
            var dailyPvpScore = userInfo.DailyPvpScore.CurrentValue;
            var storage = Storage.GetStorage();
            var rewards = storage.PvpRewards;
            
            var nextReward = rewards.GetNextReward(dailyPvpScore);

            // A null received list shows no reward items.
            if (userInfo.ReceivedPvpRewards != null)
            {
                foreach (var reward in userInfo.ReceivedPvpRewards)
                {
                    var rewardItem = _rewardItems.Take();
                    rewardItem.Initialize(reward.MoneyType, reward.Amount);
                }
            }

            var offset = DateTime.Now.Date.Add(storage.Settings.DayStartOffset);
            var formattedOffset = offset.ToShortTimeString();

            _rewardUpdateTime.text = storage.GetPhrase("PvPAwardBottomText2").F(formattedOffset);

            // The phrase is hidden when GetNextReward returns null.
            _nextRewardPhrase.gameObject.SetActive(nextReward != null);
            if (nextReward != null)
            {
                // For example, a next reward at 150 with a current score of 120 leaves 30. That
                // number, the money code and the amount fill the phrase.
                var leftToNextReward = nextReward.Score - dailyPvpScore;
                _nextRewardPhrase.text = storage.GetPhrase("PvPAwardBottomText").F(
                    leftToNextReward, 
                    nextReward.MoneyType.Code, 
                    nextReward.Amount);
            }
        }
    }
}
