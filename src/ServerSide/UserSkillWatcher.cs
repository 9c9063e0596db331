/*
 * Keeps the user's observable value for each watched skill up to date. Each value is the sum of a
 * settings default, a settable base, and contributions from level, items, item sets, technologies,
 * armor, psi capsules, weapon bonuses, premium and companions. The constructor pairs every listed
 * skill with the UserInfo behavior and a new base behavior starting at 0. It then subscribes to
 * base changes, armor, items, technologies, premium end time and three command-stream events, so
 * each change pushes fresh totals computed from Storage and the UserInfo state at that moment.
 * Dispose releases all of these subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UI.Screens.PlayerProfile;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using ServerData;

namespace ServerSide
{
	public class UserSkillWatcher : IDisposable
	{
		private readonly UserInfo _userInfo;
		private CompositeDisposable _subscriptions;
		private readonly Dictionary<string, UnityBehavior<int>> _userValues;
		private readonly Dictionary<string, UnityBehavior<int>> _baseValues;
		private readonly Storage _storage;

		/// <summary>
		/// Only these names get dictionary entries, so any other name makes RecalculateSkillValue,
		/// GetBaseSkillValue and SetBaseSkillValue throw on the dictionary lookup.
		/// </summary>
		private readonly List<string> _skillList = new List<string>
		{
			"HP",
			"PSI_POWER",
			"CONS_HEALING_SCALE",
			"DAMAGE_REDUCTION_CRIT",
			"DAMAGE_REDUCTION_MELEE",
			"HELICOPTER_DISTANCE",
			"HELICOPTER_CAPACITY",
			"DEPTH_LEVEL_COMMON",
			"MINE_SPEED_COMMON",
			"MINE_SPEED_CRYSTALLITE",
			"MINE_CAPACITY_COMMON",
			"MINE_CAPACITY_CRYSTALLITE",
			"DRONE_CAPACITY",
			"DRONE_SPEED",
			"DAILY_RESURECTIONS_FREE",
			"DAILY_RESURECTIONS",
			"DAILY_RESURECTIONS_UPDATE_TIME",
			"ENERGY_MAX",
			"ENERGY_REGEN",
			"PRODUCE_SLOTS",
			"EXECUTOR_LIGHTNING_DAMAGE",
			"ADDITIONAL_FREE_FIGHT_ITEMS",
			"MINE_SPEED_COMMON_BONUS",
			"MASTERY",
			"CHOSEN_DEATH",
			"DASH_ABILITY",
			"LEADERSHIP",
			"SCIENCE",
			"CONS_DAMAGE_SCALE",
			"CONS_DAMAGE_BONUS_ACID",
			"CONS_DAMAGE_BONUS_FIRE",
			"DAMAGE_BONUS_FIRE",
			"DAMAGE_BONUS_ACID",
			"DAMAGE_BONUS_ENERGY",
			"DAMAGE_BONUS_COMMON"
		};

		public UserSkillWatcher(UserInfo userInfo)
		{
			_userInfo = userInfo;
			_storage = Storage.GetStorage();

			_subscriptions = new CompositeDisposable();

			_baseValues = new Dictionary<string, UnityBehavior<int>>();
			_userValues = new Dictionary<string, UnityBehavior<int>>();
			foreach (var skillName in _skillList)
			{
				var userSkill = _userInfo.GetSkill(skillName);
				UnityBehavior<int> baseSkill = new UnityBehavior<int>(0);

				_userValues.Add(skillName, userSkill);
				_baseValues.Add(skillName, baseSkill);

				// The per-skill subscription means pushing a new base value recomputes just that
				// one skill.
				_subscriptions.Add(baseSkill.Subscribe(_ => RecalculateSkillValue(skillName)));
			}

			// An armor change only touches these three skills, so only they are recomputed when
			// ArmorId changes.
			var armorRelatedSkills = new List<string>
			{
				"HP",
				"CONS_DAMAGE_SCALE",
				"DAMAGE_REDUCTION_MELEE"
			};
			_subscriptions.Add(_userInfo.ArmorId.Subscribe(_ => RecalculateSkillValues(armorRelatedSkills)));
			// Items, technologies and premium can feed any skill, so these triggers recompute the
			// whole list.
			_subscriptions.Add(_userInfo.Items.Subscribe((command, infos) => RecalculateSkillValues(_skillList)));
			_subscriptions.Add(_userInfo.Technologies.Subscribe((command, technologies) => RecalculateSkillValues(_skillList)));
			_subscriptions.Add(_userInfo.PremiumInfo.TimeEnd.Subscribe(time => RecalculateSkillValues(_skillList)));

			_subscriptions.Add(CommandsStreams.Main.Subscribe<int>("UserInfo.EventTechnologyLearned", _ => RecalculateSkillValues(_skillList)));
			_subscriptions.Add(CommandsStreams.Main.Subscribe<Item>("Item.EventItemUpgrade", _ => RecalculateSkillValues(_skillList)));
			_subscriptions.Add(CommandsStreams.Main.Subscribe("UserInfo.UpdateUserInfo", () => RecalculateSkillValues(_skillList)));
		}

		private void RecalculateSkillValues(List<string> names)
		{
			foreach (var name in names)
				RecalculateSkillValue(name);
		}

		/// <summary>
		/// Result is absolute value plus base plus every contribution source. For example, a
		/// settings default of 100, base 0, level 5 and items 10 gives 115. If a learned technology
		/// sets an absolute of 150, the same inputs give 165.
		/// </summary>
		private void RecalculateSkillValue(string name)
		{
			var skillValue = _baseValues[name].CurrentValue;
			var absoluteValue = GetSkillValue(name);

			skillValue += GetLevelSkillValue(name);
			skillValue += GetSkillValueForItems(name);
			skillValue += GetSkillValueForItemSets(name);
			// absoluteValue is passed by ref so the technology step can replace the settings
			// default; the returned number is the technologies' relative bonus.
			skillValue += GetSkillValueForTechnologies(name,ref absoluteValue);
			skillValue += GetSkillValueForArmor(name);
			skillValue += GetSkillValueForPsiCapsule(name);
			skillValue += GetSkillValueForWeaponBonuses(name);
			skillValue += GetSkillValueForPremium(name);
			skillValue += GetSkillValueForCompanions(name);

			_userValues[name].OnNext(absoluteValue + skillValue);
		}

		private int GetSkillValueForItemSets(string name)
		{
			// A set counts only when all of its items are available and its skill matches; the
			// SkillValue of every such set is summed.
			var itemSets = _storage.ItemSets.Values.Where(set => set.AvailItems().Count == set.Items.Count && name.Equals(set.SkillName));
			return itemSets.Sum(set => set.SkillValue);
		}

		private int GetSkillValueForPremium(string name)
		{
			// Premium skills apply only while the user has premium.
			if (!_userInfo.HasPremium())
				return 0;

			var value = 0;
			foreach (var skill in _storage.PremiumSettings.Skills)
				if (skill.Skill.Code == name)
					value += skill.Value;

			return value;
		}

		private int GetSkillValueForWeaponBonuses(string name)
		{
			var skillValue = 0;
			foreach (var weapon in _userInfo.AllWeapons)
			{
				var bonuses = weapon.ItemWeapon.Bonuses;
				for (int i = 0; i < bonuses.Count; i++)
				{
					var bonus = bonuses[i];
					// Bonus statuses are looked up by 1-based index, so bonus i reads status i +
					// 1; only active bonuses for this skill are added.
					var status = weapon.Data.WeaponBonusStatuses.GetWeaponBonusStatus(i + 1).CurrentValue;
					if (status && bonus.Skill.Code == name)
					{
						skillValue += bonus.Value;
					}
				}
			}

			return skillValue;
		}

		private int GetSkillValueForCompanions(string skillName)
		{
			// Only LEADERSHIP gets a companion contribution: level times the companion's
			// Leadership, so levels 2 and 3 with Leadership 4 give 20.
			if (skillName != "LEADERSHIP")
				return 0;

			var companions = _userInfo.Companions;
			var value = 0;
			for (int i = 0, n = companions.Count; i < n; i++)
			{
				var companion = companions[i];
				value += companion.Level * companion.ItemCompanion.Leadership;
			}

			return value;
		}

		private int GetSkillValueForPsiCapsule(string name)
		{
			int value = 0;

			// Each entry maps a capsule id to a reached level count, and Levels[0] through
			// Levels[count-1] are summed. A count of 2 therefore adds Levels[0] and Levels[1].
			// Values are truncated to int.
			foreach (var pair in _userInfo.Statistics.PsiCapsuleLevels)
			{
				var capsule = _storage.PsiCapsules.FindValue(c => c.Id == pair.Key);
				for (int i = 0; i < pair.Value; i++)
				{
					foreach (var skillPair in capsule.Levels[i].Skills)
					{
						if (skillPair.Key.Code == name)
							value += (int) skillPair.Value;
					}
				}
			}

			return value;
		}

		private int GetLevelSkillValue(string name)
		{
			// Only the row for the current level is used, and the first matching skill entry there
			// is returned; a missing row gives 0.
			var level = _storage.Levels.FindValue(levels => levels.Level == _userInfo.Level.CurrentValue);
			if (level == null)
				return 0;
			foreach (var skill in level.Skills)
			{
				if (skill.Key.Code == name)
					return skill.Value;
			}
			return 0;
		}
		
		private int GetSkillValueForArmor(string name)
		{
			if (_userInfo.Armor == null)
				return 0;
			// The armor's total is truncated to int by the cast.
			return (int)_userInfo.Armor.GetTotalSkillValue(name);
		}

		private int GetSkillValueForItems(string name)
		{
			// Common skills from Items, AllWeapons, Armors and Companions are summed; the equipped
			// armor's own total is added separately by GetSkillValueForArmor.
			var value = GetCommonSkillsValue(name, _userInfo.Items);
			value += GetCommonSkillsValue(name, _userInfo.AllWeapons);
			value += GetCommonSkillsValue(name, _userInfo.Armors);
			value += GetCommonSkillsValue(name, _userInfo.Companions);

			return value;
		}

		private int GetCommonSkillsValue<T>(string skill, IEnumerable<T> items) where T : IHasItem
		{
			int value = 0;
			foreach (var weapon in items)
			{
				foreach (var skillPair in weapon.Item.CommonSkills)
					if (skillPair.Key.Code == skill)
						value += skillPair.Value;
			}

			return value;
		}


		/// <summary>
		/// Default from UserSettings, summing every matching entry and giving 0 when none match; it
		/// contains no watcher bonuses.
		/// </summary>
		public int GetSkillValue(string name)
		{
			var value = 0;

			foreach (var skill in _storage.UserSettings.Skills)
			{
				if (skill.Key.Code == name)
					value += skill.Value;
			}

			return value;
		}

		public int GetBaseSkillValue(string name)
		{
			return _baseValues[name].CurrentValue;
		}

		/// <summary>
		/// Skips unlearned technologies. The relative Skills of every learned technology are summed
		/// and returned. For AbsoluteSkills, the technology with the latest StudyTime wins, and a
		/// tie goes to the higher Id: equal times with ids 3 and 7 give id 7's value. absoluteValue
		/// is left untouched when no learned technology defines an absolute for this skill.
		/// </summary>
		private int GetSkillValueForTechnologies(string name, ref int absoluteValue)
		{
			var studyTime = DateTime.MinValue;
			var lastTechnology = -1;
			var newAbsoluteValue = 0;

			foreach (var techInfo in _userInfo.Technologies)
			{
				if (!_userInfo.IsTechnologyLearned(techInfo.Id))
					continue;

				foreach (var techSkill in techInfo.StorageTech.Skills)
				{
					if (techSkill.Key.Code == name)
						newAbsoluteValue += techSkill.Value;
				}

				foreach (var techSkill in techInfo.StorageTech.AbsoluteSkills)
				{
					if (techSkill.Key.Code != name)
						continue;

					if (techInfo.StudyTime < studyTime)
						continue;

					if (techInfo.StudyTime == studyTime && techInfo.Id < lastTechnology)
						continue;

					studyTime = techInfo.StudyTime;
					lastTechnology = techInfo.Id;
					absoluteValue = techSkill.Value;
				}
			}

			return newAbsoluteValue;
		}

		public bool IsObservedSkill(string name)
		{
			// Lets callers check a name before using GetBaseSkillValue or SetBaseSkillValue, which
			// throw for unlisted names.
			return _skillList.Contains(name);
		}

		public void Dispose()
		{
			// Only the subscriptions are released; the behaviors in both dictionaries stay as they
			// are.
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public void SetBaseSkillValue(string name, int skillValue)
		{
			// Pushing into the base behavior fires its subscription, which recomputes and
			// publishes this skill's total.
			_baseValues[name].OnNext(skillValue);
		}
	}
}
