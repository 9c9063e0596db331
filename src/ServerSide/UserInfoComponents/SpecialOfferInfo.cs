/*
 * Tracks one special offer's server state (its status, start time and discount end) against its
 * storage definition. It also opens the offer screen that matches the offer's first bonus. Which
 * offers were already shown is a list of offer ids shared by all instances. That list is loaded
 * from PlayerPrefs once and saved back there each time a screen opens.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
	public class SpecialOfferInfo
	{
		private const string SHOWN_OFFERS_PREFS_KEY = "SpecialOfferInfo.ShownOffers";

		public readonly ServerData.Offers StorageOffer;
		public UnityBehavior<StatusType> Status = new UnityBehavior<StatusType>(StatusType.Inactive);
		public DateTime DiscountTime = DateTime.MinValue;
		public DateTime StartTime = DateTime.MinValue;

		private static readonly List<int> _shownOffers;

		static SpecialOfferInfo()
		{
			var prefsValue = PlayerPrefs.GetString(SHOWN_OFFERS_PREFS_KEY);
			// A null deserialization result falls back to an empty list, so WasShown has a list to
			// query.
			_shownOffers =  JsonConvert.DeserializeObject<List<int>>(prefsValue) ?? new List<int>();
		}

		public SpecialOfferInfo(ServerData.Offers storageOffer, Dictionary<string, object> data)
		{
			StorageOffer = storageOffer;
			UpdateData(data);
		}

		public bool IsDiscountActive =>
			TimeManager.Get().Now < DiscountTime;

		public TimeSpan DiscountTimeLeft => 
			IsDiscountActive ? DiscountTime - TimeManager.Get().Now: TimeSpan.Zero;

		public bool IsActive => Status.CurrentValue == StatusType.Active;

		public bool WasShown => _shownOffers.Contains(StorageOffer.Id);

		public void UpdateData(Dictionary<string, object> data)
		{
			// Missing keys read as 0 and a missing status as Inactive; the three fields are
			// overwritten on each call.
			var discountTime = JsonUtils.JsonGetInt("discountTime", data, 0);
			DiscountTime = discountTime.CreateFromUnixTime();
			var startTime = JsonUtils.JsonGetInt("createTime", data, 0);
			StartTime = startTime.CreateFromUnixTime();
			Status.OnNext((StatusType) JsonUtils.JsonGetInt("status", data, (int) StatusType.Inactive));
		}

		public ScreenType OpenDetailsScreen()
		{
			var screenType = GetDetailsScreenType();
			// With None nothing is recorded or opened; otherwise the offer id is appended and the
			// whole list saved before the sound command and the screen.
			if (screenType != ScreenType.None)
			{
				_shownOffers.Add(StorageOffer.Id);
				PlayerPrefs.SetString(SHOWN_OFFERS_PREFS_KEY, JsonConvert.SerializeObject(_shownOffers));
				CommandsStreams.Main.OnNext<int>("SoundManager.EventOfferScreenSound", StorageOffer.Id);
				UIManager.FlowScreen(screenType, Assets.Scripts.Common.Utils.WrapToContext(this), true);
			}
			return screenType;
		}

		/// <summary>
		/// The offer screen that shows an item of this kind; None for kinds without one.
		/// </summary>
		public static ScreenType GetScreen(ServerData.Item item)
		{
			if (item.IsWeapon())
			{
				return ScreenType.WeaponOfferScreen;
			}

			if (item.IsArmor())
			{
				return ScreenType.ArmorOfferScreen;
			}

			if (item.IsCompanion())
			{
				return ScreenType.CompanionOfferScreen;
			}

			return ScreenType.None;
		}

		private ScreenType GetDetailsScreenType()
		{
			var bonuses = StorageOffer.Bonus;
			// Only the first bonus decides the screen; a bonus that isn't an item, or an item that
			// is no weapon, armor or companion, gives None.
			var bonus = bonuses[0];
			if (bonus.DataIsItem())
			{
				var id = bonus.DataAsItem().Id;
				if (id.IsWeapon())
				{
					return ScreenType.WeaponOfferScreen;
				}

				if (id.IsArmor())
				{
					return ScreenType.ArmorOfferScreen;
				}

				if (id.IsCompanion())
				{
					return ScreenType.CompanionOfferScreen;
				}
			}

			return ScreenType.None;
		}

		public enum StatusType
		{
			/// <summary>
			/// The status field is cast straight to this enum, so any other number yields an
			/// unnamed value.
			/// </summary>
			Inactive = 1,
			Active = 2,
			Completed = 3,
			Rewarded = 4,
		}
	}
}
