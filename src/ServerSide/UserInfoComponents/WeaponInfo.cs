/*
 * Wraps one weapon item with the player's reactive per-weapon state (experience, tracking flag,
 * bonus flags, slots and skill upgrade levels) and derives its stats from them through ItemExt.
 * UpdateData pushes fresh server data into the same WeaponData behaviors, so subscribers stay
 * attached. The upgrade helpers build detached copies with a changed damage level for previews,
 * and the DPS helpers rescale damage between weapon classes by their damage multipliers. A damage
 * modifier, taken from the user's bonus skill for the weapon's damage type, scales GetDamage and
 * is refreshed by GetDps, GetMaxDps and ApplyModifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using ServerData;
using UI;
using UI.Screens.PlayerProfile;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class WeaponInfo : IComparable<WeaponInfo>, IItemInfo, IUpgradableItem, IHasItem
    {
        /// <summary>
        /// The 13 upgradable skill codes; level snapshots and GetWeaponLevel iterate over them,
        /// while GetStatValue also answers two special codes that are not in this list.
        /// </summary>
        public static readonly string[] WeaponSkills = new string[] {
            "WEAPON_DAMAGE",
            "WEAPON_AMMO",
            "WEAPON_FIRE_RATE",
            "WEAPON_FOV",
            "WEAPON_RECOIL",
            "WEAPON_PROJECTILES",
            "WEAPON_CRIT_MULT",
            "WEAPON_SCATTER",
            "WEAPON_RELOAD_TIME",
            "WEAPON_CRIT_CHANCE",
            "WEAPON_LIFESTEAL",
            "WEAPON_AIM_SENSITIVITY",
            "WEAPON_ENEMIES_COUNT",
        };
        
        /// <summary>
        /// Multiplies GetDamage; stays 1 until ApplyModifier or UpdateModifier finds a bonus skill
        /// for the damage type.
        /// </summary>
        private float _damageModifier = 1f;

        /// <summary>
        /// The class the player has evolved this weapon to; null means the item's own class.
        /// </summary>
        private WeaponsClass _currentClass;

        /// <summary>
        /// Reactive per-weapon state; each value is a UnityBehavior, so views can subscribe and
        /// read the current value.
        /// </summary>
        public class WeaponData
        {
            public const string EXPERIENCE_KEY = "exp";
            public const string WATCHED_KEY = "watch";

            public UnityBehavior<int> WeaponExperience = new UnityBehavior<int>(0);
            public UnityBehavior<bool> IsTracked = new UnityBehavior<bool>(false);
            public readonly UnityBehavior<SlotsData> SlotsData;
            public readonly UnityBehavior<SkillsUpgradesData> SkillsUpgradesData;
            public readonly WeaponBonusStatuses WeaponBonusStatuses = new WeaponBonusStatuses();

            public WeaponData()
            {
                SlotsData = new UnityBehavior<SlotsData>(new SlotsData());
                SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData());
            }

            public WeaponData(Dictionary<string, object> data)
            {
                // Update only touches experience, tracking and bonus flags, so it can run before
                // the two readonly behaviors below are assigned.
                Update(data);
                SlotsData = new UnityBehavior<SlotsData>(new SlotsData(data));
                SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData(data));
            }

            /// <summary>
            /// Used for preview copies: experience, tracking and bonuses keep their defaults.
            /// </summary>
            public WeaponData(List<int> slots, Dictionary<string,int> skillUpgrades)
            {
                SlotsData = new UnityBehavior<SlotsData>(new SlotsData(slots));
                SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData(skillUpgrades));
            }

            public void Update(Dictionary<string, object> data)
            {
                // Experience is pushed only when the key is present, so a partial update keeps the
                // last value.
                if (data.ContainsKey(EXPERIENCE_KEY))
                {
                    int newExperience = Assets.Scripts.Common.JsonUtils.JsonGetInt(EXPERIENCE_KEY, data);
                    WeaponExperience.OnNext(newExperience);
                }
                // Unlike experience, a missing watch key pushes false and clears tracking.
                IsTracked.OnNext(data.ContainsKey(WATCHED_KEY) && Assets.Scripts.Common.JsonUtils.JsonGetBool(WATCHED_KEY, data));
                WeaponBonusStatuses.Update(data);
            }

            public int CompareTo(object obj)
            {
                // A null or non-WeaponData argument yields 1; otherwise slots are compared first,
                // and upgrade levels only break a tie.
                WeaponData weaponData = obj as WeaponData;
                if (weaponData == null)
                {
                    return 1;
                }
                
                var cmpSlots = SlotsData.CurrentValue.CompareTo(weaponData.SlotsData.CurrentValue);
                if (cmpSlots != 0)
                {
                    return cmpSlots;
                }
                
                return SkillsUpgradesData.CurrentValue.CompareTo(weaponData.SkillsUpgradesData.CurrentValue);
            }
        }

        /// <summary>
        /// Assigned only in the constructor; UpdateData pushes into its behaviors instead of
        /// replacing it.
        /// </summary>
        public WeaponData Data { get; private set; }

        public int Id { get { return Item.Id; } }
        public Item Item { get; set; }

        /// <summary>
        /// A weapon with default data: no experience, slots or upgrades.
        /// </summary>
        public static WeaponInfo Create(Item weaponItem)
        {
            return Create(weaponItem, new WeaponData());
        }

        public static WeaponInfo Create(Item weaponItem, Dictionary<string, object> data)
        {
            return Create(weaponItem, new WeaponData(data));
        }

        public static WeaponInfo Create(Item weaponItem, WeaponData data)
        {
            // The constructor does not check the type, so only this path rejects non-weapon items;
            // for those, ItemWeapon would be null.
            if (!(weaponItem.Type is Item.ItemWeapon))
            {
                Debug.LogError(Assets.Scripts.Common.Utils.F(
                                   "Invalid item type {0}, expected: {1}.",
                                   weaponItem.Type.GetType(), typeof (Item.ItemWeapon)));
                return null;
            }
            return new WeaponInfo(weaponItem, data);
        }

        public WeaponInfo(Item weaponItem, WeaponData data = null)
        {
            Item = weaponItem;
            // A null data argument gets the empty default state.
            Data = data ?? new WeaponData();
        }
        
        public void UpdateData(Dictionary<string, object> data)
        {
            // A parsed class replaces the stored one only when it is non-null, so data without a
            // class keeps the evolved class.
            _currentClass = global::ServerSide.UserInfoComponents.WeaponData.ParseCurrentClass(data) ?? _currentClass;
            Data.Update(data);
            // Fresh SlotsData and SkillsUpgradesData objects are pushed on every call, even when
            // the server values match the current ones.
            Data.SlotsData.OnNext(new SlotsData(data));
            Data.SkillsUpgradesData.OnNext(new SkillsUpgradesData(data));
        }

        public Item.ItemWeapon ItemWeapon { get { return Item.Type as Item.ItemWeapon; } }

        public int CompareTo(WeaponInfo other)
        {
            // The order follows the items alone; the per-weapon state is ignored.
            return Item.CompareTo(other.Item);
        }

        public WeaponInfo GetNextDamageUpgradedWeapon()
        {
            // Snapshots the live level of each of the 13 skills, so the copy starts equal to this
            // weapon.
            var skillDates = new Dictionary<string, int>();
            foreach (var skill in WeaponSkills)
            {
                int level = GetSkillLevel(skill);
                skillDates.Add(skill, level);
            }
            int currentLevel = skillDates.GetValueAlways("WEAPON_DAMAGE", 0);
            var maxLevel = ItemExt.GetSkill(Item, "WEAPON_DAMAGE").LevelMax;
            // Damage is raised by one only while it is below the damage skill's LevelMax; example:
            // level 3 of 5 gives 4, and level 5 of 5 stays 5. The item must define WEAPON_DAMAGE,
            // since the result of GetSkill is used unchecked.
            if (currentLevel < maxLevel)
            {
                skillDates.AddValue("WEAPON_DAMAGE", 1);
            }
            // The copy holds this weapon's slot list itself, has no evolved class and has a damage
            // modifier of 1.
            return new WeaponInfo(Item, new WeaponData(Data.SlotsData.CurrentValue.Slots, skillDates));
        }

        public WeaponInfo GetMaxUpgradedWeapon()
        {
            // Like GetNextDamageUpgradedWeapon, this expects the item to define WEAPON_DAMAGE.
            var maxLevel = ItemExt.GetSkill(Item, "WEAPON_DAMAGE").LevelMax;
            return GetUpgradedWeapon(maxLevel);
        }
        
        public WeaponInfo GetUpgradedWeapon(int level)
        {
            var skillDates = new Dictionary<string, int>();
            foreach (var skill in WeaponSkills)
            {
                int currentLevel = GetSkillLevel(skill);
                skillDates.Add(skill, currentLevel);
            }
            // The level is set as given, with no check against LevelMax; GetStartDps passes 0 and
            // GetMaxUpgradedWeapon passes the maximum.
            skillDates.SetValueAlways("WEAPON_DAMAGE", level);
            return new WeaponInfo(Item, new WeaponData(Data.SlotsData.CurrentValue.Slots, skillDates));
        }

        public int GetMaxRemainExperienceToEarnBonus()
        {
            int max = 0;
            // Bonus i in the item's list matches status index i + 1, and an index without a status
            // reads as not completed.
            for (int i = 0; i < ItemWeapon.Bonuses.Count; i++)
            {
                var bonus = ItemWeapon.Bonuses[i];
                var isCompleted = Data.WeaponBonusStatuses.GetWeaponBonusStatus(i + 1).CurrentValue;
                if (isCompleted)
                {
                    continue;
                }

                // Example: experience 150, bonuses at 100 and 300, none completed: 100 gives -50
                // and is skipped, 300 gives 150, so the result is 150. With every bonus completed
                // or already reached, the result is 0.
                int remainToEarn = bonus.Exp - Data.WeaponExperience.CurrentValue;
                if (remainToEarn > max)
                {
                    max = remainToEarn;
                }
            }

            return max;
        }
        
        public float GetStatValue(string skillId)
        {
            switch (skillId)
            {
                case "WEAPON_DAMAGE":
                    return GetDamage();
                case "WEAPON_AMMO":
                    return GetAmmo();
                case "WEAPON_FIRE_RATE":
                    return GetFireRate();
                case "WEAPON_FOV":
                    return GetFov();
                case "WEAPON_RECOIL":
                    return GetRecoil();
                case "WEAPON_PROJECTILES":
                    return GetProjectiles();
                case "WEAPON_CRIT_MULT":
                    return GetCritMult();
                case "WEAPON_SCATTER":
                    return GetAccuracy();
                case "WEAPON_RELOAD_TIME":
                    return GetReloadTime();
                case "WEAPON_CRIT_CHANCE":
                    return GetCritChancePercent();
                case "WEAPON_LIFESTEAL":
                    // Lifesteal has no getter of its own and is read straight from ItemExt with
                    // the live upgrade levels.
                    return ItemExt.GetSkillValue(Item, ItemExt.WEAPON_LIFESTEAL, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
                case "WEAPON_AIM_SENSITIVITY":
                    return GetAimSensitivity();
                case "WEAPON_ENEMIES_COUNT":
                    return GetEnemiesCount();
                case "WEAPON_SPECIAL_AMMO":
                    return GetSpecialAmmo();
                case "WEAPON_SPECIAL_DAMAGE":
                    return GetSpecialDamage();
            }

            // An unknown code is logged and reads as 0 rather than throwing.
            Debug.LogError("Unknown weapon skill: " + skillId);
            return 0;
        }
        
        public int GetWeaponLevel()
        {
            // One plus the sum of all 13 skill levels; example: damage 2, ammo 1 and the rest 0
            // give 4.
            return WeaponSkills.Sum(s => GetSkillLevel(s)) + 1;
        }

        public int GetWeaponMaxLevel()
        {
            var level = 1;
            foreach (var skill in WeaponSkills)
            {
                // Skills the item does not define are skipped, so the maximum counts only the
                // item's own skills.
                var skillDescr = ItemExt.GetSkill(Item, skill);
                if (skillDescr != null)
                {
                    level += skillDescr.LevelMax;
                }
            }
            return level;
        }

        public int GetSkillLevel (string skillName)
        {
            return ItemExt.GetSkillLevel(Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades, skillName);
        }

        public int GetDps ()
        {
            // Refreshes _damageModifier from the current user first, so later GetDamage calls
            // reflect the user's bonus skill value.
            UpdateModifier(UserInfo.GetUserInfo());
            return Mathf.RoundToInt(ItemExt.GetDps(Item, this));
        }

        public int GetMaxDps()
        {
            UpdateModifier(UserInfo.GetUserInfo());
            return Mathf.RoundToInt(ItemExt.GetMaxDps(Item));
        }

        /// <summary>
        /// The damage multiplier the item's own skill values are given for.
        /// </summary>
        public float GetDamageNominalMult()
        {
            return ItemWeapon.Class.Type.Weapon.DamageMultStart;
        }

        /// <summary>
        /// Damage at the top level of the current class.
        /// </summary>
        public float GetMaxDamage()
        {
            return this.GetMaxSkillValueOnGrade(ItemExt.GetSkill(Item, "WEAPON_DAMAGE"), GetCurrentClass());
        }

        /// <summary>
        /// DPS without damage upgrades, moved from the item's own class to the grade (the current
        /// class when none is given).
        /// </summary>
        public float GetStartDps(WeaponsClass grade = null)
        {
            var weaponsClass = grade ?? GetCurrentClass();
            // Example: 100 DPS at a nominal multiplier of 1.0, moved to a grade whose start
            // multiplier is 1.5, gives 150.
            return ItemExt.GetDps(Item, GetUpgradedWeapon(0)) / GetDamageNominalMult() * weaponsClass.Type.Weapon.DamageMultStart;
        }

        /// <summary>
        /// DPS with full damage upgrades on the grade.
        /// </summary>
        public float GetMaxDps(WeaponsClass grade)
        {
            // A null grade falls back to the current class here as well, and the grade's full
            // multiplier replaces the nominal one.
            var weaponsClass = grade ?? GetCurrentClass();
            return ItemExt.GetDps(Item, GetMaxUpgradedWeapon()) / GetDamageNominalMult() * weaponsClass.Type.Weapon.DamageMultFull;
        }

        /// <summary>
        /// A copy at the current damage level and class; the live data is not changed.
        /// </summary>
        public WeaponInfo GetUpgradedLevel()
        {
            var weaponInfo = GetUpgradedWeapon(GetSkillLevel("WEAPON_DAMAGE"));
            // GetUpgradedWeapon leaves the copy on the item's own class, so the evolved class is
            // set on it explicitly.
            weaponInfo.SetCurrentClass(GetCurrentClass());
            return weaponInfo;
        }

        public float GetAccuracy() {
            return ItemExt.GetAccuracy (Item, this);
        }

        public int GetLevel ()
        {
            return  ItemExt.GetLevel (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public int GetMaxLevel ()
        {
            return  ItemExt.GetMaxLevel (Item);
        }
        
        public float GetDamage() {
            // The item's damage at the live upgrade levels, scaled by the modifier; example: 40
            // damage with a modifier of 1.2 gives 48.
            return ItemExt.GetDamage(Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades) * _damageModifier;
        }

        public float GetSpecialDamage() {
            var specialDamagePercent = ItemExt.GetSpecialDamage (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
            // The special damage percent is taken of the already modified damage.
            return Assets.Scripts.Common.Utils.GetPercent(GetDamage(), specialDamagePercent);
        }

        /// <summary>
        /// The getters from here on read the live upgrade levels at call time, so they follow the
        /// latest UpdateData without caching.
        /// </summary>
        public int GetProjectiles ()
        {
            return  ItemExt.GetProjectiles (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public float GetFireRate ()
        {
            return  ItemExt.GetFireRate (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public int GetAmmo ()
        {
            return  ItemExt.GetAmmo (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public int GetSpecialAmmo ()
        {
            return  ItemExt.GetSpecialAmmo (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public float GetSpecialDuration ()
        {
            return  ItemExt.GetSpecialDuration (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public float GetReloadTime ()
        {
            return  ItemExt.GetReloadTime (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public float GetScatter()
        {
            return ItemExt.GetScatter(Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }
        
        public float GetRecoil()
        {
            return ItemExt.GetRecoil(Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }
        
        public float GetCritChance()
        {
            return ItemExt.GetCritChance(Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public float GetCritChancePercent() {
            return ItemExt.GetCritChancePercent (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public float GetCritMult() {
            return ItemExt.GetCritMult (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public float GetVerticalScatter ()
        {
            return ItemExt.GetVerticalScatter (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public float GetFov ()
        {
            return ItemExt.GetFov (Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public float GetAimSensitivity()
        {
            return ItemExt.GetAimSensitivity(Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public int GetEnemiesCount()
        {
            return ItemExt.GetEnemiesCount(Item, Data.SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        #region IItemInfo implementation

        int IHasItem.Id {
            get { return Item.Id; }
        }

        Sprite IItemInfo.LoadGradeImage()
        {
            // The grade image is the icon of the item's own class, not of the evolved one.
            return ItemWeapon.Class.LoadIconSprite();
        }

        int IItemInfo.Level {
            get { return GetLevel(); }
        }

        int IItemInfo.MaxLevel {
            get { return GetMaxLevel(); }
        }

        bool IItemInfo.IsEquiped(UserInfo userInfo)
        {
            // The weapon counts as equipped when any of the user's last selected weapons has this
            // item's id.
            return userInfo.LastSelectedWeapons.GetAllLastSelectedWeapons().Any(count => count.Item.Id == Id);
        }

        public ItemRecipes Recipe { get; set; }

        public WeaponsClass GetCurrentClass()
        {
            // Falls back to the item's own class when no class was set or parsed.
            return _currentClass ?? ItemWeapon.Class;
        }

        public void SetCurrentClass(WeaponsClass weaponsClass)
        {
            _currentClass = weaponsClass;
        }

        public UnityBehavior<SkillsUpgradesData> GetSkillsUpgradesData()
        {
            return Data.SkillsUpgradesData;
        }

        public List<PriceStep> GetUpgradeCosts()
        {
            // Costs come from the current class, so evolving the weapon changes them.
            return GetCurrentClass().Type.Weapon.UpgradeCosts;
        }

        public Sprite LoadNextGradeImage()
        {
            var nextClass = this.GetNextClass();
            // When there is no next class, the sprite is null.
            return nextClass != null ? nextClass.LoadIconSprite() : null;
        }

        #endregion

        public void ApplyModifier(PlayerInfo playerInfo)
        {
            // Without player info or a bonus skill for the damage type, the previous modifier is
            // kept.
            if (playerInfo == null || ItemWeapon.DamageType == null || ItemWeapon.DamageType.BonusSkill == null)
            {
                return;
            }

            _damageModifier = 1;

            var skillCode = ItemWeapon.DamageType.BonusSkill.Code;
            var enemyDamageModifier = playerInfo.GetSkillValue(skillCode);
            // Starts again from 1 and adds the skill value over its base value; example: a value
            // of 20 with a base of 100 gives 1.2.
            _damageModifier += enemyDamageModifier/SkillsUtils.GetBaseValue(skillCode);
        }
        
        private void UpdateModifier(UserInfo userInfo)
        {
            if (userInfo == null || ItemWeapon.DamageType == null || ItemWeapon.DamageType.BonusSkill == null)
            {
                return;
            }

            var skillCode = ItemWeapon.DamageType.BonusSkill.Code;
            // Same rule as ApplyModifier, but reads the current value of the user's reactive skill
            // and assigns the result in one step.
            var enemyDamageModifier = userInfo.GetSkill(skillCode).CurrentValue;
            _damageModifier = 1 + enemyDamageModifier/SkillsUtils.GetBaseValue(skillCode);
        }
        
    }
}
