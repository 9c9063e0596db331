/*
 * Keeps the base-defence history entries received from the server and remembers in PlayerPrefs,
 * across sessions, which ones the player has viewed. Deserialize brings the list in line with the
 * server's keys and gives each entry a viewed flag, either loaded from PlayerPrefs or a new false
 * one. Flags that are unviewed when their entry is added are watched, and a change to true saves
 * all flags again. Dispose releases those watches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide
{
	public sealed class BaseDefenceHistory : IDisposable
	{
		private const string BASE_DEFENCE_HISTORY = "BaseDefenceHistory";

		/// <summary>
		/// Viewed flags by entry id, loaded once in the constructor; Deserialize never removes ids
		/// from it, so saved flags outlive their entries.
		/// </summary>
		private readonly Dictionary<string, Yarx.Subjects.UnityBehavior<bool>> _isViewedBehaviours;
		/// <summary>
		/// Subscriptions for entries whose flag was false when they were added, keyed by entry id.
		/// </summary>
		private readonly Dictionary<string, IDisposable> _subscriptions = new Dictionary<string, IDisposable>();

		public BaseDefenceHistory()
		{
			BaseDefenceHistoryItems = new Yarx.Subjects.ReactiveList<BaseDefenceHistoryItem>();
			_isViewedBehaviours = Load();
		}

		public Yarx.Subjects.ReactiveList<BaseDefenceHistoryItem> BaseDefenceHistoryItems { get; private set; }

		/// <summary>
		/// Null data leaves the list as it is. Keys already listed are skipped, new keys add an
		/// entry, and listed entries whose id is missing from data are removed along with their
		/// subscription; the feature notifications are then told to refresh.
		/// </summary>
		public void Deserialize(Dictionary<string, object> data)
		{
			if (data == null)
			{
				return;
			}

			// Despite its name, this lazy query selects the entries that stay, those whose id is
			// still a key in data; the removal list is built with ToList before any entry is
			// added.
			var removedItems = BaseDefenceHistoryItems.Where(hi => data.ContainsKey(hi.Id));
			var removedItemsList = BaseDefenceHistoryItems.Except(removedItems).ToList();

			foreach (var dataItem in data)
			{
				if (removedItems.Any(ei => ei.Id == dataItem.Key))
				{
					continue;
				}

				UnityBehavior<bool> isViewedBehavior;
				if (!_isViewedBehaviours.TryGetValue(dataItem.Key, out isViewedBehavior))
				{
					_isViewedBehaviours[dataItem.Key] = isViewedBehavior = new UnityBehavior<bool>(false);
				}

				BaseDefenceHistoryItems.Add(
					new BaseDefenceHistoryItem(
						dataItem.Key,
						JsonUtils.JsonGetDict(dataItem.Value),
						isViewedBehavior));

				// An entry already viewed needs no watch, since only a change to true triggers a
				// save.
				if (isViewedBehavior.CurrentValue)
				{
					continue;
				}

				_subscriptions[dataItem.Key] = isViewedBehavior.Subscribe(OnViewedChanged);
			}

			foreach (var item in removedItemsList)
			{
				IDisposable subscription;
				if (_subscriptions.TryGetValue(item.Id, out subscription))
				{
					subscription.Dispose();
					_subscriptions.Remove(item.Id);
				}
				BaseDefenceHistoryItems.Remove(item);
			}

			CommandsStreams.Main.OnNext("FeaturesNotificationsController.EventStateUpdate");
		}

		private void OnViewedChanged(bool isViewed)
		{
			if (!isViewed)
			{
				return;
			}

			// Writes every flag and not just the changed one, so the stored map matches
			// _isViewedBehaviours.
			Save(_isViewedBehaviours);
		}

		private Dictionary<string, UnityBehavior<bool>> Load()
		{
			// A missing or empty value means nothing has been saved yet and gives an empty map.
			var rawString = PlayerPrefs.GetString(BASE_DEFENCE_HISTORY);
			if (string.IsNullOrEmpty(rawString))
			{
				return new Dictionary<string, UnityBehavior<bool>>();
			}

			var rawData = JsonUtils.DeserializeAlwaysDict(rawString);
			return rawData.ToDictionary(d => d.Key, d => new UnityBehavior<bool>(Convert.ToBoolean(d.Value)));
		}

		private void Save(Dictionary<string, UnityBehavior<bool>> isViewedBehaviours)
		{
			var isViewedRawData = isViewedBehaviours.ToDictionary(b => b.Key, b => (object) b.Value.CurrentValue);
			PlayerPrefs.SetString(BASE_DEFENCE_HISTORY, JsonUtils.Serialize(isViewedRawData));
		}

		public void Dispose()
		{
			foreach (var subscription in _subscriptions.Values)
			{
				subscription.Dispose();
			}
			_subscriptions.Clear();
		}

		public sealed class BaseDefenceHistoryItem
		{
			public BaseDefenceHistoryItem(string id, Dictionary<string, object> data, Yarx.Subjects.UnityBehavior<bool> isViewed)
			{
				Id = id;

				object lossResData;

				// LostResource stays null when the entry has no "lossRes" object.
				if (data.TryGetValue("lossRes", out lossResData))
				{
					var lossResJson = JsonUtils.JsonGetDict(lossResData);
					LostResource = new UserInfo.MoneyCount(
						JsonUtils.JsonGetInt("moneyType", lossResJson),
						JsonUtils.JsonGetInt("money", lossResJson)
						);
				}

				// A missing attackerId or avatar defaults to -1; an attacker id of 0 or -1 marks
				// the entry as the first mission.
				AttackerId = JsonUtils.JsonGetInt("attackerId", data, -1);
				AvatarId = JsonUtils.JsonGetInt("avatar", data, -1);
				// The "time" value is read as Unix time and converted to local time.
				AttackTime = Utils.CreateFromUnixTime(JsonUtils.JsonGetInt("time", data)).ToLocalTime();
				CountryCode = JsonUtils.JsonGetString("country", data, string.Empty);
				RatingDelta = JsonUtils.JsonGetInt("ratingDelta", data, 0);
				Name = JsonUtils.JsonGetString("name", data, string.Empty);
				HasPremium = JsonUtils.JsonGetBool("hasPremium", data, false);
				IsFirstMission = AttackerId == 0 || AttackerId == -1;
				IsViewed = isViewed;
			}

			public string Id { get; private set; }

			public UserInfo.MoneyCount LostResource
			{
				get; private set;
			}

			public int AttackerId
			{
				get; private set;
			}

			public int AvatarId
			{
				get; private set;
			}

			public DateTime AttackTime
			{
				get; private set;
			}

			public string CountryCode
			{
				get; private set;
			}

			public int RatingDelta
			{
				get; private set;
			}

			public string Name
			{
				get; private set;
			}

			public bool HasPremium
			{
				get; private set;
			}

			public bool IsFirstMission
			{
				get; private set;
			}

			public Yarx.Subjects.UnityBehavior<bool> IsViewed { get; private set; }
		}
	}
}
