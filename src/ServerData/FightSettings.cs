/*
 * Holds the fight tuning values for one settings record, all read once from a server-supplied JSON
 * dictionary in the constructor. Most numbers are floats read through a shared JsonUtils.GetValues
 * reader with 0 as the default argument, while cooldown and timer fields are read as whole seconds
 * and wrapped in TimeSpan. Nested JSON objects become small ContentEntity types (PvP bonus ids,
 * highlighting, sensitivity range), and the "resurrects" array becomes a list of priced items. The
 * Storage passed in is kept so the nested entities can resolve ids against it later.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;
namespace ServerData
{
	/// <summary>
	/// Every value field is readonly and assigned only in the constructor; only Storage and
	/// Resurrects can be reassigned afterwards.
	/// </summary>
	public class FightSettings : ContentEntity
	{
        /// <summary>
        /// Kept so the nested highlighting entities receive the same Storage the record was loaded
        /// with.
        /// </summary>
        public Storage Storage;
		public readonly int Id;
		/// <summary>
		/// These three cooldowns and the other TimeSpan fields come from integer seconds, not
		/// floats, so they carry no fractional part.
		/// </summary>
		public readonly TimeSpan GrenadeCooldown;
		public readonly TimeSpan MedicineCooldown;
		public readonly TimeSpan SpecialCooldown;
		/// <summary>
		/// Per-fight carry limits, all defaulting to 0 through the reader's default argument.
		/// </summary>
		public readonly int GrenadesTakeToFightLimit;
		public readonly int PaidGrenadesTakeToFightLimit;
		public readonly int MedicineTakeToFightLimit;
		public readonly int SpecialTakeToFightLimit;
		public readonly TimeSpan GrenadesAimingTime;
		public readonly float GrenadesCriticalPercent;
		public readonly float GrenadeSensitivity;
		public readonly float MedicineMinHP;
		public readonly float MinHeadBlowDamage;
		public readonly float MinFollowingDistance;
		public readonly float AnomalousSituationTime;
		public readonly float AnomalousSituationCooldown;
		public readonly float AnomalousSituationLockTime;
		public readonly float MaxFollowingDistance;
		public readonly float BotSearchEnemiesGroupRadius;
		public readonly float NextPointThreshold;
		public readonly float AimingDistanceFactor;
		public readonly float InputDetectTime;
		public readonly float InputDetectSensitivity;
		public readonly float MaxSniperDragVelocity;
		public readonly float RagdollDamageMinValue;
		public readonly float RagdollDamageMaxValue;
		public readonly float RagdollMinExplosionUpForce;
		public readonly float RagdollMaxExplosionUpForce;
		/// <summary>
		/// Stores only bonus ids; the Bonuses entries are looked up through Storage when Win or
		/// Lose is read.
		/// </summary>
		public readonly BonusType PvpBonus;
		public readonly float RatingBase;
		public readonly float ShootEffectAmplitude;
		public readonly float ShootEffectDuration;
		public readonly float ShootEffectFovModifier;
		public readonly float AimingConeOffset;
		/// <summary>
		/// Built in the constructor with one entry per element of the "resurrects" array, in array
		/// order.
		/// </summary>
		[ItemCanBeNull] public List<ResurrectsItem> Resurrects;  // inner type: ResurrectsItem
		public readonly float ReviveInvulnerabilityTime;
		public readonly float ResurrectHealth;
		public readonly TimeSpan ResurrectTime;
		public readonly float ResurrectScreenDelay;
		public readonly TimeSpan CoopMaxSearchTime;
		public readonly TimeSpan CoopMaxPrepareTime;
		public readonly float MinDamage;
		public readonly float MaxDamage;
		public readonly float DamageEffectMinAmplitude;
		public readonly float DamageEffectMaxAmplitude;
		public readonly float DamageEffectAmplificationTime;
		public readonly float DamageEffectWeakeningTime;
		public readonly float SniperShotBiasX;
		public readonly float SniperShotBiasY;
		public readonly float SniperShotBiasZ;
		public readonly float SniperButtonHighlight;
		/// <summary>
		/// Two separate sub-objects, "aimingHighlighting" and "grenadeHighlighting", each parsed
		/// into its own HighlightingProperty.
		/// </summary>
		public readonly HighlightingProperty AimingHighlighting;
		public readonly HighlightingProperty GrenadeHighlighting;
		public readonly float StunDuration;
		public readonly float NextStunDelay;
		public readonly float AfterStunInvulnerableTime;
		public readonly float FirstMissionMinimumHp;
		public readonly float DestructableDamageModifier;
		public readonly float EvasionNotificationDistance;
		public readonly float FieldOfView;
		public readonly float CutsceneFov;
		public readonly float HeroVelocity;
		public readonly float SpeedMultiplierWithoutBooster;
		public readonly float MovementAccuracyModifier;
		public readonly float StaminaRecoveryDelay;
		public readonly float StaminaExpenditureSpeed;
		public readonly float StaminaRecoverySpeed;
		public readonly float AimingRadius;
		public readonly float AimingMinDistance;
		public readonly float MaxStickOffset;
		public readonly float MinSwipeDistance;
		/// <summary>
		/// Min and Max come from the "sensitivityMultiplierRange" sub-object rather than from two
		/// top-level keys.
		/// </summary>
		public readonly SensitivityRange SensitivityMultiplierRange;
		public readonly float RotationSpeedLimit;
		public readonly float DelayAfterThrowGrenade;
		public readonly float HeightForRaycast;
		public readonly float GrenadeRaycastDistance;
		public readonly float GrenadeTargetOffsetWithoutTerr;
		
		/// <summary>
		/// Reads every field from data; the order of reads only matters for readonly assignment,
		/// since each key is looked up independently.
		/// </summary>
		public FightSettings(Storage storage, Dictionary<string, object> data)
		{
            this.Storage = storage;
			// One reader instance serves every scalar read below; structured values use JsonUtils
			// or GetHash directly instead.
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
			values.Get(out Id,"id", 0);
			// JsonGetIntAlways returns an int that TimeSpan.FromSeconds turns into a duration, so
			// a stored 5 becomes 00:00:05 and a missing key gives TimeSpan.Zero.
			GrenadeCooldown = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("grenadeCooldown", data, 0));
			MedicineCooldown = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("medicineCooldown", data, 0));
			SpecialCooldown = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("specialCooldown", data, 0));
			values.Get(out GrenadesTakeToFightLimit,"grenadesTakeToFightLimit", 0);
			values.Get(out PaidGrenadesTakeToFightLimit,"paidGrenadesTakeToFightLimit", 0);
			values.Get(out MedicineTakeToFightLimit,"medicineTakeToFightLimit", 0);
			values.Get(out SpecialTakeToFightLimit,"specialTakeToFightLimit", 0);
			GrenadesAimingTime = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("grenadesAimingTime", data, 0));
			values.Get(out GrenadesCriticalPercent,"grenadesCriticalPercent", 0f);
			values.Get(out GrenadeSensitivity,"grenadeSensitivity", 0f);
			values.Get(out MedicineMinHP,"medicineMinHP", 0f);
			values.Get(out MinHeadBlowDamage,"minHeadBlowDamage", 0f);
			values.Get(out MinFollowingDistance,"minFollowingDistance", 0f);
			values.Get(out AnomalousSituationTime,"anomalousSituationTime", 0f);
			values.Get(out AnomalousSituationCooldown,"anomalousSituationCooldown", 0f);
			values.Get(out AnomalousSituationLockTime,"anomalousSituationLockTime", 0f);
			values.Get(out MaxFollowingDistance,"maxFollowingDistance", 0f);
			values.Get(out BotSearchEnemiesGroupRadius,"botSearchEnemiesGroupRadius", 0f);
			values.Get(out NextPointThreshold,"nextPointThreshold", 0f);
			values.Get(out AimingDistanceFactor,"aimingDistanceFactor", 0f);
			values.Get(out InputDetectTime,"inputDetectTime", 0f);
			values.Get(out InputDetectSensitivity,"inputDetectSensitivity", 0f);
			values.Get(out MaxSniperDragVelocity,"maxSniperDragVelocity", 0f);
			values.Get(out RagdollDamageMinValue,"ragdollDamageMinValue", 0f);
			values.Get(out RagdollDamageMaxValue,"ragdollDamageMaxValue", 0f);
			values.Get(out RagdollMinExplosionUpForce,"ragdollMinExplosionUpForce", 0f);
			values.Get(out RagdollMaxExplosionUpForce,"ragdollMaxExplosionUpForce", 0f);
			// GetHash pulls the nested dictionary under "pvpBonus", which BonusType then reads
			// "win" and "lose" from.
			PvpBonus = new BonusType(storage, GetHash(data, "pvpBonus"));
			values.Get(out RatingBase,"ratingBase", 0f);
			values.Get(out ShootEffectAmplitude,"shootEffectAmplitude", 0f);
			values.Get(out ShootEffectDuration,"shootEffectDuration", 0f);
			values.Get(out ShootEffectFovModifier,"shootEffectFovModifier", 0f);
			values.Get(out AimingConeOffset,"aimingConeOffset", 0f);
			// The array is read as untyped objects, and each element is converted in
			// InitArrayResurrects.
			Resurrects = InitArrayResurrects(storage, JsonUtils.GetList<object>(data, "resurrects"));
			values.Get(out ReviveInvulnerabilityTime,"reviveInvulnerabilityTime", 0f);
			values.Get(out ResurrectHealth,"resurrectHealth", 0f);
			ResurrectTime = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("resurrectTime", data, 0));
			values.Get(out ResurrectScreenDelay,"resurrectScreenDelay", 0f);
			CoopMaxSearchTime = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("coopMaxSearchTime", data, 0));
			CoopMaxPrepareTime = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("coopMaxPrepareTime", data, 0));
			values.Get(out MinDamage,"minDamage", 0f);
			values.Get(out MaxDamage,"maxDamage", 0f);
			values.Get(out DamageEffectMinAmplitude,"damageEffectMinAmplitude", 0f);
			values.Get(out DamageEffectMaxAmplitude,"damageEffectMaxAmplitude", 0f);
			values.Get(out DamageEffectAmplificationTime,"damageEffectAmplificationTime", 0f);
			values.Get(out DamageEffectWeakeningTime,"damageEffectWeakeningTime", 0f);
			values.Get(out SniperShotBiasX,"sniperShotBiasX", 0f);
			values.Get(out SniperShotBiasY,"sniperShotBiasY", 0f);
			values.Get(out SniperShotBiasZ,"sniperShotBiasZ", 0f);
			values.Get(out SniperButtonHighlight,"sniperButtonHighlight", 0f);
			// Uses this.Storage, which holds the same reference as the storage parameter at this
			// point because it was assigned first.
			AimingHighlighting = new HighlightingProperty(this.Storage, GetHash(data, "aimingHighlighting"));
			GrenadeHighlighting = new HighlightingProperty(this.Storage, GetHash(data, "grenadeHighlighting"));
			values.Get(out StunDuration,"stunDuration", 0f);
			values.Get(out NextStunDelay,"nextStunDelay", 0f);
			values.Get(out AfterStunInvulnerableTime,"afterStunInvulnerableTime", 0f);
			values.Get(out FirstMissionMinimumHp,"firstMissionMinimumHp", 0f);
			values.Get(out DestructableDamageModifier,"destructableDamageModifier", 0f);
			values.Get(out EvasionNotificationDistance,"evasionNotificationDistance", 0f);
			values.Get(out FieldOfView,"fieldOfView", 0f);
			values.Get(out CutsceneFov,"cutsceneFov", 0f);
			values.Get(out HeroVelocity,"heroVelocity", 0f);
			values.Get(out SpeedMultiplierWithoutBooster,"speedMultiplierWithoutBooster", 0f);
			values.Get(out MovementAccuracyModifier,"movementAccuracyModifier", 0f);
			values.Get(out StaminaRecoveryDelay,"staminaRecoveryDelay", 0f);
			values.Get(out StaminaExpenditureSpeed,"staminaExpenditureSpeed", 0f);
			values.Get(out StaminaRecoverySpeed,"staminaRecoverySpeed", 0f);
			values.Get(out AimingRadius,"aimingRadius", 0f);
			values.Get(out AimingMinDistance,"aimingMinDistance", 0f);
			values.Get(out MaxStickOffset,"maxStickOffset", 0f);
			values.Get(out MinSwipeDistance,"minSwipeDistance", 0f);
			// Same nested-hash pattern as PvpBonus, producing a Min/Max pair.
			SensitivityMultiplierRange = new SensitivityRange(storage, GetHash(data, "sensitivityMultiplierRange"));
			values.Get(out RotationSpeedLimit,"rotationSpeedLimit", 0f);
			values.Get(out DelayAfterThrowGrenade,"delayAfterThrowGrenade", 0f);
			values.Get(out HeightForRaycast,"heightForRaycast", 0f);
			values.Get(out GrenadeRaycastDistance,"grenadeRaycastDistance", 0f);
			values.Get(out GrenadeTargetOffsetWithoutTerr,"grenadeTargetOffsetWithoutTerr", 0f);
		}

		/// <summary>
		/// Returns a new list whose count equals the input count, one ResurrectsItem per element in
		/// the same order.
		/// </summary>
		[NotNull]
		[ItemNotNull]
		private List<ResurrectsItem> InitArrayResurrects(Storage storage, [NotNull] List<object> data)
		{
			List<ResurrectsItem> result = new List<ResurrectsItem>();
			foreach (object dynamicItem in data)
			{
				// An element that is not a Dictionary<string, object> becomes null through the as
				// cast and is still passed to the constructor.
				result.Add(new ResurrectsItem(storage, dynamicItem as Dictionary<string, object>));
			}
			return result;
		}
		
		/// <summary>
		/// Holds the win and lose bonus ids from the "pvpBonus" object.
		/// </summary>
		public class BonusType : ContentEntity
        {
            public Storage Storage;
        	/// <summary>
        	/// Raw ids kept private; the public Win and Lose properties turn them into Bonuses
        	/// entries.
        	/// </summary>
        	private readonly int _Win;
			private readonly int _Lose;
            public BonusType(Storage storage, Dictionary<string, object> data)
			{
                this.Storage = storage;
				JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
				values.Get(out _Win,"win", 0);
				values.Get(out _Lose,"lose", 0);
			}

			/// <summary>
			/// Resolved on every read with GetFrom against Storage.Bonuses, so the result reflects
			/// what Storage holds at that moment.
			/// </summary>
			public Bonuses Win
			{
				get { return GetFrom(Storage.Bonuses, _Win, "Win"); }
			}

			public Bonuses Lose
			{
				get { return GetFrom(Storage.Bonuses, _Lose, "Lose"); }
			}

        }
        
		
		/// <summary>
		/// One resurrect option, of which only the "price" integer is read, defaulting to 0.
		/// </summary>
		public class ResurrectsItem : ContentEntity
        {
            public Storage Storage;
        	public readonly int Price;
            public ResurrectsItem(Storage storage, Dictionary<string, object> data)
			{
                this.Storage = storage;
				JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
				values.Get(out Price,"price", 0);
			}
        }
        
		
		/// <summary>
		/// A min/max pair read from a nested object, with both ends defaulting to 0f.
		/// </summary>
		public class SensitivityRange : ContentEntity
        {
            public Storage Storage;
        	public readonly float Min;
			public readonly float Max;
            public SensitivityRange(Storage storage, Dictionary<string, object> data)
			{
                this.Storage = storage;
				JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
				// No ordering between Min and Max is enforced here; they are stored exactly as
				// read.
				values.Get(out Min,"min", 0f);
				values.Get(out Max,"max", 0f);
			}
            
        }
	}
}
