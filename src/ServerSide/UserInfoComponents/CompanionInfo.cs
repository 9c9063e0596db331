using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using UI.Screens.PlayerProfile;
using Yarx.Subjects;
using UnityEngine;

namespace ServerSide.UserInfoComponents
{
	/// <summary>
	/// A companion item with its upgrade data and the integer stats from the server.
	/// </summary>
	public class CompanionInfo: BaseComponentInfo, IItemInfo, IHasItem
    {
        const string COMPANION_DAMAGE_MULT = "DAMAGE_MULT";
        public readonly Dictionary<string, int> Stats = new Dictionary<string, int>();

        public CompanionInfo(Item item, Dictionary<string, object> data)
        {
            Item = item;
            SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData(data));
            UpdateStats(data);
        }

        /// <summary>
        /// Builds no stats; Stats stays empty until an update holds a "stats" key.
        /// </summary>
        public CompanionInfo(Item item, SkillsUpgradesData skillsUpgradesData = null)
        {
            Item = item;
            SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(skillsUpgradesData ?? new SkillsUpgradesData());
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
        }

        /// <summary>
        /// Stats are replaced as a whole only when "stats" is present; otherwise the old values
        /// stay.
        /// </summary>
        void UpdateStats(Dictionary<string, object> data)
        {
            if (!data.ContainsKey("stats"))
                return;

            var statsData = JsonUtils.JsonGetDict("stats", data);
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

        /// <summary>
        /// DPS is damage times fire rate times the upgrade multiplier and the item multiplier; for
        /// example 10 × 2 × 1.5 × 1 = 30.
        /// </summary>
        public float GetDps()
        {
            var bot = ItemCompanion.Bot;
            return bot.WeaponDamage * bot.WeaponFireRate * GetDamageMult() * ItemCompanion.DpsMultiplier;
        }

        /// <summary>
        /// Same formula as GetDps, using the fully upgraded multiplier.
        /// </summary>
        public float GetMaxDps()
        {
            var bot = ItemCompanion.Bot;
            return bot.WeaponDamage * bot.WeaponFireRate * GetMaxDamageMult() * ItemCompanion.DpsMultiplier;
        }

        public Sprite LoadGradeImage()
        {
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
