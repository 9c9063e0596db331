/*
 * Inspector-editable settings for balance autotests: which game and fight to run, how many times
 * to run it, and the loadouts of the player and companion. The armor, weapon and companion entries
 * each convert themselves into the game's info objects on request. PlayerInfoSettings and
 * WeaponSettings use Unity's before-serialize callback to keep their skill lists complete. Missing
 * player skills are added with defaults, and the weapon skill list is forced to one entry per
 * known weapon skill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Network;
using ServerData;
using ServerSide.UserInfoComponents;
using Tools;
using UnityEngine;
using UnityEngine.Serialization;

namespace Balance.Settings
{
	[Serializable]
	public class AutotestGameSettings
	{
		public bool IsPlayerUndead;
        public bool IsCoopMode;
        public PlayerInfoSettings PlayerSettings;
		public CompanionInfoSettigs CompanionSettigs;
		/// <summary>
		/// Total number of games the controller starts for this entry.
		/// </summary>
		public int CountStarts = 100;
		public SelectedGame SelectedGame = new SelectedGame();
	}

	[Serializable]
	public class SelectedGame
	{
		public enum GameType
		{
			Terror,
			Mission
		}

		public GameType Type;
		public int GameId;
		/// <summary>
		/// Passed to the statistics collector to look up the fight's total bot count.
		/// </summary>
		public int FightIndex;
	}

	[Serializable]
	public class ArmorAbility
	{
		[ShowStorageSelect(ShowStorageSelect.CollectionE.ArmorAbilities)]
		public int Id;
	}

	[Serializable]
	public class ArmorSettings
	{
		[ShowStorageSelect(ShowStorageSelect.CollectionE.Armors)]
		public int ArmorId;
		public ArmorAbility[] ArmorAbilitiesId;
		public int Level;

		/// <summary>
		/// Builds the info from the global storage, turning the ability entries into their ids.
		/// </summary>
		public ArmorInfo GetArmorInfo()
		{
			var storage = Storage.GetStorage();
			var armorAbilitiesInfo = ArmorAbilitiesId.Select(ability => ability.Id).ToArray();
			var armorInfo = new ArmorInfo(storage, ArmorId, armorAbilitiesInfo, Level);
			return armorInfo;
		}
	}

	[Serializable]
	public class ItemCount
	{
		[ShowStorageSelect(ShowStorageSelect.CollectionE.Consumables)]
		public int ItemId = -1;
		public int Count;
	}

	[CreateAssetMenu(fileName = "PlayerInfoSettings", menuName = "ScriptableObject/BalanceTools/PlayerInfoSettings", order = 3)]
    public class PlayerInfoSettings : ScriptableObject, ISerializationCallbackReceiver
	{
		public int Level;
		public int Rating;
		[ShowStorageSelect(ShowStorageSelect.CollectionE.Bots)]
		public int BotId;
		public ArmorSettings Armor;
		public WeaponSettings MainWeapon;
		public WeaponSettings SecondWeapon;
		public ItemCount[] Items;
		public List<SkillInfo> AdditionalSkills = new List<SkillInfo>();

		/// <summary>
		/// Only skills missing by code are added, so values already set are never overwritten; each
		/// addition logs a warning.
		/// </summary>
		public void OnBeforeSerialize()
		{
			if(!HasSkill("HP"))
			{
				AddSkillWithWarning("HP", 3200);
			}
			if(!HasSkill("PSI_POWER"))
			{
				AddSkillWithWarning("PSI_POWER", 0);
			}

			if (!HasSkill("CONS_DAMAGE_SCALE"))
			{
				AddSkillWithWarning("CONS_DAMAGE_SCALE", 100);
			}

			if (!HasSkill("CONS_HEALING_SCALE"))
			{
				AddSkillWithWarning("CONS_HEALING_SCALE", 100);
			}
		}

		private bool HasSkill(string name)
		{
			return AdditionalSkills.Any(skill => skill.Code == name);
		}

		private void AddSkillWithWarning(string skillName, float value)
		{
			Debug.LogWarning("Can't find skill '" + skillName + "'. Added defaul value = " + value);
			AdditionalSkills.Add(new SkillInfo(skillName, value));
		}

		public void OnAfterDeserialize()
		{
		}
	}

	[Serializable]
	public class WeaponSettings : ISerializationCallbackReceiver
	{
		/// <summary>
		/// After AddNotExistSkills, entry i of WeaponSkills carries name i of this array.
		/// </summary>
		private static readonly string[] WeaponSkillNames = { "WEAPON_DAMAGE", "WEAPON_FIRE_RATE", "WEAPON_AMMO", "WEAPON_RELOAD_TIME", "WEAPON_SCATTER", "WEAPON_CRIT_CHANCE" };
		[ShowStorageSelect(ShowStorageSelect.CollectionE.Weapons)]
		public int WeaponId;
		public List<WeaponSkillUpgrade> WeaponSkills = new List<WeaponSkillUpgrade>();

		/// <summary>
		/// Only skills with a level above zero go into the upgrades, and the mod list stays empty.
		/// Example: levels 2, 0, 0, 0, 0, 1 give WEAPON_DAMAGE 2 and WEAPON_CRIT_CHANCE 1.
		/// </summary>
		public WeaponInfo.WeaponData GetWeaponData()
		{
			var mods = new List<int>();
			var skillsUpgrades = new Dictionary<string, int>();
			foreach (var skill in WeaponSkills)
			{
				if(skill.Level > 0)
					skillsUpgrades.Add(skill.Skill, skill.Level);
			}
			return new WeaponInfo.WeaponData(mods, skillsUpgrades);
		}

		public void OnBeforeSerialize()
		{
			AddNotExistSkills();
		}

		public void OnAfterDeserialize()
		{
		}

		/// <summary>
		/// Pads or trims the list to exactly the number of names, then renames the entries by
		/// position so each level keeps its slot. For example, 4 entries gain 2 new ones and 8
		/// entries lose the last 2.
		/// </summary>
		private void AddNotExistSkills()
		{
			if (WeaponSkills.Count < WeaponSkillNames.Length)
			{
				for (int i = WeaponSkills.Count; i < WeaponSkillNames.Length; i++)
				{
					WeaponSkills.Add(new WeaponSkillUpgrade());
				}
			}
			if (WeaponSkills.Count > WeaponSkillNames.Length)
			{
				WeaponSkills.RemoveRange(WeaponSkillNames.Length, WeaponSkills.Count - WeaponSkillNames.Length);
			}
			for (int i = 0; i < WeaponSkillNames.Length; i++)
			{
				WeaponSkills[i].Skill = WeaponSkillNames[i];
			}
		}
	}

	[Serializable]
	public class WeaponSkillUpgrade
	{
		/// <summary>
		/// Hidden in the inspector; AddNotExistSkills overwrites it by position.
		/// </summary>
		[HideInInspector] public string Skill;
		public int Level;
	}
}

namespace Balance
{
	[CreateAssetMenu(fileName = "CopmanionInfoSettings", menuName = "ScriptableObject/CopmanionInfoSettings", order = 4)]
	public class CompanionInfoSettigs : ScriptableObject
	{
		[ShowStorageSelect(ShowStorageSelect.CollectionE.Companions)]
		public int CompanionId;
		public int Level;

		/// <summary>
		/// The companion's level goes in as the LEVEL skill, and the companion item is looked up by
		/// id in the given storage.
		/// </summary>
		public CompanionInfo GetCompanionInfo(Storage storage)
		{
			var skills = new Dictionary<string, object>() { { "LEVEL", Level } };
			var skillsData = new SkillsUpgradesData(skills);
			var companionInfo = new CompanionInfo(storage.Items[CompanionId], skillsData);
			return companionInfo;
		}
	}
}
