/*
 * Tracks offer fight rewards waiting to be shown and later opens a resource popup for each one the
 * user has received. Ids arrive through AddRewardToShow and are stored as unreceived; when the
 * user's offer fight list gains an id, its entry is marked received. TryShowUnreceivedRewards then
 * shows and removes received entries. The map is kept in PlayerPrefs as a JSON object with string
 * keys. OnUserInfoReceived must run first, since it creates the map the other methods use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UnityEngine;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;
using Random = System.Random;

namespace UI
{
    public class OfferFightRewardScreenController : IDisposable
    {
        private const string EVENT_ADD_REWARD_TO_SHOW = "OfferFightRewardScreenController.AddRewardToShow";
        
        private const string PLAYER_PREFS_KEY_RECEIVED_REWARDS = "OfferFightRewardScreenController.ReceivedRewards";

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Награды, которые нужно показать
        /// [OfferFightId] = IsReceived
        /// </summary>
        private Dictionary<int, bool> _rewards;

        /// <summary>
        /// Does nothing once subscriptions exist. When userInfoReceived is false the map is loaded
        /// but nothing is subscribed, so a later call loads it again.
        /// </summary>
        public void OnUserInfoReceived(bool userInfoReceived)
        {
	        if (_subscriptions != null)
	        {
		        return;
	        }
	        
			Load();

			if (userInfoReceived)
			{
				var userInfo = UserInfo.GetUserInfo();

				_subscriptions = new CompositeDisposable
				{
					userInfo.OfferFights.Subscribe(OnOfferFightsChanged),
					CommandsStreams.Main.Subscribe<int>(EVENT_ADD_REWARD_TO_SHOW, OnAddRewardToShow)
				};
			}
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		/// <summary>
		/// Only add-style commands mark tracked ids as received, and ids not already in the map are
		/// ignored. The change reaches PlayerPrefs at the next Save.
		/// </summary>
		private void OnOfferFightsChanged(ReactiveListCommand command, int[] offerFightIds)
		{
			switch (command)
			{
				case ReactiveListCommand.NewList:
				case ReactiveListCommand.Add:
				case ReactiveListCommand.AddRange:
				case ReactiveListCommand.NewElements:
					foreach (var offerFightId in offerFightIds)
					{
						if (_rewards.ContainsKey(offerFightId))
						{
							_rewards[offerFightId] = true;
						}
					}
					break;
			}
		}

		public static void AddRewardToShow(int rewardId)
		{
			CommandsStreams.Main.OnNext(EVENT_ADD_REWARD_TO_SHOW, rewardId);
		}

		private void OnAddRewardToShow(int rewardId)
		{
			var userInfo = UserInfo.GetUserInfo();
			// Ids the user already has, or that are already tracked, are not added.
			if (userInfo.OfferFights.Contains(rewardId) || _rewards.ContainsKey(rewardId))
			{
				return;
			}

			_rewards[rewardId] = false;

			Save();
		}

        public IEnumerator TryShowUnreceivedRewards()
        {
	        var storage = Storage.GetStorage();

	        // Iterates over a copy of the keys because entries are removed inside the loop, and
	        // removing them while enumerating the dictionary itself would throw. Example: with {7:
	        // true, 9: false} and fight 7 in storage with bonus data, 7 is shown and removed, 9 is
	        // kept, and {"9": false} is saved.
	        foreach (var rewardId in _rewards.Keys.ToList())
		    {
			    OfferFight offerFight;
			    // Unreceived entries are kept until their fight is received.
			    if (!_rewards[rewardId]) // награда не получена
			    {
				    continue;
			    }
			    if (!storage.OfferFights.TryGetValue(rewardId, out offerFight) // нет награды
			        || offerFight.Fight.Data.Bonus == null) // нет описания бонусов
			    {
				    _rewards.Remove(rewardId);
				    continue;
			    }

			    // Only the money elements of the bonus are passed to the popup.
			    var moneys = new List<Money.MoneyStruct>();
			    foreach (var element in offerFight.Fight.Data.Bonus.Elements)
			    {
				    if (element.Data.DataIsMoney())
				    {
					    moneys.Add(element.Data.DataAsMoney().Data);
				    }
			    }
			    // удалить награду
			    _rewards.Remove(rewardId);

			    var dontShowOnScreens = new List<ScreenType>
			    {
				    ScreenType.ArmorOfferScreen,
				    ScreenType.CompanionOfferScreen,
				    ScreenType.WeaponOfferScreen,
			    };

			    // On the three offer screens the popup is opened directly; on any other screen it
			    // goes through FlowScreen.
			    if (!dontShowOnScreens.Contains(UIManager.GetTopScreen()))
			    {
				    UIManager.FlowScreen(ScreenType.GetResourcePopup, moneys);
			    }
			    else
			    {
				    UIManager.OpenScreen(ScreenType.GetResourcePopup, moneys);
			    }
		    }

	        Save();

            yield return null;
        }

        private void Load()
        {
	        _rewards = new Dictionary<int, bool>();

            var rewardsString = PlayerPrefs.GetString(PLAYER_PREFS_KEY_RECEIVED_REWARDS, string.Empty);
            if (string.IsNullOrEmpty(rewardsString))
            {
                return;
            }

            var json = JsonUtils.DeserializeAlwaysDict(rewardsString);
            foreach (var pair in json)
            {
                // Keys are numeric strings because Save writes them with ToString.
                var rewardId = Convert.ToInt32(pair.Key);
                var isReceived = Convert.ToBoolean(pair.Value);

                _rewards[rewardId] = isReceived;
            }
        }

        private void Save()
        {
            PlayerPrefs.SetString(PLAYER_PREFS_KEY_RECEIVED_REWARDS, JsonUtils.Serialize(_rewards.ToDictionary(pair => pair.Key.ToString(), pair => (object)pair.Value)));
        }
    }
}
