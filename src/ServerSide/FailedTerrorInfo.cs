/*
 * Describes a failed-terror globe point read from server data, and collects such points in a
 * container created with the key "failedTerrors". Initialize fills every field once from a
 * dictionary. Update ignores its data and returns false, so the fields change only through
 * Initialize.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;

namespace ServerSide
{
	public class FailedTerrorInfo : IInitializablePoint<FailedTerrorInfo>, IRewardDronePoint
	{
		public DronePointType Type { get { return DronePointType.FailedTerror; } }

		public int Id { get; private set; }
		public int GlobePointId { get; private set; }

		public int TerrorId { get; private set; }

		public System.DateTime TimeEnd { get; private set; }

		public BonusLogInfo Rewards { get; private set; }

		/// <summary>
		/// Read from the global user info's drones on every access instead of being stored.
		/// </summary>
		public bool HasSentDrone { get { return UserInfo.GetUserInfo().Drones.HasSendedDroneToPoint(this); } }

		public FailedTerrorInfo Initialize(int id, Dictionary<string, object> data)
		{
			Id = id;
			GlobePointId = JsonUtils.JsonGetInt("point", data);
			TerrorId = JsonUtils.JsonGetInt("terrorId", data);
			var failedRewardCoef = JsonUtils.JsonGetFloat("failRewardCoef", data);
			Rewards = BonusLogInfo.TryGetBonusLogInfo("bonus", data, failedRewardCoef);
			// timeEnd is read as an int Unix time and converted to a DateTime.
			TimeEnd = Assets.Scripts.Common.Utils.CreateFromUnixTime(JsonUtils.JsonGetInt("timeEnd", data));
			return this;
		}

		public bool Update(Dictionary<string, object> data)
		{
			return false;
		}
	}

	public class FailedTerrors : UserPointsContainer<FailedTerrorInfo>
	{
		private const string FAILED_TERRORS_KEY = "failedTerrors";
		public FailedTerrors()
			: base(FAILED_TERRORS_KEY)
		{}
	}
}
