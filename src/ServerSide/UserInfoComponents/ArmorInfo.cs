/*
 * Holds one armor item owned by the player: its skill upgrade levels, its current class and the
 * ability items placed into its slots. The skills of the slot items are added on top of the
 * armor's own skills. Both constructors take the item from the shared storage. Later server
 * payloads go through UpdateData, which refreshes upgrades through the base class and then
 * rebuilds both slot lists. Grade images, level, equip state and upgrade costs are exposed through
 * the item interfaces, and whether the armor was already seen on the upgrade screen is kept in
 * PlayerPrefs per item id.
 */
using System.Collections.Generic;
using System.Linq;
using AmfData;
using Assets.Scripts.Common;
using BaseScene;
using Common.Scheduler;
using Tools;
using ServerData;
using UI.Screens.BaseMission;
using UI.Screens.PlayerProfile;
using UnityEngine;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;

namespace ServerSide.UserInfoComponents
{
	public class ArmorInfo : BaseComponentInfo, IItemInfo, IHasItem
	{
		public const string EVENT_GET_ARMOR = "ArmorInfo.EventGetArmor";
		public const string EVENT_SHOWN_STATE_CHANGED = "ArmorInfo.shownStateChagned";

		/// <summary>
		/// Filled from the "slotsGenerated" payload entry; only the item ids in its values are
		/// kept, and the payload keys are dropped.
		/// </summary>
		public List<Item> GeneratedSlotItems = new List<Item>();
		/// <summary>
		/// Keyed by slot key from the "slots" payload, or by the ability item id when built with
		/// the id-based constructor; the values feed GetTotalSkillValue.
		/// </summary>
		public Dictionary<int, Item> InsertedSlotItems = new Dictionary<int, Item>();

		public readonly Item.SkillsSkill LevelSkillInfo;
		private readonly Storage _storage;

		private const string SHOWN_PREFS_KEY = "ArmorShown{0}";

		/// <summary>
		/// Builds the armor from plain ids. The health skill is seeded with the given level, and
		/// each ability id is both the key and the storage lookup of an inserted slot, so a
		/// repeated id makes Dictionary.Add throw ArgumentException.
		/// </summary>
		public ArmorInfo(Storage storage, int itemId, int[] armorAbilities, int level)
		{
			_storage = storage;
			Item = _storage.Items[itemId];
			SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData(new Dictionary<string, object>{{HEALTH_SKILL_NAME, level}}));
			var armorType = Item.TypeAsArmor();
			Class = armorType.Class;
			Abilities = armorType.Abilities;
			InsertedSlotItems.Clear();
			foreach (var armorAbility in armorAbilities)
			{
				InsertedSlotItems.Add(armorAbility, _storage.Items[armorAbility]);
			}
		}

		public ArmorInfo(Storage storage, Item item, Dictionary<string, object> data = null)
		{
			Item = item;
			_storage = storage;
			SkillsUpgradesData = new UnityBehavior<SkillsUpgradesData>(new SkillsUpgradesData(data));
			var type = Item.TypeAsArmor();
			Class = type.Class;
			Abilities = type.Abilities;
			LevelSkillInfo = Item.Skills.Find(skillInfo => skillInfo.Skill.Code == "LEVEL");
			// A null payload is replaced by an empty one, which leaves both slot lists empty.
			UpdateSlotsData(data ?? new Dictionary<string, object>());
		}

		public List<Item.Armor.ArmorAbilityStruct> Abilities { get; set; }

		public WeaponsClass Class { get; set; }

		private void UpdateSlotsData(Dictionary<string, object> data)
		{
			var generatedAbilitySlots = ParseDictionary(data, "slotsGenerated");
			GeneratedSlotItems.Clear();
			// Only the dictionary values are used, each cast to an int item id and looked up in
			// storage.
			GeneratedSlotItems.AddRange(generatedAbilitySlots.Values.ToList().ConvertAll(itemId => _storage.Items[itemId.CastToInt()]));
			
			var insertedAbilitySlots = ParseDictionary(data, "slots");
			InsertedSlotItems.Clear();
			foreach (var slotInfo in insertedAbilitySlots)
			{
				// The slot key is cast to int and the value is an item id resolved through
				// storage.
				InsertedSlotItems.Add(slotInfo.Key.CastToInt(), _storage.Items[slotInfo.Value.CastToInt()]);
			}		
		}

		public override void UpdateData(Dictionary<string, object> data)
		{
			base.UpdateData(data);
			UpdateSlotsData(data);
			// The class is replaced only when the payload yields one; otherwise the previous class
			// stays.
			Class = WeaponData.ParseCurrentClass(data) ?? Class;
		}

		/// <summary>
		/// The hp multiplier the item's own skill values are given for.
		/// </summary>
		public float GetHpNominalMult()
		{
			// Reads the base class of the item's armor type rather than the current Class, so it
			// stays fixed when the class changes.
			return Item.TypeAsArmor().Class.Type.Armor.HpMultStart;
		}

		/// <summary>
		/// Health at the top level of the current class.
		/// </summary>
		public float GetMaxHp()
		{
			return this.GetMaxSkillValueOnGrade(Item.GetSkill(HEALTH_SKILL_NAME), Class);
		}
		
		public bool IsShownInUpgradeScreen()
		{
			return PlayerPrefs.GetInt(Utils.F(SHOWN_PREFS_KEY, Id), 0) == 1;
		}

		public void MarkAsShownInUpgradeScreen()
		{
			// Marking is one-shot: a second call neither writes prefs nor sends the event again.
			if (IsShownInUpgradeScreen()) return;
			PlayerPrefs.SetInt(Utils.F(SHOWN_PREFS_KEY, Id), 1);
			PlayerPrefs.Save();
			CommandsStreams.Main.OnNext(EVENT_SHOWN_STATE_CHANGED);
		}

		public int GetTotalHealth()
		{
			// The float total is truncated, so 149.9 becomes 149.
			return (int)GetTotalSkillValue(HEALTH_SKILL_NAME);
		}

		public float GetTotalSkillValue(string code)
		{
			// Example: own HP 100 plus inserted items carrying HP 20 and 30 gives 150; an inserted
			// item with two matching skills counts both.
			var total = GetSkillValue(code) + InsertedSlotItems.Values.Sum(abilityItem => abilityItem.Skills.FindAll(skill => skill.Skill.Code == code).Sum(skill => skill.Value));
			return total;
		}

		int IHasItem.Id
		{
			get { return Item.Id; }
		}

		Sprite IItemInfo.LoadGradeImage()
		{
			return Class.LoadIconSprite();
		}

		int IItemInfo.Level
		{
			get { return GetLevel(); }
		}
		int IItemInfo.MaxLevel
		{
			get { return Item.GetMaxLevel(); }
		}

		bool IItemInfo.IsEquiped(UserInfo userInfo)
		{
			return userInfo.ArmorId.CurrentValue == Id;
		}

		public ItemRecipes Recipe { get; set; }

		public WeaponsClass GetCurrentClass()
		{
			return Class;
		}

		public void SetCurrentClass(WeaponsClass weaponsClass)
		{
			Class = weaponsClass;
		}

		public UnityBehavior<SkillsUpgradesData> GetSkillsUpgradesData()
		{
			return SkillsUpgradesData;
		}

		public List<PriceStep> GetUpgradeCosts()
		{
			return Class.Type.Armor.UpgradeCosts;
		}

		public Sprite LoadNextGradeImage()
		{
			var nextClass = this.GetNextClass();
			// Null when there is no next class.
			return nextClass != null ? nextClass.LoadIconSprite() : null;
		}
	}
}
