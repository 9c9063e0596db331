/*
 * Holds the player's current PvP group as sent by the server: its size, id, bet, timing, member
 * list and lifecycle state, all as observables. UpdateData refreshes every field from the pvp
 * block and then announces the change on the main command stream, so listeners on that event see a
 * fully updated object. IsInGroup and ExpireTime derive answers from these fields plus the clock
 * and the PvP settings in Storage.
 */
using System.Collections.Generic;
using System;
using Yarx.Subjects;
using UnityEngine;
using Assets.Scripts.Common;

namespace ServerSide.UserInfoComponents
{
	public class PvpInfo : IInviteInfo
	{
		public const string PVP_KEY = "pvp"; 
		public const string EVENT_PVP_INFO_UPDATED = "PvpInfo.EventPvpInfoUpdated";

		/// <summary>
		/// Filled from the server's state string in UpdateState; any unrecognised string ends up as
		/// None.
		/// </summary>
		public enum StateType
		{
			None = 0,
			Waiting = 1,
			Prepare = 2,
			Start = 3,
			Started = 4
		}

		#region UserInfo
		public class PvpUser : AnotherUser
		{
			public DateTime GroupJoinTime {get; protected set;}

			public override void Parse(Dictionary<string, object> data)
			{
				base.Parse(data);
				// A missing ctime falls back to int.MaxValue, giving a join time far in the future
				// instead of the epoch.
				GroupJoinTime = Utils.CreateFromUnixTime(JsonUtils.JsonGetInt("ctime", data, int.MaxValue));
			}

			/// <summary>
			/// Builds a PvpUser for the local player from UserInfo's current values, with the join
			/// time set to now and the weapon taken from the best last-used primary weapon.
			/// </summary>
			public static PvpUser CreateSelf()
			{
				var userInfo = UserInfo.GetUserInfo();
				return new PvpUser{
					GroupJoinTime = TimeManager.Get().Now
					, UserId = userInfo.UserId.CurrentValue.ToString()
					, Name = userInfo.Name.CurrentValue
					, ArmorId = userInfo.ArmorId.CurrentValue
					, WeaponId = new UnityBehavior<int>(userInfo.LastSelectedWeapons.GetBestLastPrimaryWeaponInfo().Id)
					, Avatar = userInfo.AvatarId.CurrentValue
					, Country = userInfo.Country.CurrentValue
					, Level = userInfo.Level.CurrentValue
					, Rating = userInfo.Rating.CurrentValue
				};
			}
		}
		#endregion

		public readonly UnityBehavior<int> SizeId = new UnityBehavior<int>(0);
		public readonly UnityBehavior<int> GroupId = new UnityBehavior<int>(0);
		public readonly UnityBehavior<int> BetId = new UnityBehavior<int>(0);
		public readonly UnityBehavior<StateType> State = new UnityBehavior<StateType>(StateType.None);
		public readonly UnityBehavior<DateTime> GroupCreateTime = new UnityBehavior<DateTime>(DateTime.MinValue);
		public readonly UnityBehavior<DateTime> StartTime = new UnityBehavior<DateTime>(DateTime.MinValue);
		public readonly ReactiveList<PvpUser> Users = new ReactiveList<PvpUser>();
		public readonly UnityBehavior<DateTime> MaxSearchTime = new UnityBehavior<DateTime>(DateTime.MinValue);

		#region IInviteInfo
		public string InvitedUserName
		{
			get
			{
				// Relies on Users holding at least one entry.
				return Users[0].Name;
			}
		}
		#endregion IInviteInfo

		/// <summary>
		/// The invitation lapses a fixed duration from Storage's PvP settings after the group was
		/// created.
		/// </summary>
		public DateTime ExpireTime { get { return GroupCreateTime.CurrentValue + ServerData.Storage.GetStorage().PvpSettings.PvpInvitationDuration; } }
		public int PvpSizeId { get { return SizeId.CurrentValue; } }
		public int Id { get { return GroupId.CurrentValue; } }
		public bool IsWaitingForStart { get; private set; }

		/// <summary>
		/// None is never in a group and Prepare always is; any other state counts only while the
		/// clock is strictly between the group's creation time and its maximum search time.
		/// </summary>
		public bool IsInGroup{ get {
				if(State.CurrentValue == StateType.None)
				{ 
					return false;
				} 
				if(State.CurrentValue == StateType.Prepare)
				{ 
					return true; 
				}
				var currentTime = TimeManager.Get().Now;
				return currentTime > GroupCreateTime.CurrentValue && currentTime < MaxSearchTime.CurrentValue;
			}}

		public void UpdateData(Dictionary<string, object> data)
		{
			if(!data.ContainsKey(PVP_KEY))
				return;

			var pvpData = Assets.Scripts.Common.JsonUtils.JsonGetDict(PVP_KEY, data);

			// Missing size and id default to -1, while a missing bet defaults to 0 and missing
			// times to the Unix epoch.
			SizeId.OnNext(JsonUtils.JsonGetInt("size_id", pvpData, -1));
			GroupId.OnNext(JsonUtils.JsonGetInt("id", pvpData, -1));
			BetId.OnNext(JsonUtils.JsonGetInt("betId", pvpData, 0));
			GroupCreateTime.OnNext( Utils.CreateFromUnixTime(JsonUtils.JsonGetInt("ctime", pvpData, 0)));
			MaxSearchTime.OnNext(Utils.CreateFromUnixTime(JsonUtils.JsonGetInt("max_search_time", pvpData, 0)));
			StartTime.OnNext( Utils.CreateFromUnixTime(JsonUtils.JsonGetInt("startTime", pvpData, 0)));
			// Only the exact value 1 counts as waiting; any other value, including a missing key,
			// is false.
			IsWaitingForStart = (JsonUtils.JsonGetInt("waitingForStart", pvpData, 0) == 1) ? true : false;
 
			// Users are refreshed before State, so subscribers reacting to a state change already
			// find the new member list.
			UpdateUsers(pvpData); 
			UpdateState(pvpData);

			// Raised last, after every field and the user list are set.
			CommandsStreams.Main.OnNext(EVENT_PVP_INFO_UPDATED);
		}
		

		/// <summary>
		/// The group as the server knows it, under the keys UpdateData reads.
		/// </summary>
		public Dictionary<string, object> ToJson()
		{
			return new Dictionary<string, object>
			{
				{"id", GroupId.CurrentValue},
				{"size_id", SizeId.CurrentValue},
				{"betId", BetId.CurrentValue}
			};
		}

		private void UpdateState(Dictionary<string, object> data)
		{
			var pvpStatusTypeMap = new Dictionary<string, StateType>
			{
				{"waiting", StateType.Waiting},
				{"prepare", StateType.Prepare},
				{"start", StateType.Start},
				{"started", StateType.Started}
			};
			var strPvpState = JsonUtils.JsonGetString("state", data);
			// The string is looked up in the map with None given as the fallback.
			State.OnNext(Utils.GetValueAlways(pvpStatusTypeMap, strPvpState, StateType.None));
			Debug.Log(Utils.F("<color=green>PvP state: {0}</color>", State.CurrentValue));
		}

		private void UpdateUsers(Dictionary<string, object> data)
		{
			var usersData = Assets.Scripts.Common.JsonUtils.JsonGetDict("users", data);
			// The whole list is parsed first, so a failure in any user's data throws before Users
			// is cleared and the old list survives.
			var usersList = new List<PvpUser>();
			foreach(var key in usersData.Keys)
			{
				var user = new PvpUser();
				user.Parse(usersData[key].CastToDictonary());
				usersList.Add(user);
			}
	
			// Users is replaced wholesale rather than merged; members missing from the payload
			// disappear.
			Users.Clear();
			Users.AddRange(usersList);
		}
	}
}
