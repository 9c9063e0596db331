/*
 * Holds one companion's client state: stats, patrol status, skill upgrades and the class it has
 * been evolved to, together with damage-per-second figures derived from the item's bot. Server
 * dictionaries reach it through the data constructor and UpdateData, which refill stats only when
 * "stats" is present and patrol state only when the patrol point is present. The DPS methods scale
 * the bot's weapon damage times fire rate by the damage-upgrade multiplier, or move the value from
 * the item's own class multiplier to a chosen class's multiplier.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using UI.Screens.PlayerProfile;
using Yarx.Subjects;
using UnityEngine;

namespace ServerSide.UserInfoComponents
{
	public class CompanionInfo: BaseComponentInfo, IItemInfo, IHasItem
    {
        const string COMPANION_DAMAGE_MULT = "DAMAGE_MULT";
        const string PATROL_POINT_KEY = "patrolPoint";
        const string PATROL_TIME_START_KEY = "patrolTimeStart";
        /// <summary>
        /// Keyed by stat name. UpdateStats clears and refills it from the server's "stats" section.
        /// </summary>
        public readonly Dictionary<string, int> Stats = new Dictionary<string, int>();

        /// <summary>
        /// The globe sector the companion patrols; 0 while it does not patrol.
        /// </summary>
        public readonly UnityBehavior<int> PointId = new UnityBehavior<int>(0);
        public readonly UnityBehavior<bool> IsPatrolling = new UnityBehavior<bool>(false);

        /// <summary>
        /// The class the player has evolved this companion to; null means the item's own class.
        /// </summary>
        private WeaponsClass _currentClass;
        public DateTime PatrolStartTime { get; private set; }

        public TimeSpan PatrolDuration
        {
            // Measured from the server-given start to the current game time; zero whenever
            // IsPatrolling is false.
            get { return IsPatrolling.CurrentValue ? TimeManager.Get().Now - PatrolStartTime : TimeSpan.Zero; }
        }

        public CompanionInfo(Item item, Dictionary<string, object> data)
        {
            Item = item;
            // Wrapped in a UnityBehavior so that subscribers see replaced upgrade data.
            SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData(data));
            UpdateStats(data);
            UpdatePatrol(data);
        }

        public CompanionInfo(Item item, SkillsUpgradesData skillsUpgradesData = null)
        {
            Item = item;
            // A null upgrade set becomes an empty SkillsUpgradesData, so later reads of
            // CurrentValue find an object.
            SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(skillsUpgradesData ?? new SkillsUpgradesData());
        }

        public CompanionInfo(Item item, SkillsUpgradesData skillsUpgradesData, WeaponsClass currentClass)
            : this(item, skillsUpgradesData)
        {
            _currentClass = currentClass;
        }

        public Item.Companion ItemCompanion
        {
            get
            {
                return Item.TypeAsCompanion();
            }
        }

        public override void UpdateData(Dictionary<string, object> data)
        {
            base.UpdateData(data);
            UpdateStats(data);
            UpdatePatrol(data);
            // Data without a class leaves the evolved class as it is.
            _currentClass = WeaponData.ParseCurrentClass(data) ?? _currentClass;
        }

        /// <summary>
        /// Data without the patrol point leaves the patrol state as it is.
        /// </summary>
        void UpdatePatrol(Dictionary<string, object> data)
        {
            if (!data.ContainsKey(PATROL_POINT_KEY))
                return;

            // A missing start time defaults to 0 Unix time. A point id of 0 marks the companion as
            // not patrolling.
            PatrolStartTime = Utils.CreateFromUnixTime(JsonUtils.JsonGetInt(PATROL_TIME_START_KEY, data, 0));
            PointId.OnNext(JsonUtils.JsonGetInt(PATROL_POINT_KEY, data, 0));
            IsPatrolling.OnNext(PointId.CurrentValue > 0);
        }

        void UpdateStats(Dictionary<string, object> data)
        {
            if (!data.ContainsKey("stats"))
                return;

            var statsData = JsonUtils.JsonGetDict("stats", data);
            // The map is replaced as a whole, so stats that the new data omits are removed.
            Stats.Clear();
            foreach (var item in statsData)
            {
                Stats.Add(item.Key, JsonUtils.CastToInt(item.Value));
            }
        }

        public float GetDamageMult()
        {
            return Item.GetSkillUpgrade(COMPANION_DAMAGE_MULT, SkillsUpgradesData.CurrentValue.SkillsUpgrades);
        }

        public float GetMaxDamageMult()
        {
            return Item.GetMaxSkillUpgrade(COMPANION_DAMAGE_MULT);
        }

        public float GetDps()
        {
            var bot = ItemCompanion.Bot;
            // Damage 10, fire rate 2, a damage multiplier of 1.2 and a DpsMultiplier of 1.5 give
            // 36.
            return bot.WeaponDamage * bot.WeaponFireRate * GetDamageMult() * ItemCompanion.DpsMultiplier;
        }

        public float GetMaxDps()
        {
            var bot = ItemCompanion.Bot;
            return bot.WeaponDamage * bot.WeaponFireRate * GetMaxDamageMult() * ItemCompanion.DpsMultiplier;
        }

        /// <summary>
        /// The multiplier the item's own values are given for.
        /// </summary>
        public float GetDamageNominalMult()
        {
            // Always read from the item's own class, not from the evolved class.
            return ItemCompanion.Class.Type.Companion.HpMultStart;
        }

        /// <summary>
        /// DPS without upgrades, moved from the item's own class to the grade (the current class
        /// when none is given).
        /// </summary>
        public float GetStartDps(WeaponsClass grade = null)
        {
            var bot = ItemCompanion.Bot;
            var weaponsClass = grade ?? GetCurrentClass();
            // Damage 10, fire rate 2 and DpsMultiplier 1.5 give 30. Divided by a nominal
            // multiplier of 1.0 and multiplied by a grade start value of 1.2, the result is 36.
            return bot.WeaponDamage * bot.WeaponFireRate * ItemCompanion.DpsMultiplier / GetDamageNominalMult() * weaponsClass.Type.Companion.HpMultStart;
        }

        /// <summary>
        /// DPS with full upgrades on the grade.
        /// </summary>
        public float GetMaxDps(WeaponsClass grade)
        {
            // A null grade falls back to the current class, as in GetStartDps.
            var weaponsClass = grade ?? GetCurrentClass();
            return GetMaxDps() / GetDamageNominalMult() * weaponsClass.Type.Companion.HpMultFull;
        }

        public ItemRecipes Recipe { get; set; }

        public WeaponsClass GetCurrentClass()
        {
            return _currentClass ?? ItemCompanion.Class;
        }

        public void SetCurrentClass(WeaponsClass weaponsClass)
        {
            _currentClass = weaponsClass;
        }

        public UnityBehavior<SkillsUpgradesData> GetSkillsUpgradesData()
        {
            return SkillsUpgradesData;
        }

        public List<PriceStep> GetUpgradeCosts()
        {
            // Costs follow the evolved class when one is set.
            return GetCurrentClass().Type.Companion.UpgradeCosts;
        }

        public Sprite LoadNextGradeImage()
        {
            var nextClass = this.GetNextClass();
            // Null when the companion has no next class.
            return nextClass != null ? nextClass.LoadIconSprite() : null;
        }

        public Sprite LoadGradeImage()
        {
            // Uses the item's own class even after an evolution.
            return  ItemCompanion.Class.LoadIconSprite();
        }

        public int Level { get { return GetLevel(); } }
        public int MaxLevel { get { return GetMaxLevel(); } }

        public bool IsEquiped(UserInfo userInfo)
        {
            return userInfo.CompanionId.CurrentValue == Id;
        }

	}
}
