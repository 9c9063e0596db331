/*
 * Holds skill upgrade levels by skill name, read from a server dictionary; upgrading produces a
 * new object and leaves this one unchanged.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;

namespace ServerSide.UserInfoComponents
{
	public class SkillsUpgradesData : IComparable
	{
		private const string SKILLS_UPGRADES_KEY = "skillsUpgrades";
		public readonly Dictionary<string, int> SkillsUpgrades = new Dictionary<string, int>();

		public SkillsUpgradesData()
		{
		}

		public SkillsUpgradesData(Dictionary<string, object> data)
		{
			// A null dictionary, or one without the key, leaves the map empty.
			if (data != null && data.ContainsKey(SKILLS_UPGRADES_KEY))
			{
				var dict = JsonUtils.JsonGetDict(SKILLS_UPGRADES_KEY, data);
				foreach (var keyValuePair in dict)
				{
					SkillsUpgrades.Add(keyValuePair.Key, keyValuePair.Value.ConvertToInt());
				}
			}
		}

		public SkillsUpgradesData(Dictionary<string, int> skillsUpgrades)
		{
			// Stores the given dictionary itself; Upgrade and Clone pass it a fresh clone.
			SkillsUpgrades = skillsUpgrades;
		}

		public virtual int CompareTo(object obj)
		{
			var other = obj as SkillsUpgradesData;
			return other != null ? SkillsUpgrades.CompareTo(other.SkillsUpgrades) : 1;
		}

		public int GetSkillLevel(string skillName)
		{
			return SkillsUpgrades.GetSkillLevel(skillName);
		}

		public SkillsUpgradesData Upgrade(string skillId, int levelsCount = 1)
		{
			var skillsUpgradesWithAdded = SkillsUpgrades.Clone();
			// Levels below 1 are raised to 1, so Upgrade(id, 0) still passes 1 to AddValue.
			skillsUpgradesWithAdded.AddValue(skillId, Mathf.Max(1, levelsCount));
			return new SkillsUpgradesData(skillsUpgradesWithAdded);
		}

		public SkillsUpgradesData Clone()
		{
			return new SkillsUpgradesData(SkillsUpgrades.Clone());
		}
	}
}
