/*
 * Base for owned items with upgradable skills. It wraps a storage item and a reactive set of skill
 * upgrade levels, and derives levels, skill values, upgrade prices and full-upgrade state from the
 * two. Instances compare and test equal by item id. Static helpers read typed values from loosely
 * typed server dictionaries, falling back to a default when the dictionary is null, the key is
 * missing or the value has an unhandled type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.Common;
using ServerData;
using UI;
using UI.Screens.PlayerProfile;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;

namespace ServerSide.UserInfoComponents
{
	public class BaseComponentInfo : IComparable<BaseComponentInfo>, IEquatable<BaseComponentInfo>, IUpgradableItem, IHasItem
	{
		public const string HEALTH_SKILL_NAME = "HP";
		public static string UPGRADE_SKILL = "LEVEL";
		public Item Item { get; set; }
		public UnityBehavior<SkillsUpgradesData> SkillsUpgradesData { get; set; }

		public int Id
		{
			get { return Item.Id; }
		}

		public List<UserInfo.MoneyCount> UpgradePrice
		{
			get  
			{
				var skill = Item.Skills.Find(s => s.Skill.Code == UPGRADE_SKILL);
				// Items without a LEVEL skill have no upgrade price.
				if (skill == null) return new List<UserInfo.MoneyCount>();
				var upgradeSkillLevel = GetSkillLevel(UPGRADE_SKILL);
				// Each price entry is keyed by its money type code and priced at the current LEVEL
				// skill level.
				return UserInfo.MoneyCount.CreateFromServerMoneyCounts(skill.Price, price => price.MoneyType.Code.ToString(), price => price.GetPriceForLevel(upgradeSkillLevel));
			}			
		}

		public bool CanBuyUpgrade(UserInfo userInfo)
		{
			// A fully upgraded item can never be upgraded further, whatever resources the user
			// has.
			return !IsFullyUpgraded() && userInfo.HasEnoughResources(UpgradePrice);
		}

		public int GetSkillLevel(string skillName)
		{
			return SkillsUpgradesData.CurrentValue.GetSkillLevel(skillName);
		}

		public int CompareTo(BaseComponentInfo other)
		{
			return Id.CompareTo(other.Id);
		}

		public bool Equals(BaseComponentInfo other)
		{
			return other != null && Id == other.Id;
		}

		public bool IsFullyUpgraded()
		{
			// True when no skill is below its LevelMax, which includes items with no skills at
			// all.
			return !Item.Skills.Exists(skill => GetSkillLevel(skill.Skill.Code) < skill.LevelMax);
		}

		public int GetLevel()
		{
			return Item.GetLevel(SkillsUpgradesData.CurrentValue.SkillsUpgrades);
		}
		
		public int GetMaxLevel()
		{
			return Item.GetMaxLevel();
		}

		public int GetHealth()
		{
			return (int)GetSkillValue(HEALTH_SKILL_NAME);
		}

		public float GetSkillValue(string code)
		{
			// Upgrade-only skills read the value at the current upgrade step (offset 0);
			// GetNextHealthValue reads the same table with offset 1.
			if (Item.IsSkillReceivedByUpgrade(code))
			{
				return Item.GetSkillUpgrade(code, SkillsUpgradesData.CurrentValue.SkillsUpgrades, 0);
			}
			return Item.GetSkillValue(code, SkillsUpgradesData.CurrentValue.SkillsUpgrades);
		}

		public int GetNextHealthValue()
		{
			return (int)(Item.GetSkillUpgrade(HEALTH_SKILL_NAME, SkillsUpgradesData.CurrentValue.SkillsUpgrades, 1));
		}

		public virtual void UpdateData(Dictionary<string, object> data)
		{
			// Replaces the whole upgrade state, so subscribers of SkillsUpgradesData see every
			// payload.
			SkillsUpgradesData.OnNext(new SkillsUpgradesData(data));
		}

		#region StaticMembers

		public static T ParseEnumFromString<T>(Dictionary<string, object> data, string key, T defaultValue)
		{
			var result = defaultValue;
			if (data == null)
				return result;

			if (!data.ContainsKey(key))
				return result;
			try
			{
				// Parsing ignores case; an empty or unknown name throws inside Enum.Parse, and the
				// default is returned.
				result = (T)Enum.Parse(typeof(T), ParseString(data, key, string.Empty), true);
			}
			catch
			{
				result = defaultValue;
			}
	        return result;
        }

		public static string ParseString(Dictionary<string, object> data, string key, string defaultValue = "")
		{
			if (data == null)
				return defaultValue;

			if (!data.ContainsKey(key))
				return defaultValue;

			// A present key with a non-string value also returns the default.
			return data[key] as string ?? defaultValue;
		}

		public static double ParseDouble(Dictionary<string, object> data, string key, int defaultValue = 0)
		{
			if (data == null)
				return defaultValue;

			if (!data.ContainsKey(key))
				return defaultValue;

			var value = data[key];
			if (value is double)
				return (double)value;

			if (value is int)
				return (int)value;

			if (value is string) {
				double result = 0;
				// Uses invariant culture and allows thousands separators, so "1,234.5" gives
				// 1234.5; an unparsable string gives 0, not the default.
				double.TryParse(value as string, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
			    return result;
			}

			return value.ConvertToDouble();
		}

		public static int ParseInt(Dictionary<string, object> data, string key, int defaultValue = 0)
		{
			if (data == null)
				return defaultValue;

			if (!data.ContainsKey(key))
				return defaultValue;

			var value = data[key];
			if (value is int)
				return (int)value;

			if (value is string)
				return ((string)value).StringToInt();

			// Other value types fall through to ConvertToInt.
			return value.ConvertToInt();
		}

		public static Dictionary<string, object> ParseDictionary(Dictionary<string, object> data, string key, Dictionary<string, object> defaultValue = null)
		{
			// A fresh empty dictionary is made per call when none is given, so callers can iterate
			// the result without a null check.
			if (defaultValue == null)
				defaultValue = new Dictionary<string, object>();

			if (data == null)
				return defaultValue;

			if (!data.ContainsKey(key))
				return defaultValue;

			var arr = data[key] as AmfData.CMixArray;
			if (arr != null)
			{
				// AMF mixed arrays carry their keyed part in Dynamic; a null Dynamic falls back to
				// the default.
				return arr.Dynamic ?? defaultValue;
			}

			var dict = data[key] as Dictionary<string, object>;
			return dict ?? defaultValue;
		}

		public static DateTime ParseDateTime(Dictionary<string, object> data, string key)
		{
			// A missing key gives 0 before the conversion.
			var time = ParseInt(data, key);
			return time.CreateFromUnixTime();
		}

		protected static bool UpdateValue<T>(T destination, T source, Action<T> setValue) where T : struct
		{
			// The setter runs only on a real change, and the return value tells the caller whether
			// anything changed.
			if (!destination.Equals(source))
			{
				setValue.Invoke(source);
				return true;
			}
			return false;
		}

		#endregion
	}
}
