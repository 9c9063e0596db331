/*
 * Extension methods over IItemInfo that compute item stats, upgrade prices and evolution to the
 * next weapon class. Stat values interpolate between a grade's start and full multipliers across
 * the item's levels. Grades are the WeaponsClass entries in Storage, ranked by Order. Many methods
 * branch on whether the item is a weapon, companion or armor and cast the info to WeaponInfo,
 * CompanionInfo or ArmorInfo, so the runtime type must match the item kind. Evolve changes the
 * item's class and lowers the count of a recipe item in the user's inventory.
 */
using Assets.Scripts.Common;
using ServerSide;
using static ServerSide.UserInfo;
using ServerSide.UserInfoComponents;
using System.Collections.Generic;
using System.Linq;
using UI.Screens.PlayerProfile;
using UnityEngine;

namespace ServerData
{
	public static class ItemInfoExt
	{

		/// <summary>
		/// Returns 0 when the item has no skill with this code. Otherwise the level comes from
		/// GetSkillLevel on SkillLevels, which is called even when the dictionary is left null.
		/// </summary>
		public static float GetSkillValue(this IItemInfo item, string name, Dictionary<string, int> SkillLevels = null)
		{
			var skill = item.Item.GetSkill(name);
			if (skill == null)
				return 0;
			return GetItemSkillValue(item, skill, SkillLevels.GetSkillLevel());
		}

		/// <summary>
		/// Returns the first skill whose code equals name and whose LevelMax equals targetId, or
		/// null when none matches.
		/// </summary>
		public static Item.SkillsSkill GetTargetedSkill(this IItemInfo item, string name, int targetId)
		{
			foreach (var skill in item.Item.Skills)
			{
				if (skill.Skill.Code == name && skill.LevelMax == targetId)
				{
					return skill;
				}
			}

			return null;
		}

		/// <summary>
		/// The minimum comes from the item's current class. Only WEAPON_DAMAGE and HP get a
		/// positive maximum. For any other skill, the raw skill.Value is returned unchanged.
		/// </summary>
		public static float GetItemSkillValue(this IItemInfo itemInfo, Item.SkillsSkill skill, int level)
		{
			float itemMinSkillValue = GetMinSkillValueOnGrade(itemInfo, skill, itemInfo.GetCurrentClass());
			var itemMaxSkillValue = GetMaxSkillValue(itemInfo, skill.Skill.Code);
			float skillValue = itemMaxSkillValue > 0 ? itemMinSkillValue.Interpolate(itemMaxSkillValue, level, itemInfo.MaxLevel - 1) : skill.Value;
			return skillValue;
		}

		/// <summary>
		/// Returning 0 makes callers skip interpolation and fall back to the raw skill value. The
		/// casts assume damage skills sit on weapons and HP on armor.
		/// </summary>
		static float GetMaxSkillValue(IItemInfo itemInfo, string skill)
		{
			if (skill.Equals("WEAPON_DAMAGE"))
			{
				return ((WeaponInfo) itemInfo).GetMaxDamage();
			}
			if (skill.Equals("HP"))
			{
				return ((ArmorInfo) itemInfo).GetMaxHp();
			}

			return 0;
		}

		/// <summary>
		/// Same as GetItemSkillValue, but both ends come from the given grade and the level range
		/// ends at grade.LevelMax - 1 instead of the item's MaxLevel - 1.
		/// </summary>
		public static float GetItemSkillValueOnGrade(this IItemInfo itemInfo, Item.SkillsSkill skill, int level, WeaponsClass grade)
		{
			float itemMinSkillValue = GetMinSkillValueOnGrade(itemInfo, skill, grade);
			var itemMaxSkillValue = GetMaxSkillValueOnGrade(itemInfo, skill, grade);

			float skillValue = itemMaxSkillValue > 0 ? itemMinSkillValue.Interpolate(itemMaxSkillValue, level, grade.LevelMax - 1) : skill.Value;
			return skillValue;
		}

		/// <summary>
		/// Divides out the item's nominal multiplier and applies the grade's full multiplier. For
		/// example, skill.Value 100, nominal 2 and DamageMultFull 3 give 150. Companions use the Hp
		/// multiplier of the grade with their damage nominal. Any other item kind returns 0.
		/// </summary>
		public static float GetMaxSkillValueOnGrade(this IItemInfo itemInfo, Item.SkillsSkill skill, WeaponsClass grade)
		{
			if (itemInfo.Item.IsWeapon())
			{
				float nominalMult = ((WeaponInfo)itemInfo).GetDamageNominalMult();

				float maxDamageMult = grade.Type.Weapon.DamageMultFull;

				return skill.Value / nominalMult * maxDamageMult;
			}
			else if (itemInfo.Item.IsCompanion())
			{
				var nominalMult = ((CompanionInfo) itemInfo).GetDamageNominalMult();

				float maxMult = grade.Type.Companion.HpMultFull;

				return skill.Value / nominalMult * maxMult;
			}
			else if (itemInfo.Item.IsArmor())
			{
				var nominalMult = ((ArmorInfo)itemInfo).GetHpNominalMult();

				float maxMult = grade.Type.Armor.HpMultFull;

				return skill.Value / nominalMult * maxMult;
			}
			return 0;
		}

		/// <summary>
		/// Mirror of the max version, using the grade's Start multipliers. With skill.Value 100,
		/// nominal 2 and DamageMultStart 1, this gives 50.
		/// </summary>
		public static float GetMinSkillValueOnGrade(this IItemInfo itemInfo, Item.SkillsSkill skill, WeaponsClass grade)
		{
			if (itemInfo.Item.IsWeapon())
			{
				float nominalMult = ((WeaponInfo) itemInfo).GetDamageNominalMult();

				float maxDamageMult = grade.Type.Weapon.DamageMultStart;

				return skill.Value / nominalMult * maxDamageMult;
			}

			if (itemInfo.Item.IsCompanion())
			{
				var nominalMult = ((CompanionInfo) itemInfo).GetDamageNominalMult();

				float maxMult = grade.Type.Companion.HpMultStart;

				return skill.Value / nominalMult * maxMult;
			}

			if (itemInfo.Item.IsArmor())
			{
				var nominalMult = ((ArmorInfo)itemInfo).GetHpNominalMult();

				float maxMult = grade.Type.Armor.HpMultStart;

				return skill.Value / nominalMult * maxMult;
			}
			return 0;
		}

		/// <summary>
		/// Цена транойбки и прокачки
		/// </summary>
		public static List<MoneyCount> GetUpgradePrice(this IItemInfo info, int level = 0)
		{
			// A level of 0 or below means "use the item's current level". Each PriceStep gives
			// MoneyMin + level * Step, keyed by its money type code.
			List<PriceStep> costs = info.GetUpgradeCosts();
			List<MoneyCount> moneyCounts = MoneyCount.CreateFromServerMoneyCounts(costs, price => price.Data.MoneyType.Code.ToString(), (PriceStep price) => price.GetPriceForLevel(level > 0 ? level : info.Level));
			return moneyCounts;
		}

		/// <summary>
		/// Caps the steps by the configured MaxStepSkillUpgrade and by the levels left. For
		/// example, a cap of 10, MaxLevel 20 and skillLevel 15 give min(10, 4) = 4.
		/// </summary>
		public static int GetMultiUpgradeStepsCount(this IItemInfo itemInfo, int skillLevel)
		{
			return Mathf.Min(Storage.GetStorage().EconomicSettings.MaxStepSkillUpgrade, itemInfo.MaxLevel - 1 - skillLevel);
		}

		/// <summary>
		/// The last reachable level index is MaxLevel - 1, matching the upper bound used by the
		/// interpolations.
		/// </summary>
		public static bool HasMaxLevel(this IItemInfo info)
		{
			return info.Level >= info.MaxLevel - 1;
		}

		/// <summary>
		/// Цена массовой прокачки
		/// </summary>
		public static MoneyCount GetMultiupgradePrice(this IItemInfo info)
		{
			// Prices every level from the current one up to lvlTo (exclusive). For example, Level
			// 5, MaxLevel 8 and a step cap of 10 give lvlTo = min(7, 15) = 7, so levels 5 and 6
			// are summed.
			int lvl = info.Level;
			var data = Storage.GetStorage();
			int lvlTo = Mathf.Min(info.MaxLevel - 1, lvl + data.EconomicSettings.MaxStepSkillUpgrade);
			var allMoneyCounts = new List<MoneyCount>();
			for (int i = lvl; i < lvlTo; i++)
			{
				allMoneyCounts.AddRange(info.GetUpgradePrice(i));
			}
			// Groups the costs by money type and sums each group, so each currency is converted
			// once below.
			var pricesSummary = allMoneyCounts.ToLookup(cost => cost.MoneyType, cost => cost.Count.CurrentValue).ToDictionary(elem => elem.Key, elem => elem.Sum());
			var gemPrice = pricesSummary.Sum(elem => MoneyType.GetCostInGems(elem.Key, elem.Value));
			// The discount is a percentage. For example, 20 gives a factor of 0.8, so a 101 gem
			// total becomes 80.8, which CeilToInt rounds up to 81.
			float gemDiscount = 1f - (data.EconomicSettings.MultiSkillUpgradeDiscount / 100f);
			float result = gemDiscount * gemPrice;
			return new MoneyCount(false, "2", Mathf.CeilToInt(result));
		}

		public static WeaponsClass GetNextClass(this IItemInfo info)
		{
			WeaponsClass current = info.GetCurrentClass();
			// Classes are walked in ascending Order. The first one whose Order is not below the
			// current class is taken to be the current class and skipped. The next one is
			// returned, or null when the current class is last. With Orders 1, 2, 3 and current 2,
			// the method returns 3.
			var orderdClasses = Storage.GetStorage().WeaponsClass.Values.OrderBy(c => c.Order);
			bool first = false;
			foreach (var wpnClass in orderdClasses)
			{
				if (current.Order <= wpnClass.Order)
				{
					if (!first)
					{
						first = true;
						continue;
					}
					return wpnClass;
				}
			}

			return null;
		}

		/// <summary>
		/// Same walk as the IItemInfo overload, starting from a class instead of an item.
		/// </summary>
		public static WeaponsClass GetNextClass(this WeaponsClass current)
		{
			var orderdClasses = Storage.GetStorage().WeaponsClass.Values.OrderBy(c => c.Order);
			bool first = false;
			foreach (var wpnClass in orderdClasses)
			{
				if (current.Order <= wpnClass.Order)
				{
				    if (!first)
				    {
				        first = true;
                        continue;
				    }
                       
				    return wpnClass;
				}
			}

			return null;
		}

		public static bool CanEvolve(this IItemInfo info)
		{
			// The checks short-circuit in this order, so a null info or a missing next class stops
			// before the later lookups run.
			return info != null && 
				info.GetNextClass() != null && 
				info.HasMaxLevel() && 
				info.HasPieces() && 
				info.HasEnoughSciLevelToEvolve() && 
				info.HasEnoughPiecesToEvolve();
		}

		public static bool UpgradedMaximally(this IItemInfo info)
		{
			// True at the last level when there is nothing further to evolve into, either because
			// the item has no pieces or because no next class exists.
			return info.HasMaxLevel() && (!info.HasPieces() || info.GetNextClass() == null);
		}

		public static bool HasPieces(this IItemInfo info)
		{
			// An item counts as having pieces if the info carries a recipe or the item itself
			// reports pieces.
			return info != null && (info.Recipe != null || info.Item.HasPieces());
		}

		public static bool HasEnoughSciLevelToEvolve(this IItemInfo info)
		{
			if (info == null)
			{
				return false;
			}

			WeaponsClass nextClass = info.GetNextClass();

			// No next class counts as enough. Otherwise the user's current scientific level must
			// reach the next grade's requirement.
			return nextClass == null || ServerSide.UserInfo.GetUserInfo().ScientificLevel.CurrentValue >= info.GetEvolutionScientificLevel(nextClass);
		}

		public static bool HasEnoughPiecesToEvolve(this IItemInfo info)
		{
			if (info == null)
			{
				return false;
			}

			WeaponsClass nextclass = info.GetNextClass();

			// Uses the recipe found from the item, not info.Recipe, and compares its current count
			// against the next grade's piece requirement.
			return nextclass == null || info.Item.FindRecipe().GetCurrentRequiredItemsCount() >= info.GetEvolutionPiecesCount(nextclass);
		}

		/// <summary>
		/// Each kind reads its own section of the grade. Any other kind returns -1.
		/// </summary>
		public static int GetEvolutionScientificLevel(this IItemInfo info, WeaponsClass grade)
		{
			if (info.Item.IsWeapon())
			{
				return grade.Type.Weapon.EvolutionScientificLevel;
			}
			if (info.Item.IsArmor())
			{
				return grade.Type.Armor.EvolutionScientificLevel;
			}
			if (info.Item.IsCompanion())
			{
				return grade.Type.Companion.EvolutionScientificLevel;
			}
			return -1;
		}

		public static int GetEvolutionPiecesCount(this IItemInfo info, WeaponsClass grade)
		{
			if (info.Item.IsWeapon())
			{
				return grade.Type.Weapon.EvolutionpiecesCnt;
			}
			if (info.Item.IsArmor())
			{
				return grade.Type.Armor.EvolutionpiecesCnt;
			}
			if (info.Item.IsCompanion())
			{
				return grade.Type.Companion.EvolutionpiecesCnt;
			}
			return -1;
		}
		/// <summary>
		/// Reads the pieces count of the item's current class, not the next one. Any other item
		/// kind returns -1.
		/// </summary>
		public static int GetRequredPiecesCountFromGrade(this IItemInfo info)
		{
			if (info.Item.IsWeapon())
			{
				return info.GetCurrentClass().Type.Weapon.PiecesCnt;
			}
			if (info.Item.IsArmor())
			{
				return info.GetCurrentClass().Type.Armor.PiecesCnt;
			}
			if (info.Item.IsCompanion())
			{
				return info.GetCurrentClass().Type.Companion.PiecesCnt;
			}
			return -1;
		}

		/// <summary>
		/// Returns false with nothing changed only when there is no next class.
		/// </summary>
		public static bool Evolve(this IItemInfo info)
		{
			WeaponsClass nextGrade = info.GetNextClass();
			if (nextGrade == null)
			{
				return false;
			}

			// The new class is applied before the pieces are looked up and deducted below.
			info.SetCurrentClass(nextGrade);

			UserInfo userInfo = ServerSide.UserInfo.GetUserInfo();
			// Only the first entry of the recipe's Items is used. LINQ First throws on an empty
			// collection.
			KeyValuePair<Item, int> requiredItemInfo = info.GetRecipe().Items.First();

			ItemInfo requiredItem = userInfo.Items.FirstOrDefault(item => item.Id == requiredItemInfo.Key.Id);
			if (requiredItem == null)
			{
				return false;
			}

			int evPieces = info.GetEvolutionPiecesCount(nextGrade);
			// Subtracts the next grade's piece requirement. A negative result means too few
			// pieces, so nothing is deducted.
			int remaining = requiredItem.Count.CurrentValue - evPieces;
			if (remaining < 0)
			{
				return false;
			}
			// Publishes the reduced count through the item's reactive Count.
			requiredItem.Count.OnNext(remaining);

			return true;
		}

        public static ItemRecipes GetRecipe(this IItemInfo info)
        {
			// A recipe attached to the info takes priority over a lookup from the item.
			return info.Recipe ?? info.Item.FindRecipe();
        }

        public static float GetDpsOnGrade(this IItemInfo info, WeaponsClass grade = null)
		{
			// A null grade means the item's own level range. Otherwise the range ends at the
			// grade's last level index.
			int maxLvl = grade == null ? info.MaxLevel - 1 : grade.LevelMax - 1;
			float dps = info.GetParamStartValue(grade).Interpolate(info.GetParamMaxValue(grade), info.Level, maxLvl);
			return dps;
		}

		/// <summary>
		/// Armor ignores the grade and uses the HP skill value. The result is rounded to a whole
		/// number but returned as float.
		/// </summary>
		public static float GetParamStartValue(this IItemInfo itemInfo, WeaponsClass grade = null)
		{
			var dps = 0f;
			if (itemInfo.Item.IsCompanion())
			{
				dps = ((CompanionInfo)itemInfo).GetStartDps(grade);
			}
			else if (itemInfo.Item.IsWeapon())
			{
				dps = ((WeaponInfo)itemInfo).GetStartDps(grade);
			}
			else if (itemInfo.Item.IsArmor())
			{
				dps = itemInfo.GetSkillValue("HP");
			}
			return Mathf.RoundToInt(dps);
		}

		/// <summary>
		/// Armor ignores the grade and uses GetMaxHp. Other item kinds give 0.
		/// </summary>
		public static float GetParamMaxValue(this IItemInfo itemInfo , WeaponsClass grade = null)
		{
			var dps = 0f; 
			if (itemInfo.Item.IsCompanion())
			{
				dps = ((CompanionInfo)itemInfo).GetMaxDps(grade);
			}
			else if (itemInfo.Item.IsWeapon())
			{
				dps = ((WeaponInfo)itemInfo).GetMaxDps(grade);
			}
			else if (itemInfo.Item.IsArmor())
			{
				dps = ((ArmorInfo)itemInfo).GetMaxHp();
			}
			return Mathf.RoundToInt(dps);
		}

		/// <summary>
		/// Builds a copy that keeps the upgrade data and class. Weapons delegate to
		/// GetUpgradedLevel. Armor wraps the current upgrade data in a new UnityBehavior. Any other
		/// item kind returns null.
		/// </summary>
		public static IItemInfo Clone(this IItemInfo itemInfo)
		{
			if (itemInfo.Item.IsCompanion())
			{
				return new CompanionInfo(itemInfo.Item, itemInfo.GetSkillsUpgradesData().CurrentValue, itemInfo.GetCurrentClass());
			}
			if (itemInfo.Item.IsWeapon())
			{
				return ((WeaponInfo) itemInfo).GetUpgradedLevel();
			}
			if (itemInfo.Item.IsArmor())
			{
				var infoClone = new ArmorInfo(Storage.GetStorage(), itemInfo.Item)
									{
										SkillsUpgradesData = new Yarx.Subjects.UnityBehavior<SkillsUpgradesData>(itemInfo.GetSkillsUpgradesData().CurrentValue)
									};
				infoClone.SetCurrentClass(itemInfo.GetCurrentClass());
				return infoClone;
			}

			return null;
		}

		/// <summary>
		/// Armor uses the HP skill at the current level. Weapons and companions use the
		/// interpolated DPS for their own level range. Any other kind gives 0.
		/// </summary>
		public static float GetParamValueCurrentLevel(this IItemInfo CurrentItem)
		{
			if (CurrentItem.Item.IsArmor())
			{
				var armorSkill = CurrentItem.Item.GetSkill("HP");
				var level = CurrentItem.Level;

				return GetItemSkillValue(CurrentItem, armorSkill, level);
			}
			else if (CurrentItem.Item.IsWeapon() || CurrentItem.Item.IsCompanion())
			{
				return GetDpsOnGrade(CurrentItem);
			}
			else
			{
				return 0;
			}
		}

		public static float GetParamValueMaxLevel(this IItemInfo CurrentItem)
		{
			if (CurrentItem.Item.IsArmor())
			{
				return ((ArmorInfo)CurrentItem).GetMaxHp();
			}
			else if (CurrentItem.Item.IsWeapon() || CurrentItem.Item.IsCompanion())
			{
				return GetParamMaxValue(CurrentItem);
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// For armor, the next grade is dereferenced, so a next class must exist. Weapons and
		/// companions pass the result straight to GetDpsOnGrade.
		/// </summary>
		public static float GetParamValueCurrentLevelOnNextGrade(this IItemInfo CurrentItem)
		{
			if (CurrentItem.Item.IsArmor())
			{
				var armorSkill = CurrentItem.Item.GetSkill("HP");
				var level = CurrentItem.Level;
				var nextGrade = CurrentItem.GetNextClass();

				return CurrentItem.GetItemSkillValueOnGrade(armorSkill, level, nextGrade);
			}
			else if (CurrentItem.Item.IsWeapon() || CurrentItem.Item.IsCompanion())
			{
				var nextGrade = CurrentItem.GetNextClass();
				return CurrentItem.GetDpsOnGrade(nextGrade);
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Same pattern at the top level of the next grade. For armor, this is the full-multiplier
		/// HP for that grade.
		/// </summary>
		public static float GetParamValueMaxLevelOnNextGrade(this IItemInfo CurrentItem)
		{
			if (CurrentItem.Item.IsArmor())
			{
				var armorSkill = CurrentItem.Item.GetSkill("HP");
				var nextGrade = CurrentItem.GetNextClass();

				return CurrentItem.GetMaxSkillValueOnGrade(armorSkill, nextGrade);
			}
			else if (CurrentItem.Item.IsWeapon() || CurrentItem.Item.IsCompanion())
			{
				var nextGrade = CurrentItem.GetNextClass();
				return CurrentItem.GetParamMaxValue(nextGrade);
			}
			else
			{
				return 0;
			}
		}
	}
}
