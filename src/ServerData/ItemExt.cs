/*
 * Extension methods that derive weapon and item figures from an item's skill list and from
 * per-skill level dictionaries. Most stat getters go through GetSkillValue, which finds the skill
 * by code via GetSkill and then either returns its fixed value or interpolates between Value and
 * ValueMax at the level read from the dictionary. GetDps and GetAccuracy combine such stats from a
 * WeaponInfo into summary figures, and build one from the item when none is passed. Other helpers
 * check production visibility against the user, resolve upgrade-linked skills, find the user's
 * owned upgrade data and price purchases with quantity discounts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;

namespace ServerData
{

    public static class ItemExt
    {
        /// <summary>
        /// Skill codes used both to find an item's skills by Code and as keys in skill-level
        /// dictionaries.
        /// </summary>
        public const string LEVEL = "LEVEL";

        public const string WEAPON_DAMAGE = "WEAPON_DAMAGE";
        public const string WEAPON_AMMO = "WEAPON_AMMO";
        public const string WEAPON_FIRE_RATE = "WEAPON_FIRE_RATE";
        public const string WEAPON_FOV = "WEAPON_FOV";
        public const string WEAPON_RECOIL = "WEAPON_RECOIL";
        public const string WEAPON_PROJECTILES = "WEAPON_PROJECTILES";
        public const string WEAPON_CRIT_MULT = "WEAPON_CRIT_MULT";
        public const string WEAPON_SCATTER = "WEAPON_SCATTER";
        public const string WEAPON_RELOAD_TIME = "WEAPON_RELOAD_TIME";
        public const string WEAPON_CRIT_CHANCE = "WEAPON_CRIT_CHANCE";
        public const string WEAPON_LIFESTEAL = "WEAPON_LIFESTEAL";
        public const string WEAPON_AIM_SENSITIVITY = "WEAPON_AIM_SENSITIVITY";
        public const string WEAPON_ENEMIES_COUNT = "WEAPON_ENEMIES_COUNT";
        public const string WEAPON_SPECIAL_AMMO = "WEAPON_SPECIAL_AMMO";
        public const string WEAPON_SPECIAL_DAMAGE = "WEAPON_SPECIAL_DAMAGE";
        public const string WEAPON_SPECIAL_DURATION = "WEAPON_SPECIAL_DURATION";
        public const string WEAPON_VERTICAL_SCATTER = "WEAPON_VERTICAL_SCATTER";

        /// <summary>
        /// Feeds the WeaponInfo returned by GetMaxUpgradedWeapon to GetDps, so the result reflects
        /// that weapon's stats rather than the current ones.
        /// </summary>
        public static float GetMaxDps(this Item item)
        {
            var weaponData = WeaponInfo.Create(item);
            var weapon = weaponData.GetMaxUpgradedWeapon();
            float dps = item.GetDps(weapon);
            return dps;
        }

        /// <summary> параметр damage умножен на количество снарядов в выстреле </summary>
        public static float GetDps(this Item item, WeaponInfo info = null)
        {
            if (info == null)
            {
                info = WeaponInfo.Create(item);
            }

            // Expected damage per shot is the total projectile damage scaled by the average crit
            // gain. Example: 1 projectile, damage 10, crit chance 0.2 and crit mult 2 give 10 * (1
            // + 0.2 * 1) = 12.
            float damage = info.GetProjectiles() * info.GetDamage() * (1 + info.GetCritChance() * (info.GetCritMult() - 1));
            // Time to empty the magazine, then the share of a full fire-and-reload cycle spent
            // firing. Example: ammo 30 at fire rate 10 gives 3 s, and with reload 1 s the share is
            // 3 / 4 = 0.75.
            float time = info.GetAmmo() / info.GetFireRate();
            float timeCoef = time / (time + info.GetReloadTime());
            // Continuing the example with DpsMultiplier 1: 12 * 0.75 * 10 = 90.
            float dps = damage * timeCoef * info.GetFireRate() * info.ItemWeapon.DpsMultiplier;
            return dps;
        }

        public static float GetAccuracy(this Item item, WeaponInfo info = null)
        {
            if (info == null)
            {
                info = WeaponInfo.Create(item);
            }

            var weaponSettings = item.Storage.WeaponSettings;
            // Scatter is raised to at least ScatterLogMinAngle, and accuracy then falls by
            // AccuracyLogD per unit of the natural log of (scatter + 1). Example: C 100, D 20 and
            // scatter e - 1 give 100 - 20 * 1 = 80.
            float scatter = Mathf.Max(info.GetScatter(), weaponSettings.ScatterLogMinAngle);
            float accuracy = weaponSettings.AccuracyLogC - weaponSettings.AccuracyLogD * Mathf.Log(scatter + 1);
            return accuracy;
        }

        /// <summary>
        /// Ignores the item and reads the LEVEL entry from the given dictionary, giving 0 when the
        /// dictionary is null.
        /// </summary>
        public static int GetLevel(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            int currentLevel = GetSkillLevel(SkillLevels, ItemExt.LEVEL);
            return currentLevel;
        }

        public static int GetMaxLevel(this Item item)
        {
            Item.SkillsSkill levelSkill = item.GetSkill(ItemExt.LEVEL);
            // Uses LevelMax of the item's LEVEL skill; without that skill it falls back to
            // GetLevel with no dictionary, which yields 0.
            return levelSkill?.LevelMax ?? GetLevel(item);
        }

        public static bool IsProducible(this Item item, UserInfo userInfo)
        {
            // An item can be visible in production yet not producible when IsRestrictionSatisfied
            // rejects its produce restrictions.
            return item.IsVisibleInProduction(userInfo) && userInfo.IsRestrictionSatisfied(item.ProduceRestrictions);
        }

        public static bool IsVisibleInProduction(this Item item, UserInfo userInfo)
        {
            // Starts visible. Only a failed technology condition can hide it, and only when the
            // user has no entry for that technology or the lab button is still locked.
            bool labButtonShouldBeVisible = true;
            Condition failedCondition = userInfo.GetFailedCondition(item.ProduceRestrictions);
            if (failedCondition != null && failedCondition.ConditionType == ConditionType.Technology)
            {
                var tech = failedCondition.ConditionAsTechnology.Technology;

                labButtonShouldBeVisible = userInfo.FindRequiredTech(tech.Id) != null
                        && userInfo.InteraceLockerState.IsItemUnlocked(InterfaceLockersState.UnlockableItems.LabButton);
            }
            // Apart from that, infinite items, items without a positive produce time and items the
            // user already owns as a weapon or armor are hidden.
            return !item.Infinite && labButtonShouldBeVisible && item.ProduceTime.TotalSeconds > 0 &&
                   userInfo.AllWeapons.All(weapon => weapon.Item.Id != item.Id) && userInfo.Armors.All(armor => armor.Item.Id != item.Id);
        }

        public static bool IsUpgradableSkill(this Item item, string skillId)
        {
            var skill = item.GetSkill(skillId);
            // Counts as upgradable only when the item has the skill and its LevelMax is above
            // zero.
            var skillIsUpgradable = skill != null && skill.LevelMax > 0;
            return skillIsUpgradable;
        }

        public static float GetDamage(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float damage = GetSkillValue(item, WEAPON_DAMAGE, SkillLevels);
            return damage;
        }

        public static float GetSpecialDamage(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float specialDamage = GetSkillValue(item, WEAPON_SPECIAL_DAMAGE, SkillLevels);
            return specialDamage;
        }

        public static int GetProjectiles(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            // Integer stats such as projectiles, ammo, special ammo and enemy count truncate the
            // float skill value, so 2.9 becomes 2.
            int projectiles = (int)GetSkillValue(item, WEAPON_PROJECTILES, SkillLevels);
            return projectiles;
        }

        public static float GetFireRate(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float fireRate = GetSkillValue(item, WEAPON_FIRE_RATE, SkillLevels);
            return fireRate;
        }

        public static int GetAmmo(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            int ammo = (int)GetSkillValue(item, WEAPON_AMMO, SkillLevels);
            return ammo;
        }

        public static int GetSpecialAmmo(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            int specialAmmo = (int)GetSkillValue(item, WEAPON_SPECIAL_AMMO, SkillLevels);
            return specialAmmo;
        }

        public static float GetSpecialDuration(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float specialDuration = GetSkillValue(item, WEAPON_SPECIAL_DURATION, SkillLevels);
            return specialDuration;
        }

        public static float GetReloadTime(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float reloadTime = GetSkillValue(item, WEAPON_RELOAD_TIME, SkillLevels);
            return reloadTime;
        }

        public static float GetScatter(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float scatter = GetSkillValue(item, WEAPON_SCATTER, SkillLevels);
            return scatter;
        }

        public static float GetVerticalScatter(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float verticalScatter = GetSkillValue(item, WEAPON_VERTICAL_SCATTER, SkillLevels);
            return verticalScatter;
        }

        public static float GetRecoil(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float recoil = GetSkillValue(item, WEAPON_RECOIL, SkillLevels);
            return recoil;
        }

        public static float GetCritChance(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float critChance = GetSkillValue(item, WEAPON_CRIT_CHANCE, SkillLevels);
            return critChance;
        }

        public static float GetCritChancePercent(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            // Converts the fraction to a percent, e.g. 0.15 becomes 15.
            float critChancePercent = item.GetCritChance(SkillLevels) * 100;
            return critChancePercent;
        }

        public static float GetCritMult(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float critMult = GetSkillValue(item, WEAPON_CRIT_MULT, SkillLevels);
            return critMult;
        }

        public static float GetFov(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float fov = GetSkillValue(item, WEAPON_FOV, SkillLevels);
            return fov;
        }

        public static float GetAimSensitivity(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            float aimSensitivity = GetSkillValue(item, WEAPON_AIM_SENSITIVITY, SkillLevels);
            return aimSensitivity;
        }

        public static int GetEnemiesCount(this Item item, Dictionary<string, int> SkillLevels = null)
        {
            int enemies = (int)GetSkillValue(item, WEAPON_ENEMIES_COUNT, SkillLevels);
            return enemies;
        }

        public static int GetSkillLevel(this Dictionary<string, int> SkillLevels, string skillName = LEVEL)
        {
            // A null dictionary means level 0; otherwise GetValueAlways is asked for the entry
            // with 0 as its fallback.
            int currentLevel = SkillLevels != null ? SkillLevels.GetValueAlways(skillName, 0) : 0;
            return currentLevel;
        }

        public static float GetSkillValue(this Item item, string name, Dictionary<string, int> SkillLevels = null)
        {
            var skill = item.GetSkill(name);

            // An item without this skill yields 0.
            if (skill == null)
            {
                return 0;
            }

            // A non-positive ValueMax or a zero LevelMax marks a fixed stat. The LevelMax check
            // also keeps InterpolateSkillValue from dividing by zero.
            if (skill.ValueMax <= 0 || skill.LevelMax == 0)
            {
                return skill.Value;
            }

            // The level is read under the skill's own code, so each stat levels independently.
            // Example: Value 10, ValueMax 20 and LevelMax 5 at level 2 give 10 + 10 / 5 * 2 = 14.
            int currentLevel = GetSkillLevel(SkillLevels, name);
            return skill.GetValue(currentLevel);
        }

        /// <summary>
        /// Title of the skill that stands for the item's power: HP for armor, damage otherwise.
        /// </summary>
        public static string GetSkillTitle(this Item item)
        {
            var skill = GetPowerSkill(item);
            return skill != null ? skill.Title : string.Empty;
        }

        public static Sprite GetSkillIcon(this Item item)
        {
            var skill = GetPowerSkill(item);
            return skill != null ? skill.LoadIconSprite() : null;
        }

        private static Skill GetPowerSkill(Item item)
        {
            // Looks the skill up in the global storage, not among the item's own skills, using HP
            // for armor and WEAPON_DAMAGE for everything else.
            return Storage.GetStorage().GetSkill(item.IsArmor() ? "HP" : WEAPON_DAMAGE);
        }

        public static Item.SkillsSkill GetSkill(this Item item, string name)
        {
            // Linear scan in list order; the first skill whose cached definition has a matching
            // Code wins, and null means the item lacks the skill.
            foreach (var skill in item.Skills)
            {
                Skill skillClass = skill.GetCachedSkill();
                if (skillClass.Code == name)
                    return skill;
            }
            return null;
        }

        public static ConsumableType GetConsumableType(this Item.ItemBattle itemBattle)
        {
            // The checks run in a fixed order, so an item flagged as several kinds gets the first
            // match: grenade, then launcher, then first aid kit, then stasis.
            if (itemBattle.PropertiesIsGrenade())
            {
                return ConsumableType.Grenade;
            }
            else if (itemBattle.PropertiesIsGrenadeLauncher())
            {
                return ConsumableType.Launcher;
            }
            else if (itemBattle.PropertiesIsFirstAidKit())
            {
                return ConsumableType.FirstAidKit;
            }
            else if (itemBattle.PropertiesIsStasis())
            {
                return ConsumableType.Stasis;
            }
            else
            {
                return ConsumableType.None;
            }
        }

        static float InterpolateSkillValue(float minValue, float maxValue, int level, int maxLevel)
        {
            // Linear interpolation by level: level 0 gives minValue and level maxLevel gives
            // maxValue. Example: 10 to 20 over 5 levels at level 3 gives 16.
            return minValue + (maxValue - minValue) / maxLevel * level;
        }

        public static float GetValue(this Item.SkillsSkill skill, int level)
        {
            return InterpolateSkillValue(skill.Value, skill.ValueMax, level, skill.LevelMax);
        }

        public static int GetPriceForLevel(this Item.SkillsSkill.PricePrice price, int level)
        {
            // The price grows linearly from MoneyMin by Step per level, e.g. MoneyMin 100 and Step
            // 50 at level 3 give 250.
            return price.MoneyMin + level * price.Step;
        }

        public static float GetSkillPercent(float value, float minValue, float maxValue)
        {
            // Equal bounds count as full, which returns 1 without dividing by a zero range.
            if (Mathf.Approximately(minValue, maxValue))
                return 1f;

            // A reversed range is swapped and the result inverted. Example: value 7, min 10 and
            // max 5 become the range 5 to 10, giving 2 / 5 = 0.4, which is returned as 0.6.
            var minusExtent = minValue > maxValue;
            if (minusExtent)
                Utils.Swap(ref minValue, ref maxValue);

            value -= minValue;
            maxValue -= minValue;

            // The result is not clamped, so values outside the range give numbers below 0 or above
            // 1.
            var percent = value / maxValue;
            return minusExtent ? (1f - percent) : percent;
        }

        public static SkillsUpgradesData GetSkillsUpgradesData(this Item item)
        {
            // Finds the user's owned instance by item Id in the list for the item's category,
            // checked as weapon, then companion, then armor. Returns null when the user doesn't
            // own the item or it is none of these.
            var userInfo = UserInfo.GetUserInfo();
            if (item.IsWeapon())
            {
                WeaponInfo weaponInfo = userInfo.AllWeapons.Find(info => info.Id == item.Id);
                return weaponInfo?.Data.SkillsUpgradesData.CurrentValue;
            }

            if (item.IsCompanion())
            {
                CompanionInfo companionInfo = userInfo.Companions.Find(info => info.Id == item.Id);
                return companionInfo?.SkillsUpgradesData.CurrentValue;
            }

            if (item.IsArmor())
            {
                ArmorInfo armorInfo = userInfo.Armors.Find(info => info.Id == item.Id);
                return armorInfo?.SkillsUpgradesData.CurrentValue;
            }

            return null;
        }

        public static bool IsSkillReceivedByUpgrade(this Item item, string skillId)
        {
            // True when any of the item's skills lists an upgrade whose skill code equals skillId.
            foreach (var itemSkill in item.Skills)
            {
                var foundSkillUpgrade = itemSkill.Upgrades.Find(upgrades => upgrades.Skill.Code == skillId);
                if (foundSkillUpgrade != null)
                {
                    return true;
                }
            }
            return false;
        }

        public static Item.SkillsSkill GetMainSkill(this Item item, string upgradableSkillId)
        {
            // Returns the first skill whose upgrade list targets upgradableSkillId, that is, the
            // skill whose level GetSkillUpgrade uses for it; returns null when no skill does.
            foreach (var itemSkill in item.Skills)
            {
                var foundSkillUpgrade = itemSkill.Upgrades.Find(upgrades => upgrades.Skill.Code == upgradableSkillId);
                if (foundSkillUpgrade != null)
                {
                    return itemSkill;
                }
            }
            return null;
        }

        /// <summary>
        /// The upgraded value follows the owning skill's level, not a level of its own. That level
        /// comes from skillLevels under the owning skill's code, plus levelIncrease (e.g. 1 for the
        /// next level's value). It is then interpolated between the upgrade's Min and Max over the
        /// owning skill's LevelMax. Returns 0 when no skill carries this upgrade.
        /// </summary>
        public static float GetSkillUpgrade(this Item item, string skillId, Dictionary<string, int> skillLevels, int levelIncrease = 0)
        {
            foreach (var itemSkill in item.Skills)
            {
                var foundSkillUpgrade = itemSkill.Upgrades.Find(upgrades => upgrades.Skill.Code == skillId);
                if (foundSkillUpgrade == null)
                {
                    continue;
                }

                int mainSkillLevel = skillLevels.GetValueAlways(itemSkill.Skill.Code, 0) + levelIncrease;
                return InterpolateSkillValue(foundSkillUpgrade.Min, foundSkillUpgrade.Max, mainSkillLevel, itemSkill.LevelMax);
            }
            return 0;
        }

        public static float GetMaxSkillUpgrade(this Item item, string skillId)
        {
            foreach (var itemSkill in item.Skills)
            {
                var foundSkillUpgrade = itemSkill.Upgrades.Find(upgrades => upgrades.Skill.Code == skillId);
                if (foundSkillUpgrade == null)
                {
                    continue;
                }
                // Evaluating at LevelMax makes the interpolation land exactly on the upgrade's
                // Max.
                return InterpolateSkillValue(foundSkillUpgrade.Min, foundSkillUpgrade.Max, itemSkill.LevelMax, itemSkill.LevelMax);
            }
            return 0;
        }

        public static List<UserInfo.MoneyCount> GetPriceWithDiscount(this Item item, int itemCount)
        {
            // Picks the last BuyDiscount key, in the dictionary's enumeration order, that does not
            // exceed itemCount. When none does, LastOrDefault yields 0, which gives a discount
            // only if 0 is itself a key.
            int discountPercentIfExist = item.BuyDiscount.Keys.ToList().LastOrDefault(count => count <= itemCount);
            float discount = item.BuyDiscount.ContainsKey(discountPercentIfExist) ? item.BuyDiscount[discountPercentIfExist] : 0;

            var price = new List<UserInfo.MoneyCount>();
            item.BuyPrice.ForEach(money =>
            {
                int moneyId = money.Data.MoneyType.Code;
                // Each currency is charged its unit price times the quantity, less the percent
                // discount, rounded up. Example: keys 5 and 10 with 10 and 20 percent, and 7 items
                // at 15 each, pick key 5, so ceil(15 * 7 * 0.9) = ceil(94.5) = 95.
                int moneyCount = Mathf.CeilToInt(money.Data.Money * itemCount * (1 - discount / 100));
                price.Add(new UserInfo.MoneyCount(false, moneyId.ToString(), moneyCount));
            });
            return price;
        }
    }
}
