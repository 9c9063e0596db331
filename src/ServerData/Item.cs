/*
 * Builds one game item from a parsed JSON-like dictionary and answers questions about it for the
 * client. The constructor reads the shared fields. It then looks at the "choice" key of the "type"
 * hash and builds one nested class, which it keeps in Type, ItemTypeType and Choice. Several
 * nested classes repeat this choice pattern for their own sub-hashes: battle properties, psi
 * properties, companion abilities and piece button targets. References to other content are kept
 * as raw ids, codes or letters and are looked up in the shared Storage on each property read. The
 * remaining methods keep local flags in Unity PlayerPrefs, open recipe and piece popups, price
 * skill upgrades and order items for sorting and battle slots.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ServerSide;
using ServerSide.UserInfoComponents;
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;
using UI;
using ServerData;
using UnityEngine;
using UI.Screens.PlayerProfile;
using Network.Client.PsiPower;

namespace ServerData
{
	public class Item : ContentEntity, ITechProfit, IComparable<Item>, IComparable
	{
		/// <summary>
		/// One member per "choice" string that CreateItemType recognises. Weapon is the zero value,
		/// so ItemTypeType reads Weapon until CreateItemType assigns it.
		/// </summary>
		public enum ItemTypeE
		{
			Weapon,
			WeaponPerk,
			Armor,
			ArmorAbility,
			Companion,
			Helicopter,
			Kit,
			Battle,
			Psi,
			Usable,
			BotWeapon,
			QuestItem,
			Scientific,
			Piece,
			HelicopterMod,
		}
		
		/// <summary>
		/// The "weapon" variant of Type. Kind, damage type and class are stored as raw keys and
		/// resolved against Storage when their properties are read.
		/// </summary>
		public class ItemWeapon : ContentEntity
		{
			/// <summary>
			/// Parsed from the "owner" key in the constructor, with None as the fallback.
			/// </summary>
			public enum OwnerTypeE
			{
				None,
				playerWeapon,
				botWeapon,
			}
			public class PerkStruct : ContentEntity
			{
				public Storage Storage;
				public readonly int Level;
				
				public PerkStruct(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					// GetValues wraps the raw dictionary, and each Get call below reads one key,
					// with its last argument given as the default. Every constructor in this file
					// follows the same pattern.
					var _ = new GetValues(null, data);
					_.Get(out Level, "level", 0);
				}
			}
			public class WeaponBonus : ContentEntity
			{
				public Storage Storage;
				public readonly int Exp;
				/// <summary>
				/// Raw skill code. The Skill property matches it against Skill.Code.
				/// </summary>
				readonly string _Skill;
				public readonly int Value;

				public WeaponBonus(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out Exp, "exp", 0);
					_.Get(out _Skill, "skill", "");
					_.Get(out Value, "value", 0);
				}
				
				/// <summary>
				/// Scans Storage.Skills linearly on every read and returns the first value whose
				/// Code equals the stored code, or null. Nothing is cached, so heavy callers pay
				/// one scan per access.
				/// </summary>
				public Skill Skill
				{
					get
					{
						foreach (var _ in Storage.Skills)
							if (_.Value.Code == this._Skill)
								return _.Value;
						return null;
					}
				}
			}
			
			public Storage Storage;
			public readonly OwnerTypeE Owner;
			/// <summary>
			/// Raw lookup keys. _Kind is matched against WeaponTypes.Kind, _DamageType is an id
			/// passed to GetFrom, and _Class is matched against WeaponsClass.Letter.
			/// </summary>
			readonly string _Kind;
			readonly int _DamageType;
			readonly string _Class;
			public List<PerkStruct> Perks;
			public readonly bool NoAutomaticFiringMode;
			/// <summary>
			/// The three change descriptions are each built from their own nested hash, fetched
			/// with GetHash under the matching key.
			/// </summary>
			public readonly PropertyChangeInfo FireRateChange;
			public readonly PropertyChangeInfo ScatterChange;
			public readonly PropertyChangeInfo CameraRecoil;
			public List<WeaponBonus> Bonuses;
			public readonly float DpsMultiplier;
			
			public ItemWeapon(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				// ParseEnum maps the "owner" string onto OwnerTypeE and falls back to None.
				Owner = data.ParseEnum<OwnerTypeE>("owner", OwnerTypeE.None);
				_.Get(out _Kind, "kind", "");
				_.Get(out _DamageType, "damageType", 0);
				_.Get(out _Class, "class", "");
				// Perks and Bonuses keep the element order of their JSON arrays.
				Perks = InitArrayPerks(storage, data.GetList<object>("perks"));
				_.Get(out NoAutomaticFiringMode, "noAutomaticFiringMode", false);
				FireRateChange = new PropertyChangeInfo(Storage, GetHash(data, "fireRateChange"));
				ScatterChange = new PropertyChangeInfo(Storage, GetHash(data, "scatterChange"));
				CameraRecoil = new PropertyChangeInfo(Storage, GetHash(data, "cameraRecoil"));
				Bonuses = InitArrayBonuses(storage, data.GetList<object>("bonuses"));
				_.Get(out DpsMultiplier, "dpsMultiplier", 0);
			}
			
			/// <summary>
			/// Returns the first WeaponTypes entry whose Kind string equals _Kind, or null. The
			/// scan is repeated on every read.
			/// </summary>
			public WeaponTypes Kind
			{
				get
				{
					foreach (var _ in Storage.WeaponTypes)
						if (_.Value.Kind == this._Kind)
							return _.Value;
					return null;
				}
			}
			
			/// <summary>
			/// Resolves the numeric id through GetFrom. nameof passes the property name
			/// "DamageType" along with the id.
			/// </summary>
			public DamageTypes DamageType
			{
				get
				{
					return GetFrom(Storage.DamageTypes, _DamageType, nameof(DamageType));
				}
			}

			/// <summary>
			/// Matches the class letter against WeaponsClass.Letter and returns null when no letter
			/// matches. Armor, Companion, HelicopterMod and ItemBattle use the same scan.
			/// </summary>
			public WeaponsClass Class
			{
				get
				{
					foreach (var _ in Storage.WeaponsClass)
						if (_.Value.Letter == this._Class)
							return _.Value;
					return null;
				}
			}
			
			/// <summary>
			/// Builds one PerkStruct per array element, in order. Each element is cast to a
			/// dictionary with "as" before it is handed to the constructor.
			/// </summary>
			List<PerkStruct> InitArrayPerks(Storage storage, List<object> data)
			{
				List<PerkStruct> _ = new List<PerkStruct>();
				foreach (object v in data)
					_.Add(new PerkStruct(storage, v as Dictionary<string, object>));
				return _;
			}
			
			List<WeaponBonus> InitArrayBonuses(Storage storage, List<object> data)
			{
				List<WeaponBonus> _ = new List<WeaponBonus>();
				foreach (object v in data)
					_.Add(new WeaponBonus(storage, v as Dictionary<string, object>));
				return _;
			}
		}
		
		/// <summary>
		/// Carries no fields of its own. CreateItemType returns it for the "weaponPerk" choice, and
		/// PieceItem returns it for "pieceCitadel".
		/// </summary>
		public class ItemDummy : ContentEntity
		{
			public Storage Storage;
			
			public ItemDummy(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				GetValues _ = new GetValues(null, data);
			}
		}
		
		/// <summary>
		/// The "helicopterMod" variant of Type. Its only data is a class letter, which Item.Class()
		/// reaches through TypeAsHelicopterMod.
		/// </summary>
		public class HelicopterMod : ContentEntity
		{
			public Storage Storage;
			readonly string _Class;
			
			public HelicopterMod(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				_.Get(out this._Class, "class", "");
			}

			public WeaponsClass Class
			{
				get
				{
					foreach (var _ in Storage.WeaponsClass)
						if (_.Value.Letter == this._Class)
							return _.Value;
					return null;
				}
			}
		}
		
		/// <summary>
		/// The "armor" variant of Type. It holds a class letter, a list of abilities and two prefab
		/// names.
		/// </summary>
		public class Armor : ContentEntity
		{
			public class ArmorAbilityStruct : ContentEntity
			{
				public Storage Storage;
				public readonly int Level;
				public readonly int Group;
				
				public ArmorAbilityStruct(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out Level, "level", 0);
					_.Get(out Group, "group", 0);
				}
			}
			public Storage Storage;
			readonly string _Class;
			public List<ArmorAbilityStruct> Abilities;
			public readonly string ArmorPrefab;
			public readonly int SpecialAbility;
			public readonly string BaseArmorPrefab;
			
			public Armor(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				_.Get(out this._Class, "class", "");
				Abilities = InitArrayAbilities(storage, data.GetList<object>("abilities"));
				// "\\n" in C# is a backslash followed by n. Every string field read this way has
				// that two-character escape turned into a real newline.
				ArmorPrefab = _.GetString("armorPrefab", "").Replace("\\n", "\n");
				_.Get(out SpecialAbility, "specialAbility", 0);
				BaseArmorPrefab = _.GetString("baseArmorPrefab", "").Replace("\\n", "\n");
			}

			public WeaponsClass Class
			{
				get
				{
					foreach (var _ in Storage.WeaponsClass)
						if (_.Value.Letter == this._Class)
							return _.Value;
					return null;
				}
			}
			
			List<ArmorAbilityStruct> InitArrayAbilities(Storage storage, List<object> data)
			{
				List<ArmorAbilityStruct> _ = new List<ArmorAbilityStruct>();
				foreach (object v in data)
					_.Add(new ArmorAbilityStruct(storage, v as Dictionary<string, object>));
				return _;
			}

			/// <summary>
			/// Falls back to ArmorPrefab when BaseArmorPrefab is empty. For example, base "" with
			/// armor "A" gives "A", and base "B" gives "B".
			/// </summary>
			public string GetBaseArmorPrefab()
			{
				return Utils.IsNonEmpty(BaseArmorPrefab) ? BaseArmorPrefab : ArmorPrefab;
			}
		}
		
		public class ArmorAbility : ContentEntity
		{
			public Storage Storage;
			public readonly int Group;
			
			public ArmorAbility(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				_.Get(out Group, "group", 0);
			}
		}
		
		/// <summary>
		/// The "companion" variant of Type. It holds class, damage type and bot references plus an
		/// optional ability, which is chosen by the "choice" key inside "abilityTypes".
		/// </summary>
		public class Companion : ContentEntity
		{
			public Storage Storage;
			readonly string _Class;
			readonly int _DamageType;
			readonly string _Bot;
			public readonly int Leadership;
			public readonly float DpsMultiplier;
			public readonly float AbilityCooldown;
			public readonly float IconXOffset;
			public readonly float IconYOffset;
			/// <summary>
			/// These three fields are not readonly, because CreateAbilityTypes assigns them while
			/// the constructor runs.
			/// </summary>
			public AbilityTypesE AbilityTypesType;
			public string AbilityChoice;
			public object AbilityTypes;
			
			public Companion(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				_.Get(out this._Class, "class", "");
				_.Get(out this._DamageType, "damageType", 0);
				_.Get(out this._Bot, "bot", "");
				_.Get(out Leadership, "leadership", 0);
				_.Get(out DpsMultiplier, "dpsMultiplier", 0);
				_.Get(out AbilityCooldown, "abilityCooldown", 0);
				_.Get(out IconXOffset, "iconXOffset", 0);
				_.Get(out IconYOffset, "iconYOffset", 0);
				// Runs last in the constructor. It sets AbilityChoice and AbilityTypesType as side
				// effects and returns the matching ability object.
				AbilityTypes = CreateAbilityTypes(storage, GetHash(data, "abilityTypes"));
			}

			public enum AbilityTypesE
			{
				None,
				Shots,
				Grenades,
				Effect,
			}

			/// <summary>
			/// The "choice" key picks the ability kind; without it, or with an unknown one, the
			/// companion has no ability and AbilityTypesType stays None.
			/// </summary>
			object CreateAbilityTypes(Storage storage, Dictionary<string, object> data)
			{
				if (!data.ContainsKey("choice"))
				{
					return null;
				}
				// The "choice" value is cast to string, so a non-string value throws
				// InvalidCastException. AbilityChoice is recorded before the branch, so an
				// unrecognised choice still shows up there even though AbilityTypes ends up null.
				string abilityChoice = (string)data["choice"];
				AbilityChoice = abilityChoice;
				if (abilityChoice == "shots")
				{
					AbilityTypesType = AbilityTypesE.Shots;
					return new AbilityTypesShots(storage, data);
				}
				else if (abilityChoice == "grenades")
				{
					AbilityTypesType = AbilityTypesE.Grenades;
					return new AbilityTypesGrenades(storage, data);
				}
				else if (abilityChoice == "effect")
				{
					AbilityTypesType = AbilityTypesE.Effect;
					return new AbilityTypesEffect(storage, data);
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// Each accessor returns null when AbilityTypes holds another kind or no ability at
			/// all.
			/// </summary>
			public virtual AbilityTypesShots AbilityTypeAsShots() { return AbilityTypes as AbilityTypesShots; }
			public virtual AbilityTypesGrenades AbilityTypeAsGrenades() { return AbilityTypes as AbilityTypesGrenades; }
			public virtual AbilityTypesEffect AbilityTypeAsEffect() { return AbilityTypes as AbilityTypesEffect; }

			/// <summary>
			/// A volley of Count bullets, ShotsInterval seconds apart.
			/// </summary>
			public class AbilityTypesShots : ContentEntity
			{
				public Storage Storage;
				public readonly int Count;
				public readonly float ShotsInterval;
				public readonly float ExitTime;
				public readonly string Prefab;
				readonly int _DamageType;

				/// <summary>
				/// Reads the volley settings from the same hash that carries "choice".
				/// </summary>
				public AbilityTypesShots(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out Count, "count", 0);
					_.Get(out ShotsInterval, "shotsInterval", 0);
					_.Get(out ExitTime, "exitTime", 0);
					Prefab = _.GetString("prefab", "").Replace("\\n", "\n");
					_.Get(out _DamageType, "damageType", 0);
				}

				public DamageTypes DamageType
				{
					get
					{
						// Resolves the volley's own damage type id, which is separate from the
						// companion's _DamageType.
						return GetFrom(Storage.DamageTypes, _DamageType, nameof(DamageType));
					}
				}
			}

			/// <summary>
			/// One grenade thrown at the target, scattered by up to Scattering.
			/// </summary>
			public class AbilityTypesGrenades : ContentEntity
			{
				public Storage Storage;
				public readonly GrenadeTypes DamageType;
				public readonly int Damage;
				public readonly float Height;
				public readonly float Radius;
				public readonly float Scattering;
				public readonly float GrenadeTimer;
				public readonly float GrenadeFlyTime;
				public readonly float DamageDuration;
				public readonly float DamagePeriod;
				public readonly float ExitTime;
				public readonly string Prefab;

				public AbilityTypesGrenades(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					// The grenade kind is created from the "damageType" string, with "" passed
					// when the key is missing. ItemBattlePropertiesGrenade instead indexes the key
					// directly.
					DamageType = GrenadeTypesConstructor.Create(_.GetString("damageType", ""));
					_.Get(out Damage, "damage", 0);
					_.Get(out Height, "height", 0);
					_.Get(out Radius, "radius", 0);
					_.Get(out Scattering, "scattering", 0);
					_.Get(out GrenadeTimer, "grenadeTimer", 0);
					_.Get(out GrenadeFlyTime, "grenadeFlyTime", 0);
					_.Get(out DamageDuration, "damageDuration", 0);
					_.Get(out DamagePeriod, "damagePeriod", 0);
					_.Get(out ExitTime, "exitTime", 0);
					Prefab = _.GetString("prefab", "").Replace("\\n", "\n");
				}
			}

			/// <summary>
			/// A timed buff of the companion: fire rate and damage multipliers and one blackboard
			/// parameter set to ParameterValue.
			/// </summary>
			public class AbilityTypesEffect : ContentEntity
			{
				public Storage Storage;
				public readonly float Duration;
				public readonly float FireRateMult;
				public readonly float DamageMult;
				public readonly string ParameterName;
				public readonly float ParameterValue;

				/// <summary>
				/// Reads the buff from the same hash that carries "choice". A missing multiplier is
				/// read as 0.
				/// </summary>
				public AbilityTypesEffect(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out Duration, "duration", 0);
					_.Get(out FireRateMult, "fireRateMult", 0);
					_.Get(out DamageMult, "damageMult", 0);
					ParameterName = _.GetString("parameterName", "");
					_.Get(out ParameterValue, "parameterValue", 0);
				}
			}
			
			public WeaponsClass Class
			{
				get
				{
					foreach (var _ in Storage.WeaponsClass)
						if (_.Value.Letter == this._Class)
							return _.Value;
					return null;
				}
			}
			
			/// <summary>
			/// Resolves the companion's own damage type id through GetFrom.
			/// </summary>
			public DamageTypes DamageType
			{
				get
				{
                    return GetFrom(Storage.DamageTypes, _DamageType, nameof(DamageType));
				}
			}

			/// <summary>
			/// Matches _Bot against Bot.Name across Storage.Bots and returns null when no name
			/// matches.
			/// </summary>
			public Bot Bot
			{
				get
				{
					foreach (var _ in Storage.Bots)
						if (_.Value.Name == this._Bot)
							return _.Value;
					return null;
				}
			}
		}
		
		public class Helicopter : ContentEntity
		{
			public Storage Storage;
			public readonly int Capacity;
			public readonly float Distance;
			public readonly float Speed;
			public readonly int Attack;
			
			public Helicopter(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				_.Get(out Capacity, "capacity", 0);
				_.Get(out Distance, "distance", 0);
				_.Get(out Speed, "speed", 0);
				_.Get(out Attack, "attack", 0);
			}
		}
		
		public class Kit : ContentEntity
		{
			/// <summary>
			/// One entry of a kit: an item id and how many of that item the kit holds.
			/// </summary>
			public class KitItem : ContentEntity
			{
				public Storage Storage;
				readonly int _Item;
				public readonly int Count;
				
				public KitItem(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out this._Item, "item", 0);
					_.Get(out Count, "count", 0);
				}
				public Item Item
				{
					get
					{
						// Looks up the stored item id in Storage.Items through GetFrom.
						return GetFrom(Storage.Items, _Item, nameof(Item));
					}
				}
			}
			public Storage Storage;
			public List<KitItem> Items;
			
			/// <summary>
			/// A kit holds only its list of items, built from the "items" array in order.
			/// </summary>
			public Kit(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				Items = InitArrayItems(storage, data.GetList<object>("items"));
			}
			
			List<KitItem> InitArrayItems(Storage storage, List<object> data)
			{
				List<KitItem> _ = new List<KitItem>();
				foreach (object v in data)
					_.Add(new KitItem(storage, v as Dictionary<string, object>));
				return _;
			}
		}
		
		/// <summary>
		/// The "battle" variant of Type. Its "properties" hash picks grenade, first aid kit,
		/// grenade launcher or stasis through its "choice" key.
		/// </summary>
		public class ItemBattle : ContentEntity
		{
			public enum ItemBattlePropertiesE
			{
				Grenade,
				FirstAidKit,
				GrenadeLauncher,
				Stasis,
			}
			/// <summary>
			/// Has the same members as ItemWeapon.OwnerTypeE, but it is a separate type, so values
			/// of the two enums do not convert into each other.
			/// </summary>
			public enum OwnerTypeE
			{
				None,
				playerWeapon,
				botWeapon,
			}
			/// <summary>
			/// Grenade data. The explicit IGreandeAimingProperties members hand its own Height,
			/// Radius and CriticalRadius to aiming code.
			/// </summary>
			public class ItemBattlePropertiesGrenade : ContentEntity, IGreandeAimingProperties
			{
				public Storage Storage;
				public readonly GrenadeTypes DamageType;
				public readonly int Damage;
				public readonly int DamageLong;
				public readonly float Height;
				public readonly float Radius;
				public readonly float CriticalRadius;
				public readonly float CriticalMultiplier;
				public readonly float EnemyTimer;
				public readonly float DamageDuration;
				public readonly float DamagePeriod;
				public readonly string ExplosionEffect;
				
				public ItemBattlePropertiesGrenade(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					// Indexes "damageType" directly, so the key must be present. A missing key
					// throws KeyNotFoundException, and a non-string value throws
					// InvalidCastException.
					DamageType = GrenadeTypesConstructor.Create((string)data["damageType"]);
					_.Get(out Damage, "damage", 0);
					_.Get(out DamageLong, "damageLong", 0);
					_.Get(out Height, "height", 0);
					_.Get(out Radius, "radius", 0);
					_.Get(out CriticalRadius, "criticalRadius", 0);
					_.Get(out CriticalMultiplier, "criticalMultiplier", 0);
					_.Get(out EnemyTimer, "enemyTimer", 0);
					_.Get(out DamageDuration, "damageDuration", 0);
					_.Get(out DamagePeriod, "damagePeriod", 0);
					ExplosionEffect = _.GetString("explosionEffect", "").Replace("\\n", "\n");
				}

				float IGreandeAimingProperties.Height { get { return Height; } }
				float IGreandeAimingProperties.Radius { get { return Radius; } }
				float IGreandeAimingProperties.CriticalRadius { get { return CriticalRadius; } }
			}
			
			public class ItemBattlePropertiesFirstAidKit : ContentEntity, IComparable, IComparable<ItemBattlePropertiesFirstAidKit>
			{
				public Storage Storage;
				public readonly int RestoreHealth;
				
				public ItemBattlePropertiesFirstAidKit(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out RestoreHealth, "restoreHealth", 0);
				}
				
				/// <summary>
				/// Returns 0 only for the very same instance and 1 for anything else, null
				/// included. The result therefore says only whether two references are the same and
				/// gives no order by value.
				/// </summary>
				public int CompareTo(ItemBattlePropertiesFirstAidKit other)
				{
					return ReferenceEquals(this, other) ? 0 : 1;
				}

				public int CompareTo(object obj)
				{
					 return CompareTo(obj as ItemBattlePropertiesFirstAidKit);
				}
			}
			
			public class ItemBattlePropertiesLauncher : ContentEntity, IGreandeAimingProperties
			{
				public Storage Storage;
				public readonly int Damage;
				public readonly float Height;
				public readonly float Radius;
				public readonly int MissileCount;
				public readonly float CriticalRadius;
				public readonly float CriticalMultiplier;
				public readonly float AimingTime;
				public readonly string ExplosionEffect;
				
				public ItemBattlePropertiesLauncher(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out Damage, "damage", 0);
					_.Get(out Height, "height", 0);
					_.Get(out Radius, "radius", 0);
					_.Get(out MissileCount, "missileCount", 0);
					_.Get(out CriticalRadius, "criticalRadius", 0);
					_.Get(out CriticalMultiplier, "criticalMultiplier", 0);
					_.Get(out AimingTime, "aimingTime", 0);
					ExplosionEffect = _.GetString("explosionEffect", "").Replace("\\n", "\n");
				}

				/// <summary>
				/// For aiming, both Height and Radius come from
				/// WeaponSettings.LauncherCaptureRadius in the storage returned by
				/// Storage.GetStorage(). The launcher's own Height and Radius fields are not used
				/// here.
				/// </summary>
				float IGreandeAimingProperties.Height { get { return Storage.GetStorage().WeaponSettings.LauncherCaptureRadius; } }
				float IGreandeAimingProperties.Radius { get { return Storage.GetStorage().WeaponSettings.LauncherCaptureRadius; } }
				float IGreandeAimingProperties.CriticalRadius { get { return 0f; } }
			}
			
			public class ItemBattlePropertiesStasis : ContentEntity, IGreandeAimingProperties
			{
				public Storage Storage;
				public readonly float Radius;
				public readonly float Duration;
				public readonly string ExplosionEffect;
				
				public ItemBattlePropertiesStasis(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out Radius, "radius", 0);
					_.Get(out Duration, "duration", 0);
					ExplosionEffect = _.GetString("explosionEffect", "").Replace("\\n", "\n");
				}

				/// <summary>
				/// Aiming uses the stasis Radius for both height and radius and reports no critical
				/// zone.
				/// </summary>
				float IGreandeAimingProperties.Height { get { return Radius; } }
				float IGreandeAimingProperties.Radius { get { return Radius; } }
				float IGreandeAimingProperties.CriticalRadius { get { return 0f; } }
			}

			public Storage Storage;
			/// <summary>
			/// Choice, ItemBattlePropertiesType and Properties are assigned by
			/// CreateItemBattleProperties, which runs in the constructor.
			/// </summary>
			public ItemBattlePropertiesE	ItemBattlePropertiesType;		public string Choice;	public object Properties;
			public readonly OwnerTypeE Owner;
			readonly string _Class;
			
			public ItemBattle(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				// Properties is built before Owner and _Class are read. The builder only touches
				// the "properties" hash, so this order does not affect the other fields.
				Properties = CreateItemBattleProperties(storage, GetHash(data, "properties"));
				Owner = data.ParseEnum<OwnerTypeE>("owner", OwnerTypeE.None);
				_.Get(out this._Class, "class", "");
			}
			
			public WeaponsClass Class
			{
				get
				{
					foreach (var _ in Storage.WeaponsClass)
						if (_.Value.Letter == this._Class)
							return _.Value;
					return null;
				}
			}
			
			/// <summary>
			/// Without "choice", or with an unknown one, the method returns null and leaves
			/// ItemBattlePropertiesType at its zero value, Grenade. Properties is then null, which
			/// is why IsBattleItem tests Properties rather than the enum.
			/// </summary>
			object CreateItemBattleProperties(Storage storage, Dictionary<string, object> data)
			{
				if (!data.ContainsKey("choice"))
				{
					return null;
				}
				string propertiesChoice = (string)data["choice"];
				Choice=propertiesChoice;
				if (propertiesChoice == "grenade")
				{
					ItemBattlePropertiesType = ItemBattlePropertiesE.Grenade;
					return new ItemBattlePropertiesGrenade(storage, data);
				}
				else if (propertiesChoice == "firstAidKit")
				{
					ItemBattlePropertiesType = ItemBattlePropertiesE.FirstAidKit;
					return new ItemBattlePropertiesFirstAidKit(storage, data);
				}
				else if (propertiesChoice == "grenadeLauncher")
				{
					ItemBattlePropertiesType = ItemBattlePropertiesE.GrenadeLauncher;
					return new ItemBattlePropertiesLauncher(storage, data);
				}
				else if (propertiesChoice == "stasis")
				{
					ItemBattlePropertiesType = ItemBattlePropertiesE.Stasis;
					return new ItemBattlePropertiesStasis(storage, data);
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// These predicates compare the enum only. The PropertiesAs accessors below test the
			/// actual object and return null on a mismatch.
			/// </summary>
			public virtual bool PropertiesIsGrenade() { return ItemBattlePropertiesType == ItemBattlePropertiesE.Grenade; }
			public virtual bool PropertiesIsFirstAidKit() { return ItemBattlePropertiesType == ItemBattlePropertiesE.FirstAidKit; }
			public virtual bool PropertiesIsGrenadeLauncher() { return ItemBattlePropertiesType == ItemBattlePropertiesE.GrenadeLauncher; }
			public virtual bool PropertiesIsStasis() { return ItemBattlePropertiesType == ItemBattlePropertiesE.Stasis; }
			public virtual ItemBattlePropertiesGrenade PropertiesAsGrenade() { return Properties as ItemBattlePropertiesGrenade; }
			public virtual ItemBattlePropertiesFirstAidKit PropertiesAsFirstAidKit() { return Properties as ItemBattlePropertiesFirstAidKit; }
			public virtual ItemBattlePropertiesLauncher PropertiesAsGrenadeLauncher() { return Properties as ItemBattlePropertiesLauncher; }
			public virtual ItemBattlePropertiesStasis PropertiesAsStasis() { return Properties as ItemBattlePropertiesStasis; }
		}
		
		public class Psi : ContentEntity
		{
			/// <summary>
			/// Psi ball. For aiming, its explosion radius becomes the radius and twice that becomes
			/// the height.
			/// </summary>
			public class PsiPropertiesBall : ContentEntity, IGreandeAimingProperties
			{
				public Storage Storage;
				public readonly int Damage;
				public readonly float BallRadius;
				public readonly float ExplosionRadius;
				public readonly float Speed;
				
				public PsiPropertiesBall(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out Damage, "damage", 0);
					_.Get(out BallRadius, "ballRadius", 0);
					_.Get(out ExplosionRadius, "explosionRadius", 0);
					_.Get(out Speed, "speed", 0);
				}

				/// <summary>
				/// Example: an ExplosionRadius of 3 gives an aiming Height of 6 and a Radius of 3,
				/// with CriticalRadius always 0.
				/// </summary>
				float IGreandeAimingProperties.Height { get { return ExplosionRadius * 2; } }
				float IGreandeAimingProperties.Radius { get { return ExplosionRadius; } }
				float IGreandeAimingProperties.CriticalRadius { get { return 0f; } }
			}

			public class PsiPropertiesWhirlpool : ContentEntity, IGreandeAimingProperties
			{
				public Storage Storage;
				public readonly TimeSpan Duration;
				public readonly float Radius;
				public readonly float Dps;
				
				public PsiPropertiesWhirlpool(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					// JsonGetIntAlways reads whole seconds, so a "duration" of 90 becomes a
					// TimeSpan of 1 minute 30 seconds.
					Duration = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("duration", data, 0));
					_.Get(out Radius, "radius", 0);
					_.Get(out Dps, "dps", 0);
				}

				float IGreandeAimingProperties.Height { get { return Radius; } }
				float IGreandeAimingProperties.Radius { get { return Radius; } }
				float IGreandeAimingProperties.CriticalRadius { get { return 0f; } }
			}

			/// <summary>
			/// The ray has the same fields as the whirlpool but does not implement
			/// IGreandeAimingProperties, so it offers nothing to the aiming code.
			/// </summary>
			public class PsiPropertiesRay : ContentEntity
			{
				public Storage Storage;
				public readonly TimeSpan Duration;
				public readonly float Radius;
				public readonly float Dps;
				
				public PsiPropertiesRay(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					Duration = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("duration", data, 0));
					_.Get(out Radius, "radius", 0);
					_.Get(out Dps, "dps", 0);
				}
			}
			
			public enum PsiPropertiesE
			{
				Ball,
				Whirlpool,
				Ray,
			}
			public Storage Storage;
			/// <summary>
			/// Assigned by CreatePsiProperties. PsiPropertiesType stays at its zero value, Ball,
			/// when no choice matches, while Properties stays null.
			/// </summary>
			public PsiPropertiesE PsiPropertiesType;                                         public string Choice;     public object Properties;
			
			public Psi(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				Properties = CreatePsiProperties(storage, GetHash(data, "properties"));
			}
			
			object CreatePsiProperties(Storage storage, Dictionary<string, object> data)
			{
				if (!data.ContainsKey("choice"))
				{
					return null;
				}
				// A non-string "choice" throws InvalidCastException. Choice is stored before the
				// branch, so an unknown value is still recorded.
				string propertiesChoice = (string)data["choice"];
				Choice=propertiesChoice;
				if (propertiesChoice == "ball")
				{
					PsiPropertiesType = PsiPropertiesE.Ball;
					return new PsiPropertiesBall(storage, data);
				}
				else if (propertiesChoice == "whirlpool")
				{
					PsiPropertiesType = PsiPropertiesE.Whirlpool;
					return new PsiPropertiesWhirlpool(storage, data);
				}
				else if (propertiesChoice == "ray")
				{
					PsiPropertiesType = PsiPropertiesE.Ray;
					return new PsiPropertiesRay(storage, data);
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// These predicates read the enum, which reports Ball when Properties is null. The
			/// PropertiesAs accessors check the object itself.
			/// </summary>
			public virtual bool PropertiesIsBall() { return PsiPropertiesType == PsiPropertiesE.Ball; }
			public virtual bool PropertiesIsWhirlpool() { return PsiPropertiesType == PsiPropertiesE.Whirlpool; }
			public virtual bool PropertiesIsRay() { return PsiPropertiesType == PsiPropertiesE.Ray; }
			public virtual PsiPropertiesBall PropertiesAsBall() { return Properties as PsiPropertiesBall; }
			public virtual PsiPropertiesWhirlpool PropertiesAsWhirlpool() { return Properties as PsiPropertiesWhirlpool; }
			public virtual PsiPropertiesRay PropertiesAsRay() { return Properties as PsiPropertiesRay; }
		}
		
		/// <summary>
		/// The "usable" variant of Type. It holds only a bonus id, which is resolved through
		/// Storage.Bonuses.
		/// </summary>
		public class ItemUsable : ContentEntity
		{
			public Storage Storage;
			readonly int _Bonus;
			
			public ItemUsable(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				_.Get(out this._Bonus, "bonus", 0);
			}
			
			public Bonuses Bonus
			{
				get
				{
					return GetFrom(Storage.Bonuses, _Bonus, nameof(Bonus));
				}
			}
		}
		
		public class ItemBotWeapon : ContentEntity
		{
			public Storage Storage;
			/// <summary>
			/// Weapon stats come from the nested "properties" hash, and the projectile count comes
			/// from "projectiles".
			/// </summary>
			public readonly WeaponProperties Properties;
			public readonly int Projectiles;
			
			public ItemBotWeapon(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				Properties = new WeaponProperties(Storage, GetHash(data, "properties"));
				_.Get(out Projectiles, "projectiles", 0);
			}
		}
		
		/// <summary>
		/// Quest items carry no extra fields. The GetValues instance is created but never read.
		/// </summary>
		public class QuestItems : ContentEntity
		{
			public Storage Storage;
			
			public QuestItems(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
			}
		}
		
		public class ScientificItem : ContentEntity
		{
			public Storage Storage;
			/// <summary>
			/// Raw faction id, resolved through Storage.Fractions by the Faction property.
			/// </summary>
			readonly int _Faction;
			public readonly int ProgressValue;
			
			public ScientificItem(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				_.Get(out _Faction, "faction", 0);
				_.Get(out ProgressValue, "progressValue", 0);
			}
			public Fractions Faction
			{
				get
				{
					return GetFrom(Storage.Fractions, _Faction, nameof(Faction));
				}
			}
		}

		/// <summary>
		/// A piece of a recipe; the "buttonTarget" choice tells where more pieces are obtained.
		/// </summary>
		public class PieceItem : ContentEntity
		{
			public enum PieceButtonTargetsE
			{
				None,
				PieceCitadel,
				PieceBox,
			}

			public Storage Storage;
			public PieceButtonTargetsE PieceButtonTargetsType;
			public object ButtonTarget;

			/// <summary>
			/// Unlike the other variants, this constructor reads no plain keys. Its only data is
			/// the "buttonTarget" hash.
			/// </summary>
			public PieceItem(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				ButtonTarget = CreateButtonTarget(storage, GetHash(data, "buttonTarget"));
			}

			object CreateButtonTarget(Storage storage, Dictionary<string, object> data)
			{
				if (!data.ContainsKey("choice"))
				{
					return null;
				}
				// No Choice field is stored here. PieceButtonTargetsType stays None for a missing
				// or unknown choice, and ButtonTarget is then null.
				string targetChoice = (string)data["choice"];
				if (targetChoice == "pieceCitadel")
				{
					PieceButtonTargetsType = PieceButtonTargetsE.PieceCitadel;
					// The citadel target carries no data, so an ItemDummy fills the slot.
					return new ItemDummy(storage, data);
				}
				else if (targetChoice == "pieceBox")
				{
					PieceButtonTargetsType = PieceButtonTargetsE.PieceBox;
					return new PieceBox(storage, data);
				}
				return null;
			}

			/// <summary>
			/// Only the box target has a typed accessor. A citadel target is detected through
			/// PieceButtonTargetsType.
			/// </summary>
			public virtual PieceBox ButtonTargetAsPieceBox() { return ButtonTarget as PieceBox; }

			public class PieceBox : ContentEntity
			{
				public Storage Storage;
				readonly int _Box;

				public PieceBox(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out _Box, "box", 0);
				}

				public Chests Box
				{
					get
					{
						// Resolves the chest id through Storage.Chests.
						return GetFrom(Storage.Chests, _Box, nameof(Box));
					}
				}
			}
		}

		public Storage Storage;
		public readonly int Id;
		public readonly string Title;
		public readonly string FirstName;
		public readonly string SecondName;
		public readonly string Picture;
		public readonly string DialogPicture;
		public readonly string UiPrefab;
		public readonly string Prefab;
		public readonly string Description;
		/// <summary>
		/// ItemTypeType, Choice and Type are assigned by CreateItemType while the constructor runs,
		/// so they are not readonly.
		/// </summary>
		public Item.ItemTypeE ItemTypeType;
		public string Choice;
		public object Type;
		public List<Item.SkillsSkill> Skills;
		/// <summary>
		/// _Ability and _BankItem are raw ids. The Ability and BankItem properties resolve them
		/// through GetFrom.
		/// </summary>
		readonly int _Ability;
		public readonly bool Infinite;
		public readonly TimeSpan ProduceTime;
		public List<Money> ProducePrice;
		public List<RestrictionType> ProduceRestrictions;
		public List<Money> BuyPrice;
		public List<RestrictionType> BuyRestrictions;
		readonly int _BankItem;
		public readonly float DpsMin;
		public readonly float DpsMax;
		public readonly string NewItemDescription;
		public readonly bool ShouldHideOnRewardScreen;
		public readonly bool PassToBattle;
		public readonly int Order;

		/// <summary>
		/// PlayerPrefs keys. The two formats take the item Id, so item 42 uses
		/// "VisitedProductionItem42" and "ViewedProductionItem42". FAVORITE_ITEMS_KEY holds one
		/// comma-separated list shared by all items.
		/// </summary>
		public const string FAVORITE_ITEMS_KEY = "FavoriteItemIds";
		public const string VISITED_PRODUCTION_ITEM = "VisitedProductionItem{0}";
		public const string VIEWED_ITEM_KEY = "ViewedProductionItem{0}";
		/// <summary>
		/// Event names published on CommandsStreams.Main by MarkAsVisited and MarkAsVieved. The
		/// upgrade event name is only declared here.
		/// </summary>
		public const string EVENT_ITEM_VISITED = "Item.EventItemVisited";
		public const string EVENT_ITEM_VIEWED = "Item.EventItemViewed";
		public const string EVENT_ITEM_UPGRADE = "Item.EventItemUpgrade";
		/// <summary>
		/// Skill code mapped to a value, filled from "commonSkills". CommonSkills resolves the
		/// codes on each enumeration.
		/// </summary>
		Dictionary<string, int> _CommonSkills = new Dictionary<string, int>();
		/// <summary>
		/// Filled from the "buyDiscount" hash, with keys converted by CastToInt and values by
		/// CastToFloat.
		/// </summary>
		public readonly Dictionary<int, float> BuyDiscount = new Dictionary<int, float>();

		public Item(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			var _ = new GetValues(null, data);
			_.Get(out Id, "id", 0);
			Title = _.GetString("title", "").Replace("\\n", "\n");
			FirstName = _.GetString("firstName", "").Replace("\\n", "\n");
			SecondName = _.GetString("secondName", "").Replace("\\n", "\n");
			Picture = _.GetString("picture", "").Replace("\\n", "\n");
			DialogPicture = _.GetString("dialogPicture", "").Replace("\\n", "\n");
			UiPrefab = _.GetString("uiPrefab", "").Replace("\\n", "\n");
			Prefab = _.GetString("prefab", "").Replace("\\n", "\n");
			Description = _.GetString("description", "").Replace("\\n", "\n");
			// CreateItemType also sets ItemTypeType and Choice, so those fields are ready once
			// this line returns.
			Type = CreateItemType(storage, GetHash(data, "type"));
			Skills = InitArraySkills(storage, data.GetList<object>("skills"));
			// Dictionary.Add throws ArgumentException if two source keys convert to the same
			// string.
			foreach (var _commonSkill in GetHash(data, "commonSkills"))
				_CommonSkills.Add(_commonSkill.Key.CastToString(), _commonSkill.Value.CastToInt());
			_.Get(out _Ability, "ability", 0);
			_.Get(out Infinite, "infinite", false);
			// Whole seconds from "produceTime". For example, 3600 gives one hour.
			ProduceTime = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("produceTime", data, 0));
			ProducePrice = InitArrayProducePrice(storage, data.GetList<object>("producePrice"));
			ProduceRestrictions = InitArrayProduceRestrictions(storage, data.GetList<object>("produceRestrictions"));
			BuyPrice = InitArrayBuyPrice(storage, data.GetList<object>("buyPrice"));
			foreach (var _buyDiscount in GetHash(data, "buyDiscount"))
				BuyDiscount.Add(_buyDiscount.Key.CastToInt(), _buyDiscount.Value.CastToFloat());
			BuyRestrictions = InitArrayBuyRestrictions(storage, data.GetList<object>("buyRestrictions"));
			_.Get(out _BankItem, "bankItem", 0);
			_.Get(out DpsMin, "dpsMin", 0);
			_.Get(out DpsMax, "dpsMax", 0);
			NewItemDescription = _.GetString("newItemDescription", "").Replace("\\n", "\n");
			_.Get(out ShouldHideOnRewardScreen, "shouldHideOnRewardScreen", false);
			_.Get(out PassToBattle, "passToBattle", false);
			_.Get(out Order, "order", 0);
		}

		/// <summary>
		/// One upgradable skill of an item. It holds the base value, the cap, the maximum level,
		/// the per-currency price rules and the upgrade ranges.
		/// </summary>
		public class SkillsSkill : ContentEntity
		{
			public class PricePrice : ContentEntity, IComparable<PricePrice>
			{
				public Storage Storage;
				readonly int _MoneyType;
				public readonly int MoneyMin;
				public readonly int Step;
				
				public PricePrice(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out this._MoneyType, "moneyType", 0);
					_.Get(out MoneyMin, "moneyMin", 0);
					_.Get(out Step, "step", 0);
				}
				
				public MoneyType MoneyType
				{
					get
					{
						foreach (var _ in Storage.MoneyTypes)
							if (_.Value.Code == this._MoneyType)
								return _.Value;
						return null;
					}
				}
				
				/// <summary>
				/// Orders price rules by their resolved MoneyType, so that lookup runs for both
				/// sides on every comparison.
				/// </summary>
				public int CompareTo(PricePrice other)
				{
					return MoneyType.CompareTo(other.MoneyType);
				}
			}

			public class UpgradesUpgrades : ContentEntity
			{
				public Storage Storage;
				readonly string _Skill;
				public readonly float Min;
				public readonly float Max;
				
				public UpgradesUpgrades(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					var _ = new GetValues(null, data);
					_.Get(out this._Skill, "skill", "");
					_.Get(out Min, "min", 0);
					_.Get(out Max, "max", 0);
				}
				
				public Skill Skill
				{
					get
					{
						foreach (var _ in Storage.Skills)
							if (_.Value.Code == this._Skill)
								return _.Value;
						return null;
					}
				}
			}
			public Storage Storage;
			readonly string _Skill;
			public readonly float Value;
			public readonly float ValueMax;
			public readonly int LevelMax;
			public List<PricePrice> Price;
			public List<UpgradesUpgrades> Upgrades;
			/// <summary>
			/// Filled lazily by GetCachedSkill.
			/// </summary>
			Skill _cachedSkill;

			public SkillsSkill(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				var _ = new GetValues(null, data);
				_.Get(out this._Skill, "skill", "");
				_.Get(out Value, "value", 0);
				_.Get(out ValueMax, "valueMax", 0);
				_.Get(out LevelMax, "levelMax", 0);
				Price = InitArrayPrice(storage, data.GetList<object>("price"));
				Upgrades = InitArrayUpgrades(storage, data.GetList<object>("upgrades"));
			}

			public Skill Skill
			{
				get
				{
					foreach (var _ in Storage.Skills)
						if (_.Value.Code == this._Skill)
							return _.Value;
					return null;
				}
			}
			
			List<PricePrice> InitArrayPrice(Storage storage, List<object> data)
			{
				List<PricePrice> _ = new List<PricePrice>();
				foreach (object v in data)
					_.Add(new PricePrice(storage, v as Dictionary<string, object>));
				return _;
			}
			
			List<UpgradesUpgrades> InitArrayUpgrades(Storage storage, List<object> data)
			{
				List<UpgradesUpgrades> _ = new List<UpgradesUpgrades>();
				foreach (object v in data)
					_.Add(new UpgradesUpgrades(storage, v as Dictionary<string, object>));
				return _;
			}

			/// <summary>
			/// Caches the first non-null result of the Skill scan. While Skill resolves to null,
			/// the scan runs again on each call.
			/// </summary>
			public Skill GetCachedSkill()
			{
				return _cachedSkill ?? (_cachedSkill = Skill);
			}

			/// <summary>
			/// Checks only the first price rule whose currency code AdminInfo flags as weapon
			/// experience. With no such rule the upgrade never waits on experience and the method
			/// returns true.
			/// </summary>
			public bool IsEnoughWeaponExpForUpgrade(UserInfo userInfo, WeaponInfo weapon)
			{
				var weaponExpMoney = Price.Find(priceInfo => AdminInfo.IsWeaponExpMoneyCode(priceInfo.MoneyType.Code));
				if (weaponExpMoney == null)
				{
					return true;
				}

				// The price depends on the weapon's current level in this skill. The currency code
				// is converted to a string for IsEnoughMoney.
				var weaponExpValue = weaponExpMoney.GetPriceForLevel(weapon.GetSkillLevel(Skill.Code));
				return userInfo.IsEnoughMoney(weaponExpMoney.MoneyType.Code.ToString(), weaponExpValue);
			}

			/// <summary>
			/// Every price rule must be affordable at the weapon's current level. An empty Price
			/// list returns true.
			/// </summary>
			public bool IsEnoughMoneyForUpgrade(UserInfo userInfo, WeaponInfo weapon)
			{
				foreach (var price in Price)
				{
					int moneyValue = price.GetPriceForLevel(weapon.GetSkillLevel(Skill.Code));
					if (!userInfo.IsEnoughMoney(price.MoneyType.Code.ToString(), moneyValue))
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Levels a multi-upgrade may add at once, capped by what remains to LevelMax. Example:
			/// max step 5, LevelMax 10, current level 8 gives 2.
			/// </summary>
			public int GetMultiUpgradeStep(int currentSkillLevel)
			{
				var storage = Storage.GetStorage();
				return Mathf.Min(storage.EconomicSettings.MaxStepSkillUpgrade, LevelMax - currentSkillLevel);
			}

			/// <summary>
			/// Reads the item's current level in this skill and prices the multi-upgrade from
			/// there.
			/// </summary>
			public UserInfo.MoneyCount GetMultiupgradePrice(IUpgradableItem item)
			{
				int currentSkillLevel = item.GetSkillLevel(Skill.Code);
				return GetMultiupgradePrice(currentSkillLevel);
			}

			public UserInfo.MoneyCount GetMultiupgradePrice(int currentSkillLevel)
			{
				var storage = Storage.GetStorage();
				// Last level (exclusive) of the batch. Example: current level 3, max step 5 and
				// LevelMax 6 give 6, so levels 3, 4 and 5 are priced.
				int upgradeStepTo = Mathf.Min(LevelMax, currentSkillLevel + storage.EconomicSettings.MaxStepSkillUpgrade);

				var list = new List<UserInfo.MoneyCount>();
				// Adds one MoneyCount per price rule for each level in the batch. When the current
				// level is already at LevelMax, the loop does not run and the final price is 0.
				for (int skillLevel = currentSkillLevel; skillLevel < upgradeStepTo; skillLevel++)
				{
					list.AddRange(UserInfo.MoneyCount.CreateFromServerMoneyCounts(Price, price => price.MoneyType.Code.ToString(), price => price.GetPriceForLevel(skillLevel)));
				}

				// Sums the counts per MoneyType. For example, 10 + 20 + 30 of the same currency
				// across three levels becomes a single entry of 60.
				var countToMoneyType = list
					.ToLookup(cost => cost.MoneyType, cost => cost.Count.CurrentValue)
					.ToDictionary(elem => elem.Key, elem => elem.Sum());

				// Converts each currency total to gems through MoneyType.GetCostInGems and adds
				// the results.
				float countToMoneyTypeInGems = countToMoneyType.Sum(elem => MoneyType.GetCostInGems(elem.Key, elem.Value));

				// MultiSkillUpgradeDiscount is a percentage. A value of 20 gives a factor of 0.8.
				float discount = 1 - storage.EconomicSettings.MultiSkillUpgradeDiscount / 100f;

				float priceWithDiscount = discount * countToMoneyTypeInGems;

				// Rounds up. For example, 126 gems times 0.8 is 100.8, which is charged as 101.
				return new UserInfo.MoneyCount(false, "2", Mathf.CeilToInt(priceWithDiscount));
			}
		}

		/// <summary>
		/// A lazy iterator. Skill codes are resolved against Storage.Skills each time it is
		/// enumerated, paired with the stored value.
		/// </summary>
		public IEnumerable<KeyValuePair<Skill, int>> CommonSkills
		{
			get
			{
				foreach (var item in _CommonSkills)
					yield return new KeyValuePair<Skill, int>(Utils.FirstOrDefaultValue(Storage.Skills, x => x.Code == item.Key), item.Value);
			}
		}
		
		public ItemAbility Ability
		{
			get { return GetFrom(Storage.ItemAbilitys, _Ability, nameof(Ability)); }
		}

		public BankItem BankItem
		{
			get
			{
				return GetFrom(Storage.BankItems, _BankItem, nameof(BankItem));
			}
		}

		/// <summary>
		/// Maps the "choice" string to one variant and records ItemTypeType and Choice along the
		/// way. With no "choice" key, the method returns null and leaves both fields untouched.
		/// </summary>
		object CreateItemType(Storage storage, Dictionary<string, object> data)
		{
			if (!data.ContainsKey("choice"))
			{
				return null;
			}
			// Casting "choice" to string throws InvalidCastException for a non-string value.
			string typeChoice = (string)data["choice"];
			Choice=typeChoice;
			if (typeChoice == "weapon")
			{				
				ItemTypeType = Item.ItemTypeE.Weapon;
				return new ItemWeapon(storage, data);
			}
			else if (typeChoice == "weaponPerk")
			{				
				ItemTypeType = Item.ItemTypeE.WeaponPerk;
				// Weapon perks carry no data of their own, so an ItemDummy holds the slot.
				return new Item.ItemDummy(storage, data);
			}
			else if (typeChoice == "armor")
			{				
				ItemTypeType = Item.ItemTypeE.Armor;
				return new Armor(storage, data);
			}
			else if (typeChoice == "armorAbility")
			{				
				ItemTypeType = Item.ItemTypeE.ArmorAbility;
				return new ArmorAbility(storage, data);
			}
			else if (typeChoice == "companion")
			{				
				ItemTypeType = Item.ItemTypeE.Companion;
				return new Companion(storage, data);
			}
			else if (typeChoice == "helicopter")
			{				
				ItemTypeType = Item.ItemTypeE.Helicopter;
				return new Helicopter(storage, data);
			}
			else if (typeChoice == "kit")
			{				
				ItemTypeType = Item.ItemTypeE.Kit;
				return new Kit(storage, data);
			}
			else if (typeChoice == "battle")
			{				
				ItemTypeType = Item.ItemTypeE.Battle;
				return new ItemBattle(storage, data);
			}
			else if (typeChoice == "psi")
			{				
				ItemTypeType = Item.ItemTypeE.Psi;
				return new Psi(storage, data);
			}
			else if (typeChoice == "usable")
			{				
				ItemTypeType = Item.ItemTypeE.Usable;
				return new ItemUsable(storage, data);
			}
			else if (typeChoice == "bot_weapon")
			{				
				ItemTypeType = Item.ItemTypeE.BotWeapon;
				return new ItemBotWeapon(storage, data);
			}
			else if (typeChoice == "questItem")
			{				
				ItemTypeType = Item.ItemTypeE.QuestItem;
				return new QuestItems(storage, data);
			}
			else if (typeChoice == "scientific")
			{				
				ItemTypeType = Item.ItemTypeE.Scientific;
				return new ScientificItem(storage, data);
			}
			else if (typeChoice == "piece")
			{
				ItemTypeType = Item.ItemTypeE.Piece;
				return new PieceItem(storage, data);
			}
			else if (typeChoice == "helicopterMod")
			{
				ItemTypeType = Item.ItemTypeE.HelicopterMod;
				return new HelicopterMod(storage, data);
			}
			// An unknown choice keeps Choice set but returns null and leaves ItemTypeType at its
			// zero value, Weapon.
			return null;
		}

		/// <summary>
		/// The TypeIs predicates compare ItemTypeType only. The Is methods further down test the
		/// object held in Type.
		/// </summary>
		public virtual bool TypeIsWeapon() { return ItemTypeType == Item.ItemTypeE.Weapon; }
		public virtual bool TypeIsWeaponPerk() { return ItemTypeType == Item.ItemTypeE.WeaponPerk; }
		public virtual bool TypeIsArmor() { return ItemTypeType == Item.ItemTypeE.Armor; }
		public virtual bool TypeIsArmorAbility() { return ItemTypeType == Item.ItemTypeE.ArmorAbility; }
		public virtual bool TypeIsCompanion() { return ItemTypeType == Item.ItemTypeE.Companion; }
		public virtual bool TypeIsHelicopter() { return ItemTypeType == Item.ItemTypeE.Helicopter; }
		public virtual bool TypeIsKit() { return ItemTypeType == Item.ItemTypeE.Kit; }
		public virtual bool TypeIsBattle() { return ItemTypeType == Item.ItemTypeE.Battle; }
		public virtual bool TypeIsPsi() { return ItemTypeType == Item.ItemTypeE.Psi; }
		public virtual bool TypeIsUsable() { return ItemTypeType == Item.ItemTypeE.Usable; }
		public virtual bool TypeIsBotWeapon() { return ItemTypeType == Item.ItemTypeE.BotWeapon; }
		public virtual bool TypeIsQuestItem() { return ItemTypeType == Item.ItemTypeE.QuestItem; }
		public virtual bool TypeIsScientific() { return ItemTypeType == Item.ItemTypeE.Scientific; }
		public virtual bool TypeIsPiece() { return ItemTypeType == Item.ItemTypeE.Piece; }
		public virtual bool TypeIsHelicopterMod() { return ItemTypeType == Item.ItemTypeE.HelicopterMod; }
		/// <summary>
		/// Each accessor returns null when Type holds another variant or nothing.
		/// </summary>
		public virtual ItemWeapon TypeAsWeapon() { return Type as ItemWeapon; }
		public virtual ItemDummy TypeAsWeaponPerk() { return Type as Item.ItemDummy; }
		public virtual Armor TypeAsArmor() { return Type as Armor; }
		public virtual ArmorAbility TypeAsArmorAbility() { return Type as ArmorAbility; }
		public virtual Companion TypeAsCompanion() { return Type as Companion; }
		public virtual Helicopter TypeAsHelicopter() { return Type as Helicopter; }
		public virtual Kit TypeAsKit() { return Type as Kit; }
		public virtual ItemBattle TypeAsBattle() { return Type as ItemBattle; }
		public virtual Psi TypeAsPsi() { return Type as Psi; }
		public virtual ItemUsable TypeAsUsable() { return Type as ItemUsable; }
		public virtual ItemBotWeapon TypeAsBotWeapon() { return Type as ItemBotWeapon; }
		public virtual QuestItems TypeAsQuestItem() { return Type as QuestItems; }
		public virtual ScientificItem TypeAsScientific() { return Type as ScientificItem; }
		public virtual PieceItem TypeAsPiece() { return Type as PieceItem; }
		public virtual HelicopterMod TypeAsHelicopterMod() { return Type as HelicopterMod; }

		/// <summary>
		/// Builds one SkillsSkill per array element, in order.
		/// </summary>
		List<SkillsSkill> InitArraySkills(Storage storage, List<object> data)
		{
			List<SkillsSkill> _ = new List<SkillsSkill>();
			foreach (object v in data)
				_.Add(new SkillsSkill(storage, v as Dictionary<string, object>));
			return _;
		}
		
		/// <summary>
		/// Produce and buy prices share this shape, and each list keeps its JSON order.
		/// </summary>
		List<Money> InitArrayProducePrice(Storage storage, List<object> data)
		{
			List<Money> _ = new List<Money>();
			foreach (object v in data)
				_.Add(new Money(storage, v as Dictionary<string, object>));
			return _;
		}
		
		List<RestrictionType> InitArrayProduceRestrictions(Storage storage, List<object> data)
		{
			List<RestrictionType> _ = new List<RestrictionType>();
			foreach (object v in data)
				_.Add(new RestrictionType(storage, v as Dictionary<string, object>));
			return _;
		}
		
		List<Money> InitArrayBuyPrice(Storage storage, List<object> data)
		{
			List<Money> _ = new List<Money>();
			foreach (object v in data)
				_.Add(new Money(storage, v as Dictionary<string, object>));
			return _;
		}
		
		List<RestrictionType> InitArrayBuyRestrictions(Storage storage, List<object> data)
		{
			List<RestrictionType> _ = new List<RestrictionType>();
			foreach (object v in data)
				_.Add(new RestrictionType(storage, v as Dictionary<string, object>));
			return _;
		}
		
		/// <summary>
		/// The first match wins, in the order grenade, launcher, first aid kit, stasis. Non-battle
		/// items get None.
		/// </summary>
		public ConsumableType ConsumableType
		{
			get
			{
				if (IsGrenade())
					return ConsumableType.Grenade;
				if (IsLauncher())
					return ConsumableType.Launcher;
				if (IsMedicItem())
					return ConsumableType.FirstAidKit;
				if (IsStasisGrenade())
					return ConsumableType.Stasis;
				return ConsumableType.None;
			}
		}

		/// <summary>
		/// The flag is stored locally in PlayerPrefs, so it is kept per device and not on the
		/// server.
		/// </summary>
		public bool IsVisited()
		{
			return PlayerPrefs.GetInt(string.Format(VISITED_PRODUCTION_ITEM, Id), 0) == 1;
		}
		
		/// <summary>
		/// Stores 1 under the item's key and saves PlayerPrefs at once. It then publishes
		/// EVENT_ITEM_VISITED with this item on CommandsStreams.Main.
		/// </summary>
		public void MarkAsVisited()
		{
			PlayerPrefs.SetInt(string.Format(VISITED_PRODUCTION_ITEM, Id), 1);
			PlayerPrefs.Save();
			CommandsStreams.Main.OnNext(EVENT_ITEM_VISITED, this);
		}

		public bool IsViewed()
		{
			return PlayerPrefs.GetInt(string.Format(VIEWED_ITEM_KEY, Id), 0) == 1;
		}

		/// <summary>
		/// Stores 1 under the item's viewed key, saves, then publishes EVENT_ITEM_VIEWED.
		/// </summary>
		public void MarkAsVieved()
		{
			PlayerPrefs.SetInt(string.Format(VIEWED_ITEM_KEY, Id), 1);
			PlayerPrefs.Save();
			CommandsStreams.Main.OnNext(EVENT_ITEM_VIEWED, this);
		}

		/// <summary>
		/// Splits the stored comma-separated list and converts each entry with StringToInt. For
		/// example, "12,40" marks items 12 and 40 as favorites.
		/// </summary>
		public bool IsFavorite()
		{
			string favouriteItemsString = PlayerPrefs.GetString(FAVORITE_ITEMS_KEY);
			return favouriteItemsString.Split(',').Any(strId => strId.StringToInt() == Id);
		}

		/// <summary>
		/// Adds the id only when it is absent and removes it only when present. Remove drops the
		/// first occurrence. The list is written back and saved even when nothing changed.
		/// </summary>
		public void SetFavorite(bool value)
		{
			string favouriteItemsString = PlayerPrefs.GetString(FAVORITE_ITEMS_KEY);
			var favouriteItems = favouriteItemsString.Split(',').ToList();
			string strItemId = Id.ToString();
			bool isCurrentlyFavouriteState = favouriteItems.Contains(strItemId);
			if (value && !isCurrentlyFavouriteState)
			{
				favouriteItems.Add(strItemId);
			}
			else if (!value && isCurrentlyFavouriteState)
			{
				favouriteItems.Remove(strItemId);
			}

			PlayerPrefs.SetString(FAVORITE_ITEMS_KEY, string.Join(",", favouriteItems.ToArray()));
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// These test the runtime type of Type and so never report a variant that failed to build.
		/// </summary>
		public bool IsCompanion() { return Type is Companion; }
		public bool IsWeapon() { return Type is ItemWeapon; }
		/// <summary>
		/// True only for battle items whose properties were built.
		/// </summary>
		public bool IsBattleItem() { return (Type as ItemBattle) != null && (Type as ItemBattle).Properties != null; }
		public bool IsKit() { return Type is Kit; }
		/// <summary>
		/// Gives the same answer as IsGrenadeLauncher below.
		/// </summary>
		public bool IsLauncher() { return (Type as ItemBattle) != null && (Type as ItemBattle).PropertiesIsGrenadeLauncher(); }
#region CheckIsGrenade
		public bool IsMedicItem() { return (Type as ItemBattle) != null && (Type as ItemBattle).PropertiesIsFirstAidKit(); }
		public bool IsGrenade() { return (Type as ItemBattle) != null && (Type as ItemBattle).PropertiesIsGrenade(); }
		public bool IsStasisGrenade() { return (Type as ItemBattle) != null && (Type as ItemBattle).PropertiesIsStasis(); }
		public bool IsGrenadeLauncher() { return (Type as ItemBattle) != null && (Type as ItemBattle).PropertiesIsGrenadeLauncher(); }
#endregion CheckIsGrenade
		public bool IsArmor()
		{
			return Type is Armor;
		}
		
		/// <summary>
		/// Returns false for non-battle items and for battle items of another kind. Otherwise it
		/// compares the grenade's DamageType with the given type.
		/// </summary>
		public bool IsGrenadeWithType(GrenadeTypes type)
		{
			var battle = Type as ItemBattle;
			if (battle == null)
				return false;
			if (!battle.PropertiesIsGrenade())
				return false;
			return ( (battle.Properties as ItemBattle.ItemBattlePropertiesGrenade)).DamageType == type;
		}
		
		public bool IsSelectedForFight()
		{
			return false;
		}

		/// <summary>
		/// GetId, GetTitle and GetRestrictions return stored fields unchanged.
		/// </summary>
		public int GetId()
		{
			return Id;
		}

		public string GetTitle()
		{
			return Title;
		}

		/// <summary>
		/// Returns the production restrictions, not BuyRestrictions.
		/// </summary>
		public List<RestrictionType> GetRestrictions()
		{
			return ProduceRestrictions;
		}

		/// <summary>
		/// Items sort by Order, then by Id. A non-null item sorts before null. Example: two items
		/// with Order 2 and Ids 5 and 9 compare as -1.
		/// </summary>
		public int CompareTo(Item other)
		{
			if (other == null)
			{
				return -1;
			}
			
			int compareByOrder = Order.CompareTo(other.Order);
			if (compareByOrder == 0)
			{
				compareByOrder = Id.CompareTo(other.Id);
			}
			return compareByOrder;
		}
		
		/// <summary>
		/// Anything that is not an Item becomes null through "as", so this item sorts before it.
		/// </summary>
		public int CompareTo(object obj)
		{
			return CompareTo(obj as Item);
		}

		/// <summary>
		/// Checked in the order companion, weapon, armor, quest item. Anything else gets the
		/// generic item popup.
		/// </summary>
		public ScreenType GetInfoScreenType()
		{
			if (IsCompanion())
			{
				return ScreenType.CompanionInfoPopup;
			}

			if (IsWeapon())
			{
				return ScreenType.WeaponInfoPopup;
			}

			if (IsArmor())
			{
				return ScreenType.ArmorInfoPopup;
			}

			if (TypeIsQuestItem())
			{
				return ScreenType.QuestItemInfoPopup;
			}

			return ScreenType.ItemInfoPopup;
		}

		public int GetRequiredRating()
		{
			// Matches a skill condition whose skill code is "RATING".
			Predicate<RestrictionType.Restriction.ConditionStruct> isRatingRestriction =
				cond => cond.ConditionIsSkill() && cond.ConditionAsSkill().Skill.Code == "RATING";
			// Takes the first buy restriction that holds such a condition. Its first matching
			// condition supplies the result.
			var restrictionType = BuyRestrictions.Find(type => type.Data.Conditions.Find(isRatingRestriction) != null);
			if (restrictionType == null)
			{
				return 0;
			}

			var conditionStruct = restrictionType.Data.Conditions.Find(isRatingRestriction);
			// Returns that condition's Max. For example, a condition with Max 1500 yields 1500,
			// and no rating condition yields 0.
			return conditionStruct.ConditionAsSkill().Max;
		}

		/// <summary>
		/// Builds an info object for armor, weapon or companion. Other types get null.
		/// </summary>
		public IItemInfo CreateItemInfo()
		{
			if (TypeIsArmor())
			{
				return new ArmorInfo(this.Storage, this, (Dictionary<string, object>)null);
			}
			if (TypeIsWeapon())
			{
				return new WeaponInfo(this, null);
			}
			if (TypeIsCompanion())
			{
				return new CompanionInfo(this, new SkillsUpgradesData());
			}

			return null;
		}

		/// <summary>
		/// Searches every ItemSets entry for an element whose ItemId.Id equals this Id.
		/// </summary>
		public bool IsIncludedInKit()
		{
			return Storage.ItemSets.Values.ToList().Any(kit => kit.Items.Any(item => item.ItemId.Id == Id));
		}

		/// <summary>
		/// First throws InvalidOperationException when no set holds the item, so callers check
		/// IsIncludedInKit first.
		/// </summary>
		public ItemSets GetKit()
		{
			return Storage.ItemSets.Values.ToList().First(kit => kit.Items.Any(item => item.ItemId.Id == Id));
		}
		
		/// <summary>
		/// Only armor, weapon, companion and helicopter mod items carry a class here. The result is
		/// null otherwise, or when the class letter does not match.
		/// </summary>
		public WeaponsClass Class()
		{
			if (TypeIsArmor())
			{
				return TypeAsArmor().Class;
			}
			if (TypeIsWeapon())
			{
				return TypeAsWeapon().Class;
			}
			if (TypeIsCompanion())
			{
				return TypeAsCompanion().Class;
			}
			if (TypeIsHelicopterMod())
			{
				return TypeAsHelicopterMod().Class;
			}

			return null;
		}

		/// <summary>
		/// The item's own class; the class an owned item was evolved to is kept in its IItemInfo.
		/// </summary>
		public WeaponsClass GetActualClass()
		{
			return Class();
		}

		/// <summary>
		/// The player's info for this weapon, armor or companion; null when the player does not own
		/// it.
		/// </summary>
		public IItemInfo GetItemInfo()
		{
			var userInfo = UserInfo.GetUserInfo();
			// Search order is weapons, then armors, then companions. Items are compared with ==.
			IItemInfo info = userInfo.AllWeapons.Find(weapon => weapon.Item == this);
			if (info != null)
			{
				return info;
			}
			info = userInfo.Armors.Find(armor => armor.Item == this);
			if (info != null)
			{
				return info;
			}
			return userInfo.Companions.Find(companion => companion.Item == this);
		}

		/// <summary>
		/// The recipe that produces this item, or null.
		/// </summary>
		public ItemRecipes FindRecipe()
		{
			// Matches recipes by their outcome item. GetRecipe below matches by piece id instead.
			return Storage.ItemRecipes.Values.FirstOrDefault(recipe => recipe.OutcomeItem == this);
		}

		/// <summary>
		/// True when a recipe collects this item from pieces.
		/// </summary>
		public bool HasPieces()
		{
			return FindRecipe() != null;
		}

		/// <summary>
		/// The first recipe that takes this item as a piece, or null.
		/// </summary>
		public ItemRecipes GetRecipe()
		{
			// Compares the id of each piece key with this Id and stops at the first recipe that
			// uses it.
			return Storage.ItemRecipes.Values.FirstOrDefault(recipe => recipe.Items.Any(piece => piece.Key.Id == Id));
		}

		/// <summary>
		/// Opens the popup of the item that pieces build: its info popup when the player owns it,
		/// its offer screen otherwise. With no recipe given, a piece stands for the item of its
		/// recipe, and any other item for itself.
		/// </summary>
		public void ShowPieceItemPopup(Storage storage, ItemRecipes recipe = null)
		{
			if (recipe == null)
			{
				// A piece looks up the recipe it belongs to, and any other item looks up the
				// recipe that produces it.
				recipe = TypeIsPiece() ? GetRecipe() : FindRecipe();
			}
			if (recipe == null)
			{
				return;
			}

			var outcomeItem = recipe.OutcomeItem;
			// Owned outcome: opens the info popup with the recipe, its current required item count
			// and the outcome item.
			if (UserInfo.GetUserInfo().HasItemAnywhere(outcomeItem))
			{
				UIManager.OpenScreen(ScreenType.ItemInfoPopup,
					Utils.WrapToContext(recipe, recipe.GetCurrentRequiredItemsCount(), outcomeItem));
				return;
			}

			// Not owned: builds a fresh info object for the outcome, attaches the recipe and opens
			// the offer screen.
			var itemInfo = outcomeItem.CreateItemInfo();
			itemInfo.Recipe = recipe;
			UIManager.OpenScreen(ScreenType.ArmorOfferScreen, Utils.WrapToContext(itemInfo, outcomeItem));
		}

		/// <summary>
		/// Pieces the item's own class asks for; 0 for items without a class.
		/// </summary>
		public int GetRequredPiecesCountFromGrade()
		{
			// The class letter must resolve, because Class() is dereferenced directly. The count
			// comes from the per-type piece settings of that class.
			if (TypeIsWeapon())
			{
				return Class().Type.Weapon.PiecesCnt;
			}
			if (TypeIsArmor())
			{
				return Class().Type.Armor.PiecesCnt;
			}
			if (TypeIsCompanion())
			{
				return Class().Type.Companion.PiecesCnt;
			}
			return 0;
		}

		/// <summary>
		/// None for anything but a grenade.
		/// </summary>
		public GrenadeTypes GetGrenadeType()
		{
			var battle = Type as ItemBattle;
			if (battle == null || !battle.PropertiesIsGrenade())
			{
				return GrenadeTypes.None;
			}
			return battle.PropertiesAsGrenade().DamageType;
		}

		public int CountForLocalUser()
		{
			// Takes the first entry in the player's items with this Id and returns its current
			// count, or 0 when there is none.
			var itemInfo = UserInfo.GetUserInfo().Items.Find(info => info.Id == Id);
			return itemInfo != null ? itemInfo.Count.CurrentValue : 0;
		}

		/// <summary>
		/// Requires a battle item, since battleItem is dereferenced. First aid kits use their class
		/// order, launchers 1 and stasis 0.
		/// </summary>
		public int GetBattleOrder()
		{
			var battleItem = TypeAsBattle();

			if (IsMedicItem())
			{
				return battleItem.Class.Order;
			}

			if (battleItem.PropertiesIsGrenadeLauncher())
			{
				return 1;
			}
			if(battleItem.PropertiesIsStasis())
			{
				return 0;
			}
			// Grenades start near int.MinValue, so they sort below every other battle item, then
			// add their class order and a kind bonus. Example: class order 4 with acid gives
			// int.MinValue + 7.
			int order = int.MinValue + battleItem.Class.Order;
			switch (battleItem.PropertiesAsGrenade().DamageType) 
			{
				case GrenadeTypes.acid:
					order += 3;
					break;
				case GrenadeTypes.incendiary:
					order += 2;
					break;
				case GrenadeTypes.shrapnel:
					order += 1;
					break;
			}
			return order;
		}
	}
}
