/*
 * Reads the premium block of a server payload into two observable dates, the premium end time and
 * the next daily-bonus time. Each date is pushed only when its own key is present, so a partial
 * block leaves the other one as it was; both start at DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
	public class PremiumInfo
	{
		public const string PREMIUM_KEY = "premium";
		
		#region Implementation
		public void Update(Dictionary<string, object> data)
		{
			if(!data.ContainsKey(PREMIUM_KEY))
				return;

			var premiumData = Assets.Scripts.Common.JsonUtils.JsonGetHashtable(PREMIUM_KEY, data);
			if(premiumData.ContainsKey("timeEnd"))
				TimeEnd.OnNext(ParseTime(premiumData, "timeEnd"));
			if(premiumData.ContainsKey("dailyBonusUpdate"))
				DailyBonusUpdate.OnNext(ParseTime(premiumData, "dailyBonusUpdate"));
		}

		public UnityBehavior<DateTime> TimeEnd = new UnityBehavior<DateTime>(DateTime.MinValue);
		public UnityBehavior<DateTime> DailyBonusUpdate = new UnityBehavior<DateTime>(DateTime.MinValue);

		#endregion Implementation

		#region Service

		private DateTime ParseTime(Dictionary<string, object> data, string key)
		{
			// A missing or unreadable key parses as 0, which CreateFromUnixTime turns into the
			// Unix-epoch date rather than an error.
			return Assets.Scripts.Common.Utils.CreateFromUnixTime(BaseComponentInfo.ParseInt(data, key, 0));
		}
	
		#endregion Service
	}
}
