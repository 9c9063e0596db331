/*
 * Builds one weapon-settings record from a JSON-derived dictionary, with nested lists of detail
 * recipes, detail upgrade choices and launcher damage entries. The constructor reads scalar values
 * through a JsonUtils.GetValues reader. It builds each nested list with a private InitArray helper
 * that passes every element to its entity constructor along with the same Storage. Integer
 * references such as the launcher damage type and a detail id are stored raw and resolved against
 * Storage collections only when their properties are read. Storage must therefore hold those
 * collections by the time the properties are used.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Newtonsoft.Json;

namespace ServerData
{
	public class WeaponSettings : ContentEntity
	{
		public Storage Storage;
		public readonly Int32 Id;
		public readonly Single BaseDps;
		public readonly Single ScatterLogMinAngle;
		public readonly Single AccuracyLogC;
		public readonly Single AccuracyLogD;
		/// <summary>
		/// Filled from the "levels" hash, with both keys and values cast to int. Dictionary.Add
		/// throws if two keys cast to the same int.
		/// </summary>
		public readonly Dictionary<Int32, Int32> Levels = new Dictionary<Int32, Int32>();
		public readonly Int32 Stars;
		public readonly Money DetailUpgradePrice;
		public List<DetailRecipesUpgrades> DetailRecipes;
		public List<DetailUpgradesChoiceItem> DetailUpgrades;
		public readonly WeaponProperties Properties;
		public readonly Single BulletSpeed;
		public readonly Single WeaponRecoilAngle;
		public readonly Single WeaponRecoilDirection;
		public readonly Single AfterStandPlayerShotDelayTime;
		public readonly Single SniperRifleDelayAfterShot;
		public readonly Single EnemyGrenadeMaxHeight;
		public readonly Single EnemyGrenadeSpeed;
		public readonly Single GrenadeSpeed;
		public readonly Single GrenadeMaxHeight;
		public readonly Single LauncherSpeed;
		public readonly Single LauncherCaptureTime;
		public readonly Single LauncherCaptureRadius;
		public readonly Single LauncherFov;
		public readonly Single LauncherAngle;
		public readonly Int32 DotsDuration;
		public readonly Int32 DotsTicks;
		/// <summary>
		/// Raw damage-type id from "launcherDamageType". The LauncherDamageType property resolves
		/// it through GetFrom against Storage.DamageTypes on every read, so the result follows the
		/// storage at read time.
		/// </summary>
		private readonly Int32 _LauncherDamageType;
		public DamageTypes LauncherDamageType
		{
			get { return GetFrom (Storage.DamageTypes, _LauncherDamageType, "LauncherDamageType"); }
		}
		public readonly Single UnitAimSensivityFactor;
		public readonly Single WeaponAutoAimingAngle;
		public readonly Single GrenadeAutoAimingAngle;
		public readonly Single GrenadeAutoAimingFactor;
		public readonly Single ShotgunNearDistance;
		public readonly Single ShotgunFarDistance;
		public readonly Single ShotgunNearDamageModifier;
		public readonly Single ShotgunFarDamageModifier;
		public readonly Single ShotgunReloadDelay;
		public readonly Single AssaultRifleReloadDelay;
		public readonly Single MachinegunReloadDelay;
		public readonly Single SniperRifleReloadDelay;
		public readonly Single MinWeaponCameraRecoil;
		public readonly Single MaxWeaponCameraRecoil;
		public readonly Single HighlightRadius;
		public List<LauncherDamageItem> LauncherDamage;
		public readonly Single MaxDetonateTrajectoryHeight;
		public readonly String DetonateTrajectoryPrefab;
		public readonly Single MinSniperDistance;
		public readonly Single MaxSniperDistance;
		public readonly Single MinSniperFov;
		public readonly Single MaxSniperFov;
		public readonly Single SniperFovVelocity;
		public readonly Boolean AutoAimingThroughtDeath;
		public readonly Single DelayOfMovingAfterShot;
		public WeaponSettings(Storage storage, Dictionary<String, Object> data)
		{
			// Must be assigned first, because the Money and WeaponProperties constructors below
			// are given this field rather than the parameter.
			Storage = storage;
			var getValues = new JsonUtils.GetValues(null, data);
			getValues.Get(out Id, "id");
			getValues.Get (out BaseDps, "baseDps");
			getValues.Get (out ScatterLogMinAngle, "scatterLogMinAngle");
			getValues.Get (out AccuracyLogC, "accuracyLogC");
			getValues.Get (out AccuracyLogD, "accuracyLogD");
			foreach (var pair in GetHash(data, "levels"))
			{
				Levels.Add(JsonUtils.CastToInt(pair.Key), JsonUtils.CastToInt(pair.Value));
			}
			getValues.Get (out Stars, "stars");
			// Money and WeaponProperties receive the raw "detailUpgradePrice" and "properties"
			// hashes and parse them themselves.
			DetailUpgradePrice = new Money(Storage, GetHash (data, "detailUpgradePrice"));
			DetailRecipes = InitArrayDetailRecipes(storage, JsonUtils.GetList<Object>(data, "detailRecipes"));
			DetailUpgrades = InitArrayDetailUpgrades(storage, JsonUtils.GetList<Object>(data, "detailUpgrades"));
			Properties = new WeaponProperties(Storage, GetHash (data, "properties"));
			getValues.Get (out BulletSpeed, "bulletSpeed");
			getValues.Get (out WeaponRecoilAngle, "weaponRecoilAngle");
			getValues.Get (out WeaponRecoilDirection, "weaponRecoilDirection");
			getValues.Get (out AfterStandPlayerShotDelayTime, "afterStandPlayerShotDelayTime");
			getValues.Get (out SniperRifleDelayAfterShot, "sniperRifleDelayAfterShot");
			getValues.Get (out EnemyGrenadeMaxHeight, "enemyGrenadeMaxHeight");
			getValues.Get (out EnemyGrenadeSpeed, "enemyGrenadeSpeed");
			getValues.Get (out GrenadeSpeed, "grenadeSpeed");
			getValues.Get (out GrenadeMaxHeight, "grenadeMaxHeight");
			getValues.Get (out LauncherSpeed, "launcherSpeed");
			getValues.Get (out LauncherCaptureTime, "launcherCaptureTime");
			getValues.Get (out LauncherCaptureRadius, "launcherCaptureRadius");
			getValues.Get (out LauncherFov, "launcherFov");
			getValues.Get (out LauncherAngle, "launcherAngle");
			getValues.Get (out DotsDuration, "dotsDuration");
			getValues.Get (out DotsTicks, "dotsTicks");
			getValues.Get (out _LauncherDamageType, "launcherDamageType");
			getValues.Get (out UnitAimSensivityFactor, "unitAimSensivityFactor");
			getValues.Get (out WeaponAutoAimingAngle, "weaponAutoAimingAngle");
			getValues.Get (out GrenadeAutoAimingAngle, "grenadeAutoAimingAngle");
			getValues.Get (out GrenadeAutoAimingFactor, "grenadeAutoAimingFactor");
			getValues.Get (out ShotgunNearDistance, "shotgunNearDistance");
			getValues.Get (out ShotgunFarDistance, "shotgunFarDistance");
			getValues.Get (out ShotgunNearDamageModifier, "shotgunNearDamageModifier");
			getValues.Get (out ShotgunFarDamageModifier, "shotgunFarDamageModifier");
			getValues.Get (out ShotgunReloadDelay, "shotgunReloadDelay");
			getValues.Get (out AssaultRifleReloadDelay, "assaultRifleReloadDelay");
			getValues.Get (out MachinegunReloadDelay, "machinegunReloadDelay");
			getValues.Get (out SniperRifleReloadDelay, "sniperRifleReloadDelay");
			getValues.Get (out MinWeaponCameraRecoil, "minWeaponCameraRecoil");
			getValues.Get (out MaxWeaponCameraRecoil, "maxWeaponCameraRecoil");
			getValues.Get (out HighlightRadius, "highlightRadius");
			LauncherDamage = InitArrayLauncherDamage(storage, JsonUtils.GetList<Object>(data, "launcherDamage"));
			getValues.Get (out MaxDetonateTrajectoryHeight, "maxDetonateTrajectoryHeight");
			// A missing prefab key gives an empty string. Literal backslash-n pairs are then
			// turned into real newlines, as the string fields in WeaponTypes are.
			DetonateTrajectoryPrefab = getValues.GetString("detonateTrajectoryPrefab", String.Empty);
			DetonateTrajectoryPrefab = DetonateTrajectoryPrefab.Replace("\\n", "\n");
			getValues.Get (out MinSniperDistance, "minSniperDistance");
			getValues.Get (out MaxSniperDistance, "maxSniperDistance");
			getValues.Get (out MinSniperFov, "minSniperFov");
			getValues.Get (out MaxSniperFov, "maxSniperFov");
			getValues.Get (out SniperFovVelocity, "sniperFovVelocity");
			getValues.Get (out AutoAimingThroughtDeath, "autoAimingThroughtDeath");
			getValues.Get (out DelayOfMovingAfterShot, "delayOfMovingAfterShot");
		}
		/// <summary>
		/// The output list has the same length and order as the input. Each element is cast with
		/// as, so a non-dictionary element reaches the constructor as null; the two helpers that
		/// follow work the same way.
		/// </summary>
		private List<DetailRecipesUpgrades> InitArrayDetailRecipes(Storage storage, List<Object> data)
		{
			var array = new List<DetailRecipesUpgrades>();
			foreach (var value in data)
			{
				array.Add(new DetailRecipesUpgrades(storage, value as Dictionary<String, object>));
			}
			return array;
		}
		private List<DetailUpgradesChoiceItem> InitArrayDetailUpgrades(Storage storage, List<Object> data)
		{
			var array = new List<DetailUpgradesChoiceItem>();
			foreach (var value in data)
			{
				array.Add(new DetailUpgradesChoiceItem(storage, value as Dictionary<String, object>));
			}
			return array;
		}
		private List<LauncherDamageItem> InitArrayLauncherDamage (Storage storage, List<Object> data)
		{
			var array = new List<LauncherDamageItem>();
			foreach (var value in data)
			{
				array.Add(new LauncherDamageItem(storage, value as Dictionary<String, object>));
			}
			return array;
		}
		/// <summary>
		/// Recipe entry: a minimum level plus a list of Element records, each parsed from the
		/// "elements" array.
		/// </summary>
		public class DetailRecipesUpgrades : ContentEntity
		{
			public Storage Storage;
			public readonly Int32 LevelMin;
			public List<Element> Elements;
			public DetailRecipesUpgrades(Storage storage, Dictionary<String, Object> data)
			{
				Storage = storage;
				var getValues = new JsonUtils.GetValues(null, data);
				getValues.Get(out LevelMin, "levelMin");
				Elements = InitArrayElements(storage, JsonUtils.GetList<Object>(data, "elements"));
			}
			private List<Element> InitArrayElements(Storage storage, List<Object> data)
			{
				var array = new List<Element>();
				foreach (var value in data)
				{
					array.Add(new Element(storage, value as Dictionary<String, object>));
				}
				return array;
			}
			public class Element : ContentEntity
			{
				public Storage Storage;
				public readonly Int32 I;
				public readonly Int32 Count;
				public readonly Int32 Increment;
				/// <summary>
				/// Reads the "i", "count" and "increment" integers of one recipe element.
				/// </summary>
				public Element(Storage storage, Dictionary<String, Object> data)
				{
					Storage = storage;
					var getValues = new JsonUtils.GetValues(null, data);
					getValues.Get (out I, "i");
					getValues.Get (out Count, "count");
					getValues.Get (out Increment, "increment");
				}
			}
		}
		/// <summary>
		/// Holds one upgrade choice whose payload is picked by its "choice" string. Unlike the
		/// other nested records, it does not derive from ContentEntity.
		/// </summary>
		public class DetailUpgradesChoiceItem
		{
			public Storage Storage;
			public object DetailUpgrades;
			public KindE KindType;
			public String Choice;
			public DetailUpgradesChoiceItem (Storage storage, Dictionary<String, object> data)
			{
				Storage = storage;
				// Runs CreateKind, which also sets KindType and Choice as side effects. Those
				// fields are therefore only meaningful once the constructor has run.
				DetailUpgrades = CreateKind (storage, data);
			}

			private object CreateKind(Storage storage, Dictionary<String, Object> data)
			{
				// With no "choice" key, the payload is null, Choice stays null and KindType keeps
				// the enum default SubmachineGun.
				if (!data.ContainsKey ("choice")) 
				{
					return null;
				}
				// The direct cast throws InvalidCastException if "choice" holds a non-string
				// value.
				var choice = (String)data["choice"];
				// Choice is stored before matching, so an unrecognised value such as "pistol" is
				// kept here while DetailUpgrades ends up null.
				Choice = choice;
				// All four recognised choices build the same KindValue type; only KindType tells
				// them apart.
				if (choice == "submachine_gun") 
				{
					KindType = KindE.SubmachineGun;
					return new KindValue (storage, data);
				}
				if (choice == "shot_gun") 
				{
					KindType = KindE.ShotGun;
					return new KindValue (storage, data);
				}
				if (choice == "machine_gun") 
				{
					KindType = KindE.MachineGun;
					return new KindValue (storage, data);
				}
				if (choice == "sniper_rifle") 
				{
					KindType = KindE.SniperRifle;
					return new KindValue (storage, data);
				}
				return null;
			}
			/// <summary>
			/// These checks compare only KindType. Because KindType defaults to SubmachineGun, this
			/// method also returns true when "choice" was absent.
			/// </summary>
			public virtual Boolean DetailUpgradesIsSubmachineGun()
			{
				return KindType == KindE.SubmachineGun;
			}
			public virtual Boolean DetailUpgradesIsShotGun()
			{
				return KindType == KindE.ShotGun;
			}
			public virtual Boolean DetailUpgradesIsMachineGun()
			{
				return KindType == KindE.MachineGun;
			}
			public virtual Boolean DetailUpgradesIsSniperRifle()
			{
				return KindType == KindE.SniperRifle;
			}
			/// <summary>
			/// All four As methods perform the same cast and ignore KindType, so callers must use
			/// the matching Is method to know which kind they have. They return null when no
			/// recognised choice was parsed.
			/// </summary>
			public virtual KindValue DetailUpgradesAsSubmachineGun()
			{
				return DetailUpgrades as KindValue;
			}
			public virtual KindValue DetailUpgradesAsShotGun()
			{
				return DetailUpgrades as KindValue;
			}
			public virtual KindValue DetailUpgradesAsMachineGun()
			{
				return DetailUpgrades as KindValue;
			}
			public virtual KindValue DetailUpgradesAsSniperRifle()
			{
				return DetailUpgrades as KindValue;
			}
			public enum KindE
			{
				SubmachineGun, ShotGun, MachineGun, SniperRifle
			}
			/// <summary>
			/// Payload for one weapon kind: a detail item id plus a list of WeaponProperties
			/// upgrades.
			/// </summary>
			public class KindValue : ContentEntity
			{
				public Storage Storage;
				private readonly Int32 _DetailId;
				public List<WeaponProperties> Upgrades;
				public KindValue(Storage storage, Dictionary<String, Object> data)
				{
					Storage = storage;
					var getValues = new JsonUtils.GetValues(null, data);
					getValues.Get (out _DetailId, "detailId");
					Upgrades = InitArrayUpgrades(storage, JsonUtils.GetList<Object>(data, "upgrades"));
				}
				/// <summary>
				/// Resolves _DetailId through GetFrom against Storage.Items on every read.
				/// </summary>
				public Item DetailId
				{
					get { return GetFrom(Storage.Items, _DetailId, "DetailId");}
				}
				private List<WeaponProperties> InitArrayUpgrades(Storage storage, List<Object> data)
				{
					var array = new List<WeaponProperties>();
					foreach (var value in data)
					{
						array.Add(new WeaponProperties(storage, value as Dictionary<String, object>));
					}
					return array;
				}
			}
		}
		/// <summary>
		/// Pairs a bot rank with an integer percent, read from one element of the "launcherDamage"
		/// array.
		/// </summary>
		public class LauncherDamageItem : ContentEntity
		{
			public Storage Storage;
			public readonly BotRank Rank;
			public readonly Int32 Percent;
			public LauncherDamageItem(Storage storage, Dictionary<String, Object> data)
			{
				Storage = storage;
				var getValues = new JsonUtils.GetValues(null, data);
				// Indexes data directly instead of going through getValues, so a missing "rank"
				// key throws KeyNotFoundException and a non-string value throws
				// InvalidCastException.
				Rank = BotRankConstructor.Create((String)data ["rank"]);
				getValues.Get (out Percent, "percent");
			}
		}
	}
}
