/*
 * Mirrors the player's terror state from server data: the cooldown end, the terror ids with
 * rewards waiting, and the terror points with their statuses. Parse runs the three readers in
 * turn, and each skips its part when the key is missing. The lists are synced in place, so
 * existing entries and their subscribers survive. TerrorPoint reads a single point record on its
 * own and reports whether its status changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Newtonsoft.Json;
using ServerSide.Responces;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
	public class TerrorInfo : BaseComponentInfo
	{
		public const string EVENT_TERROR_POINTS_UPDATES = "TerrorInfo.EventTerrorPointsUpdates";
		
		public ReactiveList<Point> Points = new ReactiveList<Point>();
		public ReactiveList<int> TerrorIdsForReward = new ReactiveList<int>();

		public UnityBehavior<DateTime> ResetTime = new UnityBehavior<DateTime>(DateTime.MinValue);

		public TerrorInfo()
		{
			
		}
		
		public void Parse(Dictionary<string, object> data)
		{
			ParseCooldown(data);
			ParseRewards(data);
			ParsePoints(data);
		}

		private void ParseCooldown(Dictionary<string, object> data)
		{
			if(data.ContainsKey("terrorsCooldown"))
				ResetTime.OnNext(ParseDateTime(data, "terrorsCooldown"));
		}
		
		private void ParseRewards(Dictionary<string, object> data)
		{
			if(!data.ContainsKey("terrorRewards"))
				return;
			
			Dictionary<string, object> terrorRewards = ParseDictionary(data, "terrorRewards", null);
			
			// Ids sent again are struck off this list, new ones added, and those left over
			// removed; the reward values themselves are ignored.
			List<int> idsForRemove = TerrorIdsForReward.ToList();
			foreach (var keyValue in terrorRewards)
			{
				int terrorId = keyValue.Key.StringToInt();
				if (TerrorIdsForReward.Contains(terrorId))
				{
					idsForRemove.Remove(terrorId);
					continue;
				}
				
				TerrorIdsForReward.Add(terrorId);
			}
			TerrorIdsForReward.RemoveAll(terrorId => idsForRemove.Contains(terrorId));
		}

		private void ParsePoints(Dictionary<string, object> data)
		{
			if(!data.ContainsKey("terrors"))
				return;
			var storage = ServerData.Storage.GetStorage();
			var terrorData = ParseDictionary(data, "terrors", null);
			
			List<Point> pointsForRemove = Points.ToList();
			foreach (var keyValue in terrorData)
			{
				// A record that isn't a CMixArray becomes an empty one, so every field reads 0.
				var pointData = (keyValue.Value as AmfData.CMixArray ?? new AmfData.CMixArray(0)).Dynamic;
				Dictionary<string, object> rewardData = JsonUtils.JsonGetHashtable("reward", pointData);
				Point point = new Point
				{
					Rewards = new BonusLogInfo().AddItem(rewardData, 1f),
					TerrorId = ParseInt(pointData, "terrorId", 0),
					FightIndex = ParseInt(pointData, "fightIndex", 0),
					PointId = ParseInt(pointData, "point", 0),
					DpsLocation = ParseInt(pointData, "dpsLocation", 0),
				};
				// Points whose terror isn't in storage are skipped; an old point with that pair
				// then stays in pointsForRemove and is removed.
				if (!storage.Terrors.ContainsKey(point.TerrorId))
				{
					continue;
				}

				point.Status.OnNext((Point.StatusE) ParseInt(pointData, "status", 0));

				// Matched on TerrorId and PointId; for a match only the status is copied, so the
				// old point's rewards and other fields stay as first read.
				Point oldPoint = Points.FirstOrDefault((item) => item.Equals(point));
				if (oldPoint == null)
				{
					Points.Add(point);
				}
				else
				{
					pointsForRemove.Remove(oldPoint);
					oldPoint.Status.OnNext(point.Status.CurrentValue);
				}
			}
			Points.RemoveAll(point => pointsForRemove.Contains(point));
			
			pointsForRemove.Clear();
			CommandsStreams.Main.OnNext(EVENT_TERROR_POINTS_UPDATES);
		}
		
		public class Point
		{
			public int TerrorId;
			public int FightIndex;
			public int PointId;
			public int DpsLocation;
			public BonusLogInfo Rewards;
			public UnityBehavior<StatusE> Status = new UnityBehavior<StatusE>(StatusE.Undefined);

			public int Id
			{
				get { return TerrorId; }
			}

			public int GlobePointId
			{
				get { return PointId; }
			}
			
			public bool Equals(Point obj)
			{
				// Only explicit calls like ParsePoints' lookup use this overload; List Contains
				// and Remove still compare references, since object.Equals isn't overridden.
				return TerrorId == obj.TerrorId && PointId == obj.PointId;
			}

			public override string ToString()
			{
				return ("TerrorId={0}, PointId={1}, Status={2}\n").F(TerrorId, PointId, Status.CurrentValue);
			}
			
			public enum StatusE
			{                    
				Undefined = 0,
				/// <summary>
				/// The status field is cast straight to this enum; there is no value 1.
				/// </summary>
				New = 2,
				Received = 3,
				Complete = 4,
			}
		}

		/// <summary>
		/// A terror point read on its own from one server record, for the globe point controllers.
		/// </summary>
		public class TerrorPoint : Point, IInitializablePoint<TerrorPoint>, IUserPoint
		{
			public TerrorPoint Initialize(int id, Dictionary<string, object> data)
			{
				// The id argument is the fallback when the record has no terrorId.
				TerrorId = ParseInt(data, "terrorId", id);
				FightIndex = ParseInt(data, "fightIndex", 0);
				PointId = ParseInt(data, "point", 0);
				DpsLocation = ParseInt(data, "dpsLocation", 0);
				Rewards = new BonusLogInfo().AddItem(JsonUtils.JsonGetHashtable("reward", data), 1f);
				// Update sets the initial status; a status of 0 or none matches the Undefined
				// start and leaves it unchanged.
				Update(data);
				return this;
			}

			/// <summary>
			/// Only the status changes after the point is created.
			/// </summary>
			public bool Update(Dictionary<string, object> data)
			{
				var status = (StatusE) ParseInt(data, "status", 0);
				if (status == Status.CurrentValue)
				{
					// Returning false lets callers tell an unchanged status from a new one.
					return false;
				}

				Status.OnNext(status);
				return true;
			}
		}
	}
}
