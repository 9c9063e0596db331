/*
 * Turns one reward description, given as a string-keyed dictionary, into a typed payload. The
 * constructor hands the dictionary to CreateBonusElements. That method reads the "choice" string,
 * builds the matching nested class, stores it in Data and records the matching BonusElementsE tag.
 * Callers test the tag with the DataIs methods and fetch the payload with the DataAs methods,
 * which cast Data. Each payload keeps the shared Storage and resolves its stored code or id
 * against a Storage collection only when its property is read. GetSkills follows nested bonuses to
 * collect skill payloads, while GetGuaranteedExp looks only at this bonus's own payload.
 */
using System.Collections.Generic;

namespace ServerData
{
	using Common = Assets.Scripts.Common;
	public class Bonus : ContentEntity
	{
		/// <summary>
		/// Shared content store; the same instance is passed to the payload so its lookups read the
		/// same collections.
		/// </summary>
		public Storage Storage;
		/// <summary>
		/// Set only inside CreateBonusElements; when "choice" is missing or unrecognised it keeps
		/// its default, Money, while Data is null.
		/// </summary>
		public BonusElementsE BonusElementsType; 
		/// <summary>
		/// Raw "choice" value; stays null when the key is absent because CreateBonusElements
		/// returns before assigning it.
		/// </summary>
		public string Choice;
		/// <summary>
		/// Holds one of the nested payload types, or null when the choice is missing or not one of
		/// the handled strings.
		/// </summary>
		public object Data;

		public Bonus(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			var reader = new Common.JsonUtils.GetValues(null, data);

			// CreateBonusElements also sets Choice and BonusElementsType as side effects, so after
			// construction the tag, the string and the payload type agree.
			Data = CreateBonusElements(storage, data);
		}

		/// <summary>
		/// Only this bonus's own payload counts; experience inside nested bonuses is not added. The
		/// result is 0 when Data is not a BonusSkill.
		/// </summary>
		public int GetGuaranteedExp()
		{
			var bonusSkill = DataAsSkill();
			return bonusSkill?.GetAddExp() ?? 0;
		}

		/// <summary>
		/// Collects skills depth first in element order. For example, a bonus pointing to a Bonuses
		/// entry whose elements are skill A, a bonus leading to skill B, and money yields the list
		/// A, B.
		/// </summary>
		public List<BonusSkill> GetSkills()
		{
			var list = new List<BonusSkill>();
			GetSkillListRecursive(this, ref list);
			return list;
		}

		private void GetSkillListRecursive(Bonus bonus, ref List<BonusSkill> list)
		{
			// A skill payload is a leaf: it is added and the walk stops here for this branch.
			if (bonus.DataIsSkill())
			{
				list.Add(bonus.DataAsSkill());
				return;
			}

			// Only "bonus" payloads are followed; every other payload type adds nothing.
			if (bonus.DataIsBonus())
			{
				// The Bonus property resolves the referenced Bonuses entry through Storage each
				// time it is read.
				foreach (var element in bonus.DataAsBonus().Bonus.Elements)
				{
					// Each element's Data is itself a Bonus, so the same tag checks apply at every
					// level.
					GetSkillListRecursive(element.Data, ref list);
				}
			}
		}

		/// <summary>
		/// Compares the choice with each known string in turn, using case-sensitive ordinal string
		/// equality. The first match sets the tag and returns a new payload built from the whole
		/// dictionary. Any other string returns null.
		/// </summary>
		private object CreateBonusElements(Storage storage, Dictionary<string, object> data)
		{
			if (!data.ContainsKey("choice")) return null;
			// A non-string value makes this cast throw InvalidCastException; a null value passes
			// the cast and then matches no branch.
			var choice = (string) data["choice"];
			Choice = choice;
			if (choice == "money") { BonusElementsType = BonusElementsE.Money;
				return new Money(storage, data);
			}
			if (choice == "moneyRandom")
			{
				BonusElementsType = BonusElementsE.MoneyRandom;
				return new MoneyRandom(storage, data);
			}
			if (choice == "regenMoney")
			{
				BonusElementsType = BonusElementsE.RegenMoney;
				return new RegenMoney(storage, data);
			}
			if (choice == "skill")
			{
                BonusElementsType = BonusElementsE.Skill;
				return new BonusSkill(storage, data);
			}
			if (choice == "skillRandom")
			{
                BonusElementsType = BonusElementsE.SkillRandom;
				return new SkillRandom(storage, data);
			}
			if (choice == "item")
			{
                BonusElementsType = BonusElementsE.Item;
				return new BonusItem(storage, data);
			}
			if (choice == "weapon")
			{
                BonusElementsType = BonusElementsE.Weapon;
				return new BonusWeapon(storage, data);
			}
			if (choice == "bonus")
			{
                BonusElementsType = BonusElementsE.Bonus;
				return new BonusAnotherBonus(storage, data);
			}
			if (choice == "technology")
			{
                BonusElementsType = BonusElementsE.Technology;
				return new BonusTechnology(storage, data);
			}
			if (choice == "drone")
			{
                BonusElementsType = BonusElementsE.Drone;
				return new DroneDrone(storage, data);
			}
			if (choice == "avatar")
			{
                BonusElementsType = BonusElementsE.Avatar;
				return new Avatar(storage, data);
			}
			if (choice == "building")
			{
                BonusElementsType = BonusElementsE.Building;
				return new Building(storage, data);
			}
			if (choice == "premium")
			{
                BonusElementsType = BonusElementsE.Premium;
				return new Premium(storage, data);
			}
			if (choice == "letter")
			{
                BonusElementsType = BonusElementsE.Letter;
				return new BonusLetter(storage, data);
			}
			if (choice == "task")
			{
                BonusElementsType = BonusElementsE.Task;
				return new BonusTask(storage, data);
			}
            if (choice == "helicopterBonus")
            {
                BonusElementsType = BonusElementsE.HelicopterBonus;
                return new HelicopterBonus(storage, data);
            }
            if (choice == "setConsumables")
            {
                BonusElementsType = BonusElementsE.SetConsumables;
                return new SetConsumables(storage, data);
            }
            if (choice == "guard")
            {
                BonusElementsType = BonusElementsE.Guard;
                return new Guard(storage, data);
            }
            if (choice == "airDefenseBonus")
            {
                BonusElementsType = BonusElementsE.AirDefenseBonus;
                return new AirDefenseBonus(storage, data);
            }
            if (choice == "freeChestOpen")
            {
                BonusElementsType = BonusElementsE.FreeChestOpen;
                return new FreeChestOpen(storage, data);
            }
			// Unrecognised choice: Data becomes null while Choice keeps the string and the tag
			// keeps its prior value.
			return null;
		}

		/// <summary>
		/// These checks read only the tag, not the runtime type of Data.
		/// </summary>
		public virtual bool DataIsMoney() { return BonusElementsType == BonusElementsE.Money; }
		public virtual bool DataIsMoneyRandom() { return BonusElementsType == BonusElementsE.MoneyRandom; }
		public virtual bool DataIsRegenMoney() { return BonusElementsType == BonusElementsE.RegenMoney; }
		public virtual bool DataIsSkill() { return BonusElementsType == BonusElementsE.Skill; }
		public virtual bool DataIsSkillRandom() { return BonusElementsType == BonusElementsE.SkillRandom; }
		public virtual bool DataIsItem() { return BonusElementsType == BonusElementsE.Item; }
		public virtual bool DataIsWeapon() { return BonusElementsType == BonusElementsE.Weapon; }
		public virtual bool DataIsBonus() { return BonusElementsType == BonusElementsE.Bonus; }
		public virtual bool DataIsTechnology() { return BonusElementsType == BonusElementsE.Technology; }
		public virtual bool DataIsDrone() { return BonusElementsType == BonusElementsE.Drone; }
		public virtual bool DataIsAvatar() { return BonusElementsType == BonusElementsE.Avatar; }
		public virtual bool DataIsBuilding() { return BonusElementsType == BonusElementsE.Building; }
		public virtual bool DataIsPremium() { return BonusElementsType == BonusElementsE.Premium; }
		public virtual bool DataIsLetter() { return BonusElementsType == BonusElementsE.Letter; }
		public virtual bool DataIsTask() { return BonusElementsType == BonusElementsE.Task; }
	    public virtual bool DataIsHelicopterBonus() { return BonusElementsType == BonusElementsE.HelicopterBonus; }
        public virtual bool DataIsSetConsumables() { return BonusElementsType == BonusElementsE.SetConsumables; }
        public virtual bool DataIsGuard() { return BonusElementsType == BonusElementsE.Guard; }
        public virtual bool DataIsAirDefenseBonus() { return BonusElementsType == BonusElementsE.AirDefenseBonus; }
        public virtual bool DataIsFreeChestOpen() { return BonusElementsType == BonusElementsE.FreeChestOpen; }

		/// <summary>
		/// Each of these uses an `as` cast, so it returns null when Data is null or holds a
		/// different payload type rather than throwing.
		/// </summary>
		public virtual Money DataAsMoney() { return Data as Money; }
		public virtual MoneyRandom DataAsMoneyRandom() { return Data as MoneyRandom; }
		public virtual RegenMoney DataAsRegenMoney() { return Data as RegenMoney; }
		public virtual BonusSkill DataAsSkill() { return Data as BonusSkill; }
		public virtual SkillRandom DataAsSkillRandom() { return Data as SkillRandom; }
		public virtual BonusItem DataAsItem() { return Data as BonusItem; }
		public virtual BonusWeapon DataAsWeapon() { return Data as BonusWeapon; }
		public virtual BonusAnotherBonus DataAsBonus() { return Data as BonusAnotherBonus; }
		public virtual BonusTechnology DataAsTechnology() { return Data as BonusTechnology; }
		public virtual DroneDrone DataAsDrone() { return Data as DroneDrone; }
		public virtual Avatar DataAsAvatar() { return Data as Avatar; }
		public virtual Building DataAsBuilding() { return Data as Building; }
		public virtual Premium DataAsPremium() { return Data as Premium; }
		public virtual BonusLetter DataAsLetter() { return Data as BonusLetter; }
		public virtual BonusTask DataAsTask() { return Data as BonusTask; }
        public virtual HelicopterBonus DataAsHelicopterBonus() { return Data as HelicopterBonus; }
        public virtual SetConsumables DataAsSetConsumables() { return Data as SetConsumables; }
        public virtual Guard DataAsGuard() { return Data as Guard; }
        public virtual AirDefenseBonus DataAsAirDefenseBonus() { return Data as AirDefenseBonus; }
        public virtual FreeChestOpen DataAsFreeChestOpen() { return Data as FreeChestOpen; }

		/// <summary>
		/// Payload for "skill": names a skill by its string code and gives an amount together with
		/// the way that amount changes the skill.
		/// </summary>
		public class BonusSkill : ContentEntity
		{
			public Storage Storage;
			private readonly string _Skill;
            public readonly int Value;
            public readonly BonusSkillChangeFunctionE Func;

			public BonusSkill(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _Skill, "skill", string.Empty);
				reader.Get(out Value, "value", 0);
				// A missing "func" key gives None.
				Func = Common.JsonUtils.ParseEnum<BonusSkillChangeFunctionE>(data, "func", BonusSkillChangeFunctionE.None);
			}

		    public int GetAddExp()
		    {
		        // Example: with skill code EXPERIENCE, func add and value 50, this returns 50. The
		        // same data with func set, or any other skill code, returns 0.
		        return Skill.Code == "EXPERIENCE" && Func == BonusSkillChangeFunctionE.add ? Value : 0;
		    }

			/// <summary>
			/// Linear scan of Storage.Skills that returns the first entry whose Code equals the
			/// stored string, or null when none matches.
			/// </summary>
			public Skill Skill { get { foreach (var item in Storage.Skills) { if (item.Value.Code == _Skill  ) return item.Value; }; return null;} }
#region Enums
			/// <summary>
			/// This enum is a separate type from the one nested in SkillRandom, despite the same
			/// name and members, so values are not interchangeable without a cast.
			/// </summary>
			public enum BonusSkillChangeFunctionE
			{
				None,
				add,
				set,
				min,
				max,
			}
#endregion Enums
		}

		/// <summary>
		/// Payload for "moneyRandom": a money type code with Min and Max bounds, stored exactly as
		/// read.
		/// </summary>
		public class MoneyRandom : ContentEntity
		{
			public Storage Storage;
			private readonly int _MoneyType;
			public readonly int Min;
			public readonly int Max;

			public MoneyRandom(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _MoneyType, "moneyType",0);
				reader.Get(out Min, "min",0);
				reader.Get(out Max, "max",0);
			}

			/// <summary>
			/// Returns the first MoneyTypes entry whose integer Code equals the stored value, or
			/// null.
			/// </summary>
			public MoneyType MoneyType { get { foreach (var item in Storage.MoneyTypes) { if (item.Value.Code == _MoneyType  ) return item.Value; }; return null;} }
		}

		/// <summary>
		/// Payload for "regenMoney": carries only a money type code.
		/// </summary>
		public class RegenMoney : ContentEntity
		{
			public Storage Storage;
			private readonly int _MoneyType;

			public RegenMoney(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _MoneyType, "moneyType",0);
			}

			public MoneyType MoneyType { get { foreach (var item in Storage.MoneyTypes) { if (item.Value.Code == _MoneyType  ) return item.Value; }; return null;} }
		}

		/// <summary>
		/// Payload for "skillRandom": like BonusSkill, but with a Min and Max range in place of a
		/// single value.
		/// </summary>
		public class SkillRandom : ContentEntity
		{
			public Storage Storage;
			private readonly string _Skill;
			public readonly int Min;
			public readonly int Max;
			public readonly BonusSkillChangeFunctionE Func;

			public SkillRandom(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _Skill, "skill", string.Empty);
				reader.Get(out Min, "min",0);
				reader.Get(out Max, "max",0);
				Func = Common.JsonUtils.ParseEnum<BonusSkillChangeFunctionE>(data, "func", BonusSkillChangeFunctionE.None);
			}

			/// <summary>
			/// Same first-match lookup by skill code as BonusSkill.Skill.
			/// </summary>
			public Skill Skill { get { foreach (var item in Storage.Skills) { if (item.Value.Code == _Skill  ) return item.Value; }; return null;} }
#region Enums
			/// <summary>
			/// Distinct from BonusSkill.BonusSkillChangeFunctionE.
			/// </summary>
			public enum BonusSkillChangeFunctionE
			{
				None,
				add,
				set,
				min,
				max,
			}
#endregion Enums
		}

		/// <summary>
		/// Payload for "item": an item id with a count and a putOn number, each defaulting to 0.
		/// </summary>
		public class BonusItem : ContentEntity
		{
			public Storage Storage;
			private readonly int _Id;
			public readonly int Count;
			public readonly int PutOn;

			public BonusItem(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _Id, "id",0);
				reader.Get(out Count, "count",0);
				reader.Get(out PutOn, "putOn",0);
			}

			/// <summary>
			/// The id is resolved through the inherited GetFrom against Storage.Items on every
			/// read.
			/// </summary>
			public Item Id { get { return GetFrom(Storage.Items, _Id, "Id" );} }
		}

		/// <summary>
		/// Payload for "weapon": resolved against Storage.Items like BonusItem, with an extra Stars
		/// value.
		/// </summary>
		public class BonusWeapon : ContentEntity
		{
			public Storage Storage;
			private readonly int _Id;
			public readonly int Stars;
			public readonly int Count;
			public readonly int PutOn;

			public BonusWeapon(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _Id, "id",0);
				reader.Get(out Stars, "stars",0);
				reader.Get(out Count, "count",0);
				reader.Get(out PutOn, "putOn",0);
			}

			public Item Id { get { return GetFrom(Storage.Items, _Id, "Id" );} }
		}

		/// <summary>
		/// Payload for "bonus": refers by id to another Bonuses entry, which GetSkills follows
		/// recursively.
		/// </summary>
		public class BonusAnotherBonus : ContentEntity
		{
			public Storage Storage;
			private readonly int _Bonus;

			public BonusAnotherBonus(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _Bonus, "bonus",0);
			}

			public Bonuses Bonus { get { return GetFrom(Storage.Bonuses, _Bonus, "Bonus" );} }
		}

		/// <summary>
		/// Payload for "technology": a technology id plus the studied and watch flags, each
		/// defaulting to false.
		/// </summary>
		public class BonusTechnology : ContentEntity
		{
			public Storage Storage;
			private readonly int _Technology;
			public readonly bool Studied;
			public readonly bool Watch;

			public BonusTechnology(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _Technology, "technology",0);
				reader.Get(out Studied, "studied",false);
				reader.Get(out Watch, "watch",false);
			}

			public Technology Technology { get { return GetFrom(Storage.Technologys, _Technology, "Technology" );} }
		}

		/// <summary>
		/// Payload for "drone": a slot id and a drone level.
		/// </summary>
		public class DroneDrone : ContentEntity
		{
			public Storage Storage;
			public readonly int DroneSlotId;
			private readonly int _DroneLevel;

			public DroneDrone(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out DroneSlotId, "droneSlotId",0);
				reader.Get(out _DroneLevel, "droneLevel",0);
			}

			/// <summary>
			/// The drone is found by matching Level, not an id; the first Drones entry with that
			/// level is returned, or null.
			/// </summary>
			public Drone DroneLevel { get { foreach (var item in Storage.Drones) { if (item.Value.Level == _DroneLevel  ) return item.Value; }; return null;} }
		}

		/// <summary>
		/// Payload for "avatar": an avatar id resolved against Storage.Avatars.
		/// </summary>
		public class Avatar : ContentEntity
		{
			public Storage Storage;
			private readonly int _AvatarId;

			public Avatar(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _AvatarId, "avatarId",0);
			}

			public Avatars AvatarId { get { return GetFrom(Storage.Avatars, _AvatarId, "AvatarId" );} }
		}

		/// <summary>
		/// Payload for "building": a building type and a level.
		/// </summary>
		public class Building : ContentEntity
		{
			public Storage Storage;
			public readonly BuildingTypesE Type;
			public readonly int Level;

			public Building(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				// A missing or unparsed "type" falls back to None.
				Type = Common.JsonUtils.ParseEnum<BuildingTypesE>(data, "type", BuildingTypesE.None);
				reader.Get(out Level, "level",0);
			}
#region Enums
			public enum BuildingTypesE
			{
				None,
				collider,
				reactor,
				storage,
			}
#endregion Enums
		}

		/// <summary>
		/// Payload for "premium": a duration only.
		/// </summary>
		public class Premium : ContentEntity
		{
			public Storage Storage;
			public readonly System.TimeSpan Duration;

			public Premium(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				// The integer is read as seconds: 3600 gives one hour, and a missing key gives
				// TimeSpan.Zero.
				Duration = System.TimeSpan.FromSeconds(Common.JsonUtils.JsonGetIntAlways("duration", data, 0));
			}
		}

		/// <summary>
		/// Payload for "letter": a news id and a duration in seconds.
		/// </summary>
		public class BonusLetter : ContentEntity
		{
			public Storage Storage;
			private readonly int _NewsId;
			public readonly System.TimeSpan Duration;

			public BonusLetter(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _NewsId, "newsId",0);
				Duration = System.TimeSpan.FromSeconds(Common.JsonUtils.JsonGetIntAlways("duration", data, 0));
			}

			/// <summary>
			/// Resolves the news entry through GetFrom against Storage.News.
			/// </summary>
			public News NewsId { get { return GetFrom(Storage.News, _NewsId, "NewsId" );} }
		}

		/// <summary>
		/// Payload for "task": a task id resolved against Storage.UserTasks.
		/// </summary>
		public class BonusTask : ContentEntity
		{
			public Storage Storage;
			private readonly int _Task;

			public BonusTask(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var reader = new Common.JsonUtils.GetValues(null, data);
				reader.Get(out _Task, "task",0);
			}

			public UserTask Task { get { return GetFrom(Storage.UserTasks, _Task, "Task" );} }
		}

        /// <summary>
        /// Payload for "helicopterBonus": a helicopter id plus a Force flag that defaults to false.
        /// </summary>
        public class HelicopterBonus : ContentEntity
        {
            public Storage Storage;
            private readonly int _HelicopterId;
            public readonly bool Force;

            public HelicopterBonus(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var reader = new Common.JsonUtils.GetValues(null, data);
                reader.Get(out _HelicopterId, "helicopterId",0);
                reader.Get(out Force, "force",false);
            }

            public Helicopter HelicopterId { get { return GetFrom(Storage.Helicopters, _HelicopterId, "HelicopterId" );} }
        }

        /// <summary>
        /// A shield that guards the player's base; the server sends the duration in whole
        /// seconds.
        /// </summary>
        public class Guard : ContentEntity
        {
            public Storage Storage;
            public readonly System.TimeSpan Duration;

            public Guard(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                // A missing "duration" key gives TimeSpan.Zero.
                Duration = System.TimeSpan.FromSeconds(Common.JsonUtils.JsonGetIntAlways("duration", data, 0));
            }
        }

        /// <summary>
        /// Gives the air defence named by its id.
        /// </summary>
        public class AirDefenseBonus : ContentEntity
        {
            public Storage Storage;
            private readonly int _AirDefenseId;

            public AirDefenseBonus(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var reader = new Common.JsonUtils.GetValues(null, data);
                reader.Get(out _AirDefenseId, "airDefenseId", 0);
            }

            /// <summary>
            /// Resolved through GetFrom against Storage.AirDefenses on each read.
            /// </summary>
            public AirDefense AirDefenseId { get { return GetFrom(Storage.AirDefenses, _AirDefenseId, "AirDefenseId"); } }
        }

        /// <summary>
        /// Amount extra chests the player may open for free.
        /// </summary>
        public class FreeChestOpen : ContentEntity
        {
            public Storage Storage;
            public readonly int Amount;

            public FreeChestOpen(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var reader = new Common.JsonUtils.GetValues(null, data);
                // Defaults to 0 when the key is absent.
                reader.Get(out Amount, "amount", 0);
            }
        }

        /// <summary>
        /// Payload for "setConsumables": reads no fields, so the tag alone carries its meaning.
        /// </summary>
        public class SetConsumables : ContentEntity
        {
            public Storage Storage;

            public SetConsumables(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var reader = new Common.JsonUtils.GetValues(null, data);
            }
        }

        /// <summary>
        /// Members have implicit values in declaration order, so Money is 0 and is the default of
        /// BonusElementsType. Inserting a member earlier would renumber every later one.
        /// </summary>
        public enum BonusElementsE
		{
			Money,
			MoneyRandom,
			RegenMoney,
			Skill,
			SkillRandom,
			Item,
			Weapon,
			Bonus,
			Technology,
			Drone,
			Avatar,
			Building,
			Premium,
			Letter,
			Task,
            HelicopterBonus,
            SetConsumables,
            Guard,
            AirDefenseBonus,
            FreeChestOpen
        }

	}
}
