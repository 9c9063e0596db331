/*
 * Holds per-fight counters and per-weapon damage parsed from a server dictionary, and compares two
 * instances by their counters. Parse fills the fields in place and appends to WeaponDamage.
 * CompareTo reads the same fields afterwards.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;

namespace ServerSide
{
	public class FightStatistic : System.IComparable
	{
		public int TotalTeamDamage;
		public int KillsWithGrenade;
		public int GrenadeDamage;
		public int KillsWithLauncher;
		public int TotalHealed;
		public int CompanionDamage;
		public int UsedGrenades;
		public int UsedFirstAidKits;
		public int UsedOther;
		public float Duration;

		public Dictionary<int, int> WeaponDamage = new Dictionary<int, int>();

		public void Parse(Dictionary<string, object> data)
		{
			CompanionDamage = BaseComponentInfo.ParseInt(data, "companionDamage", 0);
			// TotalTeamDamage comes from the "completed" key, and any missing key leaves its
			// counter at 0.
			TotalTeamDamage = BaseComponentInfo.ParseInt(data, "completed", 0);
			GrenadeDamage = BaseComponentInfo.ParseInt(data, "grenadeDamage", 0);
			KillsWithGrenade = BaseComponentInfo.ParseInt(data, "killsGrenade", 0);
			KillsWithLauncher = BaseComponentInfo.ParseInt(data, "killsGrenadeLauncher", 0);
			TotalHealed = BaseComponentInfo.ParseInt(data, "healed", 0);
			UsedGrenades = BaseComponentInfo.ParseInt(data, "usedGrenade", 0);
			UsedFirstAidKits = BaseComponentInfo.ParseInt(data, "usedFirstAidKit", 0);
			UsedOther = BaseComponentInfo.ParseInt(data, "usedOthers", 0);

			if (data.ContainsKey("weaponDamage"))
			{
				var weaponDmgs = JsonUtils.JsonGetHashtable("weaponDamage", data);
				foreach (var damage in weaponDmgs)
				{
					var key = 0;
					// A key that does not parse as an integer becomes 0. Add throws if two keys
					// map to the same number, or if WeaponDamage already holds that number from an
					// earlier Parse.
					int.TryParse(damage.Key, out key);
					var value = BaseComponentInfo.ParseInt(weaponDmgs, damage.Key, 0);
					WeaponDamage.Add(key, value);
				}
			}

			if (data.ContainsKey("duration"))
			{
				Duration = JsonUtils.CastToFloat(data["duration"]);
			}
		}

		/// <summary>
		/// Works as an equality test, not an ordering. It returns 0 for the same reference or when
		/// all eight listed counters match, and -1 otherwise, including for null or a
		/// non-FightStatistic. Duration, GrenadeDamage and WeaponDamage are not compared.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return 0;
			}
			var other = obj as FightStatistic;
			if (other == null
			    || other.TotalTeamDamage != TotalTeamDamage
			    || other.CompanionDamage != CompanionDamage
			    || other.KillsWithGrenade != KillsWithGrenade
			    || other.KillsWithLauncher != KillsWithLauncher
			    || other.TotalHealed != TotalHealed
			    || other.UsedFirstAidKits != UsedFirstAidKits
			    || other.UsedGrenades != UsedGrenades
			    || other.UsedOther != UsedOther)
			{
				return -1;
			}
			return 0;
		}
	}
}
