/*
 * Plays IronSource rewarded videos and then grants the reward, which is either a bank bonus or a
 * chest opening. ShowVideo records which reward is pending. When no video is available the reward
 * is granted at once; otherwise the rewarded event triggers it. A bank reward is sent as a command
 * while a loader is shown. On success it waits until the loader is no longer the top screen, then
 * opens a popup of the money bonuses scaled by the current reward multiplier. Event handlers are
 * attached in Start and detached in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using UI.Screens;
using UI.Screens.Chests;
using UI.Screens.Common;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Debug = UnityEngine.Debug;

namespace ServerSide
{
    public class VideoAdController : Singleton<VideoAdController>
    {
        private const string APP_KEY = "IRONSOURCE_APP_KEY";
        private BankItem _currentBankItem;
        private ChestInfo _currentChest;
        private Action _onChestResponse;
        private string _rewardFightId;
        private IDisposable _topScreenSubscription;

        private void Start()
        {

            IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
            IronSourceEvents.onRewardedVideoAdClickedEvent += RewardedVideoAdClickedEvent;

            IronSource.Agent.init(APP_KEY);
        }

        protected override void OnDestroy()
        {
            // Releases the top-screen wait if the object is destroyed before the reward popup
            // appears.
            Utils.DisposeAndSetNull(ref _topScreenSubscription);

            IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;
            IronSourceEvents.onRewardedVideoAdClickedEvent -= RewardedVideoAdClickedEvent;

            base.OnDestroy();
        }

        private void OnApplicationPause(bool pause)
        {
            // Forwards the app pause state to the IronSource agent.
            IronSource.Agent.onApplicationPause(pause);
        }

        public void ShowVideo(BankItem videoBankItem)
        {
            _currentBankItem = videoBankItem;
            // Clearing the chest sends TakeReward down the bank-bonus path.
            _currentChest = null;
            if (IronSource.Agent.isRewardedVideoAvailable())
            {
                IronSource.Agent.showRewardedVideo();
            }
            else
            {
                // With no video available, the reward is granted without showing one.
                TakeReward();
            }
        }

        /// <summary>
        /// A video that opens the chest once the reward is granted; onResponse runs when the server
        /// answers, on success and on error. rewardFightId ties the chest to a fight reward.
        /// </summary>
        public void ShowVideo(ChestInfo chestInfo, Action onResponse, string rewardFightId = null)
        {
            // Clearing the bank item and storing the chest makes TakeReward open this chest.
            _currentBankItem = null;
            _currentChest = chestInfo;
            _onChestResponse = onResponse;
            _rewardFightId = rewardFightId;
            if (IronSource.Agent.isRewardedVideoAvailable())
            {
                IronSource.Agent.showRewardedVideo();
            }
            else
            {
                TakeReward();
            }
        }

        void RewardedVideoAvailabilityChangedEvent(bool canShowAd)
        {
            Debug.Log("RewardedVideoAvailabilityChangedEvent canShowAd = " + canShowAd);
        }
        void RewardedVideoAdOpenedEvent()
        {
            Debug.Log("RewardedVideoAdOpenedEvent");
        }

        //Invoked when the user completed the video and should be rewarded. 
        void RewardedVideoAdRewardedEvent(IronSourcePlacement ssp)
        {
            Debug.Log("RewardedVideoAdRewardedEvent");
            // The reward is granted only from this event; the close, start, end and other events
            // just log.
            TakeReward();
        }
        void RewardedVideoAdClosedEvent()
        {
            Debug.Log("RewardedVideoAdClosedEvent");
        }
        //Invoked when the video ad starts playing. 
        void RewardedVideoAdStartedEvent()
        {
            Debug.Log("RewardedVideoAdStartedEvent");
        }
        //Invoked when the video ad finishes playing. 
        void RewardedVideoAdEndedEvent()
        {
            Debug.Log("RewardedVideoAdEndedEvent");
        }
        void RewardedVideoAdShowFailedEvent(IronSourceError error)
        {
            Debug.Log(Utils.F("RewardedVideoAdShowFailedEvent code: {0}, description: {1}", error.getCode(), error.getDescription()));
        }

        void RewardedVideoAdClickedEvent(IronSourcePlacement ssp)
        {
            Debug.Log(Utils.F("RewardedVideoAdClickedEvent name: {0}", ssp.getRewardName()));
        }

        private void TakeReward()
        {
            // A pending chest takes precedence over the bank item.
            if (_currentChest != null)
            {
                TakeChestReward();
                return;
            }

            LoaderScreenController.ShowLoader(this);
            // Uses the bank item stored by ShowVideo; success and error both hide the loader.
            var command = new BankBonusCommand(_currentBankItem.Id)
            {
                OnSuccess = data => OnTakeRewardSuccess(),
                OnError = OnTakeRewardError
            };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }

        private void TakeChestReward()
        {
            var chestInfo = _currentChest;
            var onResponse = _onChestResponse;
            // Pending chest state is cleared before the request so this chest is consumed once;
            // the locals keep the values for the callbacks.
            _currentChest = null;
            _onChestResponse = null;
            BuyChestHelper.OpenByVideo(chestInfo, onResponse, error =>
            {
                Debug.LogError(error);
                // onResponse also runs after an error, so the caller hears back either way.
                onResponse.SafeInvoke();
            }, chestInfo.Chest.BehaviourIsEvent(), _rewardFightId);
        }

        private void OnTakeRewardSuccess()
        {
            LoaderScreenController.HideLoader(this);
            // The popup waits until the loader is no longer the top screen.
            _topScreenSubscription = CommandsStreams.Main.Subscribe<ScreenType>(UIManager.EVENT_TOP_SCREEN_CHANGED, OnTopScreenChanged);
            // Checks the current top screen at once; if it is not the loader, the subscription is
            // dropped and the popup opens immediately.
            OnTopScreenChanged(UIManager.GetTopScreen());
        }

        private void OnTakeRewardError(string error)
        {
            Debug.LogError(error);
            LoaderScreenController.HideLoader(this);
        }

        private void OnTopScreenChanged(ScreenType screenType)
        {
            if (screenType != ScreenType.Loader)
            {
                // Disposed on the first non-loader screen, so the popup opens only once.
                Utils.DisposeAndSetNull(ref _topScreenSubscription);
                ShowRewardScreen();
            }
        }

        private void ShowRewardScreen()
        {
            var moneyList = _currentBankItem.Bonus.FindAll(item => item.DataIsMoney());
            // Without money bonuses no popup is shown.
            if (moneyList.Count <= 0)
            {
                return;
            }

            var multiplier = UserInfo.GetUserInfo().GetCurrentRewardMultiplier();
            var storage = Storage.GetStorage();

            var bonus = moneyList.ConvertAll(input => input.DataAsMoney().Data);
            var rewards = new List<Money.MoneyStruct>();
            foreach (var moneyStruct in bonus)
            {
                // Amounts are floored after scaling: 25 × 1.5 = 37.5 gives 37.
                var value = Mathf.FloorToInt(moneyStruct.Money * multiplier);
                var reward = new Money.MoneyStruct(storage, moneyStruct.MoneyType.Code, value);
                rewards.Add(reward);
            }

            UIManager.OpenScreen(ScreenType.GetResourcePopup, rewards);
        }
    }
}
