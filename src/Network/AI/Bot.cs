/*
 * An AI-controlled Player built from a BotData description. It keeps a Blackboard of parameters
 * and an ActionsPlanner made from the description's actions, and hands opponent choice to an
 * IBehaviour. On each UpdateLogic tick, while the bot is active, not frozen and not stunned, it
 * turns its aim toward the behaviour's opponent and then advances the planner. Aim rotations are
 * multiplied by _baseRotation, a yaw offset used behind cover, and UpdateRotation takes that
 * offset back out before it builds the target ray. Actions can queue grenades and trigger laser or
 * aiming broadcasts, and OnActionCompleted throws one queued grenade per completed action.
 */
using static Assets.Prototype.Gameplay.WaveDescription;
using Assets.Scripts.Common;
using GamePlay;
using GamePlay.Aiming;
using Network.AI;
using Network.Client;
using Network.Client.Consumable;
using Network.Client.Movement;
using ResourceManagment;
using ServerData;
using ServerSide.Time;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarx.Subjects;
using Random = UnityEngine.Random;
using Grenade = GamePlay.Grenade;
namespace Network.AI
{
	public class Bot : Player, IUpdatable, IHasUpdate
	{
		/// <summary>
		/// Same topic string the constructor subscribes OnGetDebugInfo to.
		/// </summary>
		public const string EVENT_GET_DEBUG_INFO = "Bot.getDebugInfo";
		private IBehaviour _behaviour;
		private float _damageBonus;
		/// <summary>
		/// True between StartShotPreparing and StopShotPreparing, so each sends its laser broadcast
		/// at most once per aiming phase.
		/// </summary>
		private bool _aiming;
		/// <summary>
		/// The transform most recently aimed at. UnitShoot and UpdateAimingTarget use it, so shots
		/// go toward the last aimed target rather than re-querying the opponent.
		/// </summary>
		private Transform _lastTarget;
		/// <summary>
		/// Yaw offset of -orientation*90 degrees while behind cover and identity otherwise;
		/// UpdateBaseRotation maintains it.
		/// </summary>
		private Quaternion _baseRotation = Quaternion.identity;
		/// <summary>
		/// First in, first out: OnActionCompleted throws one per completed action, and only when an
		/// opponent exists.
		/// </summary>
		private Queue<GrenadeData> _grenades = new Queue<GrenadeData>();
		public float ActionDamageModifier = 1f;
		public BotData Description { get; private set; }
		public ActionsPlanner Planner { get; private set; }
		public Blackboard Blackboard { get; private set; }
		public bool CanAimAtOpponent { get; set; }
		private bool _isOrientationLocked;
		public override bool IsReady
		{
			get
			{
				return true;
			}
		}
		public ServerData.Units StorageUnit { get; private set; }
		public bool HasPsiPotential { get; set; }
		public bool AffectsWaveLimit { get; set; }
		/// <summary>
		/// The setter only notifies the game when the value really changes. The constructor's
		/// assignment of 0 over the initial 0 therefore never calls UpdateDamageBonus.
		/// </summary>
		public float DamageBonus
		{
			get
			{
				return _damageBonus;
			}
			set
			{
				if (!Mathf.Approximately(_damageBonus, value))
				{
					this._damageBonus = value;
					CurrentGame.UpdateDamageBonus(Group);
				}
			}
		}
		/// <summary>
		/// False only when the bot stands in a slot whose position restriction equals the pose the
		/// unit already has.
		/// </summary>
		public override bool CanChangePose
		{
			get
			{
				return this.CurrentSlot == null || this.CurrentSlot.Point.PositionRestriction != CurrentUnit.CurrentPose;
			}
		}
		/// <summary>
		/// Bots of any type other than Player start in SitState. The two subscriptions go into
		/// _subscriptions, and story and debug requests are filtered per bot inside the handlers.
		/// </summary>
		private Bot(Game game, BotData description, IBehaviour behaviour, Player.PlayerType playerType) : base(null, null, game, playerType)
		{
			if (this.Type != Player.PlayerType.Player)
			{
				this.SitState = new SitState(this);
				this.ChangeState(this.SitState);
			}
			this.AffectsWaveLimit = false;
			this.Description = description;
			this.IsPriorityTarget = this.Description.Info.IsPriorityTarget;
			this.DamageBonus = 0f;
			this.ActionDamageModifier = 1f;
			BotInfo info = description.Info;
			this.Timestamp = -1f;
			this.CanAimAtOpponent = true;
			this.HasTarget = true;
			var unit = Assets.Scripts.Common.Utils.GetValueAlways(ServerData.Storage.GetStorage().Units, info.UnitId);
			this.UnitPrefabPath = unit.PrefabPath;
			// The unit prefab is loaded synchronously here, before Init runs.
			this.UnitPrefab = ResourceManager.LoadSync(Assets.Scripts.Common.Utils.GetResourcesPath(unit.PrefabPath));
			this.IsActive = false;
			this.Blackboard = new Blackboard();
			this.Planner = new ActionsPlanner(this, info.Actions);
			this._behaviour = behaviour;
			this._subscriptions.Add(CommandsStreams.Main.Subscribe<string, UI.StoryController.StoryItemModifyBlackboard>("StoryController.EventChangeBlackboard", new Callback<string, UI.StoryController.StoryItemModifyBlackboard>(this.OnChangeBlackboard)));
			this._subscriptions.Add(CommandsStreams.Main.Subscribe<Unit, Action<Bot>>("Bot.getDebugInfo", new Callback<Unit, Action<Bot>>(this.OnGetDebugInfo)));
		}
		/// <summary>
		/// Unlike the overload below, this one builds the single bot weapon before Init, so Init's
		/// velocity-modifier loop applies to that weapon.
		/// </summary>
		public static Bot Create(Game game, BotData description, PlayerInfo info, IBehaviour behaviour)
		{
			Bot bot = new Bot(game, description, behaviour, description.Type);
			bot.CreateWeapons(description);
			bot.Init(info, ServerData.Storage.GetStorage());
			return bot;
		}
		/// <summary>
		/// Uses a fresh BotBehaviour and does not call CreateWeapons.
		/// </summary>
		public static Bot Create(Game game, BotData description, PlayerInfo info)
		{
			Bot bot = new Bot(game, description, new BotBehaviour(), description.Type);
			bot.Init(info, ServerData.Storage.GetStorage());
			return bot;
		}
		/// <summary>
		/// A bot whose channel is Channel.None never reacts, even when the channel passed in is
		/// also None.
		/// </summary>
		public void ChangeValueByChannel(Channel channel, Blackboard.Parameters parameter, int modifier)
		{
			if (this.Description.Info.Channel != Channel.None && this.Description.Info.Channel == channel)
			{
				this.Blackboard.ChangeValue(parameter, modifier);
			}
		}
		public override void ChangeValue(Blackboard.Parameters parameter, int modifier)
		{
			this.Blackboard.ChangeValue(parameter, modifier);
		}
		/// <summary>
		/// Story events reach every bot; only the bot whose Id matches changes its blackboard.
		/// </summary>
		private void OnChangeBlackboard(string id, UI.StoryController.StoryItemModifyBlackboard info)
		{
			if (base.Id != id)
			{
				return;
			}
			this.Blackboard.ChangeValue(info.Param, info.Value);
		}
		/// <summary>
		/// The callback gets this bot only when the asked-for unit is the bot's current unit and a
		/// planner exists.
		/// </summary>
		private void OnGetDebugInfo(Unit unit, Action<Bot> callback)
		{
			if (this.Planner == null || unit != CurrentUnit)
			{
				return;
			}
			callback(this);
		}
		/// <summary>
		/// Replaces all weapons with one bot weapon and selects it.
		/// </summary>
		private void CreateWeapons(BotData description)
		{
			this._weapons.Clear();
			this._weapons.Add(Weapon.CreateBotWeapon(ServerData.Storage.GetStorage(), description));
			this._weaponIndex = 0;
		}
		/// <summary>
		/// FullHealth must be set before HasPsiPotential is computed, because
		/// GetHealthAfterResurrection scales FullHealth. For example, Health 200 with
		/// HealthAfterNonPsiDeath 50 gives 100, which is above 0, so the bot has psi potential. A
		/// factor of 0 gives 0, so it does not. Reset at the end clears the grenade queue, the
		/// planner and the blackboard.
		/// </summary>
		protected override void Init(PlayerInfo info, ServerData.Storage storage)
		{
			this.StorageUnit = Assets.Scripts.Common.Utils.GetValueAlways(storage.Units, this.Description.Info.UnitId);
			base.Init(info, storage);
			foreach (Weapon current in base.Weapons)
			{
				current.VelocityModifier = this.Description.Info.BulletVelocityModifier;
			}
			base.FullHealth = this.Description.Info.Health;
			base.Health = base.FullHealth;
			this._isAssetBundlesLoaded = true;
			this.HasPsiPotential = (this.GetHealthAfterResurrection() > 0);
			this.Reset();
		}
		public override void Reset()
		{
			this._grenades.Clear();
			this.Planner.Reset();
			this.Blackboard.Reset();
		}
		public override void UpdateLogic()
		{
			// Ally bots are fully paused during cut scenes; even base.UpdateLogic is skipped.
			if (this.Type == Player.PlayerType.Ally && CurrentGame.IsPlayingCutScene)
			{
				return;
			}
			base.UpdateLogic();
			if (!Alive)
			{
				// A dead bot cancels any running laser so clients stop showing it.
				this.StopShotPreparing();
				return;
			}
			if (this.IsActive && !base.IsFreezed)
			{
				// A stunned bot neither turns nor plans.
				if (base.StunController.IsStunned())
				{
					return;
				}
				this.UpdateOrientation();
				this.Planner.FixedUpdate();
			}
		}
		/// <summary>
		/// Nothing turns while the bot moves or while an action has locked orientation. Player-type
		/// bots only sync the movement controller with the unit's current rotation instead of
		/// aiming.
		/// </summary>
		public void UpdateOrientation()
		{
			if (CurrentUnit == null || this._isOrientationLocked)
			{
				return;
			}
			if (base.IsMoving)
			{
				return;
			}
			if (this.Type == Player.PlayerType.Player)
			{
				this._movementController.UpdateOrientation(CurrentUnit.transform.rotation);
			}
			else
			{
				this.AimAtOpponent();
			}
		}
		public override void OnActionCompleted()
		{
			base.OnActionCompleted();
			if (this.Type == Player.PlayerType.Player)
			{
				return;
			}
			if (this._grenades.Count == 0)
			{
				return;
			}
			// GetOpponent may pick a new opponent as a side effect. Without one, the grenade stays
			// queued for a later completion.
			Player opponent = this.GetOpponent(null);
			if (opponent == null)
			{
				return;
			}
			GrenadeData data = this._grenades.Dequeue();
			// The throw starts at the unit's "WeaponBone" child and lands at the position stored
			// with the grenade.
			Transform transform = Assets.Scripts.Common.Utils.FindChildByTag(CurrentUnit.transform, "WeaponBone");
			Vector3 position = data.Position;
			this.CurrentUnit.ThrowGrenade(transform.position, position, data, true, null, false, false);
		}
		/// <summary>
		/// Intentionally empty: a bot has no connection, so network sends addressed to it are
		/// dropped.
		/// </summary>
		protected override void SendByChannel<T>(short msgType, T data, int channelId)
		{
		}
		public bool IsActive { get; set; }
		public bool HasOpponent
		{
			get
			{
				return this._behaviour.HasOpponent(this);
			}
		}
		public bool AffectMechs { get; set; }
		public bool SpawnedByWaveManager { get; set; }
		/// <summary>
		/// The Player shooting entry point does nothing for bots; actions shoot through Shoot,
		/// which calls the base implementation directly.
		/// </summary>
		public override bool ShootImpl()
		{
			return false;
		}
		/// <summary>
		/// A current priority target is kept. Otherwise, if the chance roll passes, one priority
		/// opponent is picked uniformly. With 3 priority opponents and targetIndex 1, the first
		/// match decrements the index to 0 and is skipped, and the second match is chosen. The
		/// behaviour's SetOpponent may still reject a pick that is outside aiming range.
		/// </summary>
		public void UpdatePriorityTarget()
		{
			Player opponent = this.GetOpponent(null);
			if (opponent != null && opponent.IsPriorityTarget)
			{
				return;
			}
			if (!this.CanSelectPriorityTarget())
			{
				return;
			}
			List<Player> opponents = this.GetOpponents(false);
			int priorityTargetsCount = opponents.Count((Player player) => player.IsPriorityTarget);
			if (priorityTargetsCount == 0)
			{
				return;
			}
			int targetIndex = Random.Range(0, priorityTargetsCount);
			foreach (Player current in opponents)
			{
				if (!current.IsPriorityTarget)
				{
					continue;
				}
				int currentIndex = targetIndex;
				targetIndex = currentIndex - 1;
				if (currentIndex > 0)
				{
					continue;
				}
				this._behaviour.SetOpponent(this, current);
				return;
			}
		}
		public bool CanSelectPriorityTarget()
		{
			// Compared against a uniform random value in 0..1, so a chance of 0.3 passes about 30%
			// of the time and 0 never passes.
			return this.Description.Info.SelectPriorityTargetChance > Random.value;
		}
		public Player GetOpponent(Predicate<Player> isValid = null)
		{
			return this._behaviour.GetOpponent(this, isValid);
		}
		public void SetOpponent(Player player)
		{
			this._behaviour.SetOpponent(this, player);
		}
		public void ResetOpponent()
		{
			this._behaviour.ResetOpponent();
		}
		public List<Player> GetOpponents(bool onlyPlayers = false)
		{
			// Alive players of another group that have a unit. onlyPlayers narrows the result to
			// PlayerType.Player.
			return CurrentGame.Players.FindAll((Player player) => player.Alive && player.Group != this.Group && player.CurrentUnit != null && (player.Type == Player.PlayerType.Player || !onlyPlayers));
		}
		public bool AimAtOpponent()
		{
			return this.CanAimAtOpponent && this.AimAtOpponent(this.GetTarget(this.GetOpponent(null)), 0f);
		}
		/// <summary>
		/// LookAt snaps the controller to the full target rotation and returns the previous one in
		/// rotation. RotateTowards then moves from the previous rotation by at most
		/// dt*angleVelocity degrees. For example, 180 with dt 0.02 allows 3.6 degrees per tick, so
		/// the bot turns gradually. Without a target, LookAt returns false and the controller is
		/// left on the slot rotation.
		/// </summary>
		public bool AimAtOpponent(Transform target, float angleVelocity = 0f)
		{
			if (CurrentUnit == null)
			{
				return false;
			}
			Quaternion rotation = Quaternion.identity;
			if (!this.LookAt(target, ref rotation))
			{
				return false;
			}
			if (Mathf.Approximately(angleVelocity, 0f))
			{
				angleVelocity = this.Description.StorageBot.AimingVelocity;
			}
			AimingController aimingController = CurrentUnit.AimingController;
			Quaternion rootRotation = aimingController.GetRootRotation();
			float dt = GameTime.DeltaTime;
			float maxRadians = dt * angleVelocity;
			rotation = Quaternion.RotateTowards(rotation, rootRotation, maxRadians);
			this.UpdateRotation(rotation);
			this.UpdateChestBehindCover(rotation);
			return true;
		}
		/// <summary>
		/// While locked, the bot's body and aim are left to the running action.
		/// </summary>
		public void LockOrientationUpdate(bool isLocked)
		{
			this._isOrientationLocked = isLocked;
		}
		/// <summary>
		/// Turns the aim toward a point, at most angleVelocity degrees a second; 0 uses the bot's
		/// own aiming velocity.
		/// </summary>
		public bool AimAtPoint(Vector3 point, float angleVelocity = 0f)
		{
			if (CurrentUnit == null)
			{
				return false;
			}
			AimingController aimingController = CurrentUnit.AimingController;
			this.UpdateBaseRotation(false);
			Quaternion oldRotation = aimingController.GetRootRotation();
			aimingController.SetRotation(Quaternion.LookRotation(point - CurrentUnit.GetAimingBonePosition()) * this._baseRotation);
			if (Mathf.Approximately(angleVelocity, 0f))
			{
				angleVelocity = this.Description.StorageBot.AimingVelocity;
			}
			Quaternion rotation = Quaternion.RotateTowards(oldRotation, aimingController.GetRootRotation(), GameTime.DeltaTime * angleVelocity);
			this.UpdateRotation(rotation);
			this.UpdateChestBehindCover(rotation);
			return true;
		}
		public void StopFire()
		{
			if (CurrentUnit != null)
			{
				CurrentUnit.IsFiring = false;
			}
		}
		/// <summary>
		/// Behind a cover with a nonzero orientation, the body is snapped to the cover rotation.
		/// Only while firing does the chest take the difference between aim and body, so just the
		/// upper body turns. In every other case chest updating is switched off. Being behind cover
		/// assumes CurrentSlot is set.
		/// </summary>
		private void UpdateChestBehindCover(Quaternion rotation)
		{
			bool needUpdateChest = false;
			if (CurrentUnit.IsBehindCover() && this.CurrentSlot.GetOrientation() != 0)
			{
				Quaternion coverRotation = this._baseRotation * this.CurrentSlot.Point.transform.rotation;
				CurrentUnit.transform.rotation = coverRotation;
				if (CurrentUnit.IsFiring)
				{
					Quaternion inverseRotation = rotation * Quaternion.Inverse(coverRotation);
					CurrentUnit.AimingController.SetChestRotation(inverseRotation);
					needUpdateChest = true;
				}
			}
			CurrentUnit.AimingController.NeedUpdateChest = needUpdateChest;
		}
		/// <summary>
		/// Removes the cover offset to get the world direction and keeps the ray's previous
		/// vertical component, so this path changes yaw only.
		/// </summary>
		public void UpdateRotation(Quaternion rotation)
		{
			CurrentUnit.AimingController.SetRotation(rotation);
			Vector3 direction = Quaternion.Inverse(this._baseRotation) * rotation * Vector3.forward;
			direction.y = CurrentUnit.TargetRay.direction.y;
			this.UpdateTargetRay(direction);
		}
		/// <summary>
		/// oldRotation receives the root rotation from before any change. When there is no target,
		/// the bot faces its slot point's rotation without the cover offset and the call reports
		/// false.
		/// </summary>
		public bool LookAt(Transform target, ref Quaternion oldRotation)
		{
			if (CurrentUnit == null)
			{
				return false;
			}
			AimingController aimingController = CurrentUnit.AimingController;
			this.UpdateBaseRotation(false);
			oldRotation = aimingController.GetRootRotation();
			if (target == null)
			{
				if (this.CurrentSlot == null)
				{
					return false;
				}
				Quaternion rotation = this.CurrentSlot.Point.transform.rotation;
				aimingController.SetRotation(rotation);
				return false;
			}
			else
			{
				Vector3 aimingBonePosition = CurrentUnit.GetAimingBonePosition();
				Quaternion lookRotation = Quaternion.LookRotation(target.position - aimingBonePosition) * this._baseRotation;
				aimingController.SetRotation(lookRotation);
				this.UpdateTargetRay(target);
				return true;
			}
		}
		/// <summary>
		/// Orientation 1 gives -90 degrees of yaw and -1 gives +90. When the offset changes by more
		/// than 1 degree, the current root rotation is pre-multiplied by the change, so the aim
		/// moves with the new offset instead of keeping the old one. With force set and a
		/// non-internal root, the aim is reset to the slot facing plus the offset.
		/// </summary>
		public void UpdateBaseRotation(bool force = false)
		{
			AimingController aimingController = CurrentUnit.AimingController;
			Quaternion rootRotation = aimingController.GetRootRotation();
			Quaternion baseRotation = Quaternion.identity;
			if (CurrentUnit.IsBehindCover())
			{
				float y = -this.CurrentSlot.GetOrientation() * 90f;
				baseRotation = Quaternion.Euler(0f, y, 0f);
			}
			if (Quaternion.Angle(this._baseRotation, baseRotation) > 1f)
			{
				Quaternion rhs = baseRotation * Quaternion.Inverse(this._baseRotation);
				this._baseRotation = baseRotation;
				aimingController.SetRotation(rhs * rootRotation);
			}
			if (force && !aimingController.IsInternalRoot())
			{
				aimingController.SetRotation(baseRotation * this.CurrentSlot.Point.transform.rotation);
			}
		}
		/// <summary>
		/// Does nothing when there is no opponent or the opponent has no unit.
		/// </summary>
		public void UpdateTargetRay()
		{
			Player opponent = this.GetOpponent(null);
			Transform target = this.GetTarget(opponent);
			if (target == null)
			{
				return;
			}
			this.UpdateTargetRay(target);
		}
		private void UpdateTargetRay(Transform target)
		{
			// Stored even when the unit has no weapon and the ray is left unchanged.
			this._lastTarget = target;
			Vector3 aimingBonePosition = CurrentUnit.GetAimingBonePosition();
			Vector3 position = this._lastTarget.position;
			if (CurrentUnit.CurrentWeapon == null)
			{
				return;
			}
			float x = CurrentUnit.CurrentWeapon.GetVerticalAimOffset();
			// The weapon's vertical aim offset raises the aim point above the target before the
			// direction is taken from the aiming bone.
			Vector3 direction = position + Vector3.up * x - aimingBonePosition;
			this.UpdateTargetRay(direction);
		}
		private void UpdateTargetRay(Vector3 direction)
		{
			Vector3 aimingBonePosition = CurrentUnit.GetAimingBonePosition();
			CurrentUnit.TargetRay = new Ray(aimingBonePosition, direction);
		}
		protected override void OnStopMove()
		{
			if (CurrentUnit != null)
			{
				// Forces the cover offset and slot facing to refresh once the bot arrives in a new
				// slot.
				this.UpdateBaseRotation(true);
			}
			if (this.Planner != null)
			{
				this.Planner.OnStopMove();
			}
		}
		/// <summary>
		/// Copies the bot's own prepare and exit times into the movement context before every move.
		/// </summary>
		public override void Move(MapPoint.SlotData slot, float velocity, float waitTime = 0f, AnimationCurve accelerateCurve = null, bool strafe = false)
		{
            this._movementController.Context.MovementPrepareTime = this.Description.Info.MovementPrepareTime;
            this._movementController.Context.MovementExitTime = this.Description.Info.MovementExitTime;
			base.Move(slot, velocity, waitTime, accelerateCurve, strafe);
		}
		/// <summary>
		/// Skips the exit phase and lets the caller decide whether the move updates rotation.
		/// </summary>
		public void DetonateMove(MapPoint.SlotData slot, float velocity, bool updateRotation)
		{
            this._movementController.Context.IgnorExitDuration = true;
            this._movementController.Context.UpdateRotation = updateRotation;
			this.Move(slot, velocity, 0.0f, null, false);
		}
		public override void OnDeath()
		{
			this.DamageBonus = 0;
			this.ActionDamageModifier = 1f;
			this.StopShotPreparing();
			if (this.Planner != null)
			{
				this.Planner.OnDeath();
			}
			foreach (Player current in CurrentGame.Players)
			{
				// Removes this bot from every player's Opponents list so nobody keeps targeting
				// it.
				current.Opponents.Remove(this);
			}
		}
		public void StopAction()
		{
			if (this.Planner == null)
			{
				return;
			}
			this.Planner.StopCurrentAction();
		}
		protected override void OnAnimatorEvent(string name)
		{
			base.OnAnimatorEvent(name);
			if (this.Planner == null)
			{
				return;
			}
			this.Planner.OnAnimatorEvent(name);
		}
		public void Shoot()
		{
			base.ShootImpl();
		}
		public void UpdateAimingTarget()
		{
			CurrentUnit.UpdateAimingTarget(this._lastTarget);
		}
		protected override void UnitShoot(Weapon weapon, float timestamp)
		{
			CurrentUnit.BotShoot(weapon, timestamp, this._lastTarget);
		}
		/// <summary>
		/// Starts at the current opponent and hops to a random unit of another group that is not
		/// immortal, not yet hit and within maxChainDistance of the previous target. It stops after
		/// maxTargetsCount hits or when no candidate remains. With maxTargetsCount 0 or less the
		/// list stays empty and nothing happens. Damage is floored: weapon damage 45 with modifiers
		/// 1.5 and 0.5 gives 67 for the first target and 22 for the others.
		/// </summary>
		public void ChainAttack(float baseDamageModifier, float otherTargetsDamageModifier, int maxTargetsCount, float maxChainDistance)
		{
			Player player = this.GetOpponent(null);
			if (player == null)
			{
				return;
			}
			List<Player> opponents = new List<Player>();
			for (int remainingTargets = maxTargetsCount; player != null && remainingTargets > 0; remainingTargets--)
			{
				opponents.Add(player);
				Vector3 pos = player.CurrentUnit.transform.position;
				player = CurrentGame.Players.GetRandom((Player otherPlayer) => otherPlayer.CurrentUnit != null && Vector3.Distance(otherPlayer.CurrentUnit.transform.position, pos) <= maxChainDistance && otherPlayer.Group != this.Group && !opponents.Contains(otherPlayer) && !otherPlayer.CurrentUnit.IsImmortal);

			}
			if (opponents.Count == 0)
			{
				return;
			}
			int initialDamage = Mathf.FloorToInt(this.Weapon.Damage * baseDamageModifier);
			int otherDamage = Mathf.FloorToInt(this.Weapon.Damage * otherTargetsDamageModifier);
			var damageTypeCode = this.Weapon.DamageType.GetDamageTypeCode();
			Damage initial = new Damage(damageTypeCode, Grenade.TypeE.None, BodyParts.general, initialDamage, 0);
			Damage other = new Damage(damageTypeCode, Grenade.TypeE.None, BodyParts.general, otherDamage, 0);
			this.ChainAttack(opponents, initial, other);
		}
		public void EnqueueGrenade(GrenadeData grenade)
		{
			this._grenades.Enqueue(grenade);
		}
		public void StartShotPreparing(float duration)
		{
			if (this._aiming)
			{
				return;
			}
			if (!this.Alive)
			{
				return;
			}
			if (this.Type == Player.PlayerType.Player)
			{
				return;
			}
			Player opponent = this.GetOpponent(null);
			if (opponent != null)
			{
				// The flag is set even without an opponent, so the later stop still sends the
				// "off" broadcast.
				CurrentGame.Broadcast<LaserData>(LaserData.MsgType, LaserData.Create(this.Id, opponent.Id, true, duration));
			}
			this._aiming = true;
		}
		public void StopShotPreparing()
		{
			if (!this._aiming)
			{
				return;
			}
			CurrentGame.Broadcast<LaserData>(LaserData.MsgType, LaserData.Create(this.Id, string.Empty, false, 0f));
			this._aiming = false;
		}
		public void Explosion(Vector3 forcePosition, float radius, int damage, bool friendlyFire, int stun)
		{
			this.Explosion(forcePosition, radius, damage, friendlyFire, stun, this.Id);
		}
		/// <summary>
		/// The bot hits itself with the explosion first. It then hits every alive player other than
		/// itself whose unit lies within radius of the bot's own position, including distance
		/// exactly equal to radius. Same-group players are hit only with friendlyFire. Stun is
		/// applied only to the others.
		/// </summary>
		public void Explosion(Vector3 forcePosition, float radius, int damage, bool friendlyFire, int stun, string ownerId)
		{
			Vector3 position = CurrentUnit.transform.position;
			CurrentUnit.ShowExplosion(CurrentGame, position);
			this.Hit(HpData.CreateExplosion(-1, forcePosition, FullHealth, Health, damage, ownerId, Id, this, default(Vector3), DamageTypeCode.Explosive, Grenade.TypeE.None, false));
			List<Player> candidates = CurrentGame.Players.FindAll((Player player) => player.Alive && (player.Group != this.Group || friendlyFire) && this != player);
			foreach (Player current in candidates)
			{
				Unit currentUnit = current.CurrentUnit;
				if (currentUnit == null || Vector3.Distance(position, currentUnit.transform.position) > radius)
				{
					continue;
				}
				HpData hpData = HpData.CreateExplosion(-1, forcePosition, current.FullHealth, current.Health, damage, ownerId, current.Id, current as Bot, CurrentUnit.FirstChest.position, DamageTypeCode.Explosive, Grenade.TypeE.None, friendlyFire);
				hpData.Stun = stun;
				current.Hit(hpData);
			}
		}
		public List<MapPoint> GetNearPoints()
		{
			MapPoint.SlotData context = this._movementController.Context.CurrentSlot;
			return context.Point.GetFreeNeighbors();
		}
		public void ExplosionReaction()
		{
			CurrentUnit.SetAnimatorTrigger("ReactExplosion");
		}
		public void Charge()
		{
			CurrentUnit.SetAnimatorTrigger("CommandAdvance");
		}
		/// <summary>
		/// A missing parameter is first given a change of 0. The check then passes when every
		/// variable with that parameter satisfies the condition, and it passes vacuously if none
		/// exists.
		/// </summary>
		public bool CheckBlackboardVariable(BlackboardCondition condition)
		{
			if (!this.Blackboard.Variables.Exists((Blackboard.Variable item) => item.Parameter == condition.Parameter))
			{
				this.Blackboard.ChangeValue(condition.Parameter, 0);
			}
			return this.Blackboard.Variables.All((Blackboard.Variable item) => item.Parameter != condition.Parameter || condition.Check(item));
		}
		/// <summary>
		/// Runs a fixed-duration move directly on the movement controller, bypassing Move, so the
		/// bot's prepare and exit times are not set here.
		/// </summary>
		public void Dash(MapPoint.SlotData slot, float duration, bool enableDashTrigger = true, bool strafe = true)
		{
            this._movementController.Context.Duration = duration;
            this._movementController.Context.Type = MoveType.FixedDuration;
            this._movementController.Context.Strafe = strafe;
            this._movementController.Context.EnableDashTrigger = enableDashTrigger;
			this._movementController.Run(slot);
		}
		public void MoveByDirection(MoveData.Direction direction)
		{
			this._playerMovementController.Apply(direction, Time.deltaTime);
		}
		/// <summary>
		/// Sniper rifles aim at the head; every other weapon aims at the first chest bone.
		/// </summary>
		public Transform GetTarget(Player opponent)
		{
			if (opponent == null || opponent.CurrentUnit == null)
			{
				return null;
			}
			if (this.Weapon.Type == WeaponKinds.sniper_rifle)
			{
				return opponent.CurrentUnit.Head;
			}
			return opponent.CurrentUnit.FirstChest;
		}
		/// <summary>
		/// Candidates are points with a free slot that are not spawn points and that list this
		/// bot's code. One is picked at random and a slot on it is taken. The result is null when
		/// there are none.
		/// </summary>
		protected override MapPoint.SlotData GetPveResurrectionSlot()
		{
			List<MapPoint> points = new List<MapPoint>();
			foreach (MapPoint current in CurrentGame.Points)
			{
				if (current.HasFreeSlot())
				{
					if (!current.SpawnPoint)
					{
						if (current.BotsList.Contains(this.Description.Info.Code))
						{
							points.Add(current);
						}
					}
				}
			}
			return (points.Count <= 0) ? null : points.GetRandom().TakeFreeSlot();
		}
		public override int GetHealthAfterResurrection()
		{
			// HealthAfterNonPsiDeath is a percentage, and the cast truncates: 75 * 0.33 = 24.75
			// gives 24. Without a storage unit the full health is restored.
			float healthFactor = this.StorageUnit != null ? (this.StorageUnit.HealthAfterNonPsiDeath / 100f) : 1f;
			return (int)(base.FullHealth * healthFactor);
		}
		protected override void Die(HpData data, Player killer, PlayerStatistics killerStats)
		{
			if (this.HasPsiPotential && killer != null)
			{
				// A killed bot with psi potential reports its killer and psi charges before the
				// base death handling runs.
				CommandsStreams.Server.OnNext("PsiSphereController.EventKillBotWithPsiPotential", killer, this.Description.StorageBot.PsiCharges);
			}
			base.Die(data, killer, killerStats);
		}
		public void BreakLastAction(BreakReason reason, bool resetLastAction = false)
		{
			this.Planner.BreakLastAction(reason, resetLastAction);
		}
		public void SetConsumableTarget(Vector3 target)
		{
			// Only consumables that are currently active get the new target.
			foreach (BaseConsumable current in this.FindAllConsumables())
			{
				if (current.IsActive)
				{
					current.Target = target;
				}
			}
		}
		public override void EventHandler(string mecanimParameter)
		{
			base.EventHandler(mecanimParameter);
			if (mecanimParameter == "Resurrection")
			{
				// The planner restarts when the resurrection animation signals it.
				this.Planner.Start();
			}
		}
		public void StartAimingNotification()
		{
			// Only units flagged NotifyWhenAming broadcast; the stop message carries an empty
			// target id.
			if (!this.StorageUnit.NotifyWhenAming)
			{
				return;
			}
			Player opponent = this.GetOpponent(null);
			if (opponent != null)
			{
				CurrentGame.Broadcast<AimingNotificationData>(AimingNotificationData.MsgType, AimingNotificationData.Create(this.Id, opponent.Id, true));
			}
		}
		public void StopAimingNotification()
		{
			if (!this.StorageUnit.NotifyWhenAming)
			{
				return;
			}
			CurrentGame.Broadcast<AimingNotificationData>(AimingNotificationData.MsgType, AimingNotificationData.Create(this.Id, string.Empty, false));
		}
	}
}
