/*
 * Server-side model of one fight participant: a human player, an ally or an enemy, with bots
 * handled as a subclass that several branches test for. The constructor builds every PlayerState,
 * subscribes to server, main and debug command streams, and runs Init to load identity, armor,
 * health, weapons and consumables from PlayerInfo. CreateUnit then spawns the scene Unit
 * asynchronously and wires it back to this object. Client messages reach HandleMessage through the
 * table filled by RegisterHandlers and are mostly delegated to the current state. Damage runs
 * Attack → target Hit → HitImpl → SendHit and Die, then OnDead. UpdateLogic drives every per-tick
 * timer and finally pushes the unit state to the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerSide;
using static Network.AI.Blackboard;
using Network.Client;
using Network.Client.Abilities;
using Network.Client.Consumable;
using Network.Client.DamageModifiers;
using Network.Client.Movement;
using Network.Client.PsiPower;
using Network.Client.Scores;
using Network.Client.States;
using ServerSide.Time;
using UnityEngine;
using GamePlay;
using GamePlay.Bezier;
using static GamePlay.Grenade;
using GamePlay.Sync;
using Network.Cheats;
using ServerSide.UserInfoComponents;
using Yarx;
using Assets.Scripts.Common;
using ServerData;
using static ServerSide.UserInfo;
using GamePlay.Audio;
using static Assets.Prototype.Gameplay.WaveDescription;

namespace Network.Client
{
    /// <summary>
    /// Shared base for human-controlled players and bots: many members branch on `this is
    /// Network.AI.Bot`, and the virtual members (SendByChannel, UnitShoot, Die, Reset,
    /// GetPveResurrectionSlot, OnStopMove, OnAnimatorEvent) are the points where subclasses change
    /// behaviour.
    /// </summary>
    public class Player : IDisposable, ISender, IFreezable, ISkillContainer, Network.AI.IUpdatable, IMecanimEventReceiver, IDeathHandler, IBulletFinishHandler, Network.AI.IHasUpdate
    {
        /// <summary>
        /// Chooses several branches: only Player gets the intro state, cutscene handling, psi power
        /// consumables, resurrection offers and asset-bundle waiting, while Enemy never receives a
        /// PlayerMovementController.
        /// </summary>
        public enum PlayerType
        {
            Enemy,
            Ally,
            Player
        }

        /// <summary>
        /// Stages of the resurrection offer machine stepped by UpdateResurrectState once per tick.
        /// </summary>
        private enum ResurrectState
        {
            None,
            WaitForDelay,
            WaitForUserChoise
        }

        /// <summary>
        /// Stream event names that a Unit publishes to have a message delivered to its owning
        /// client; OnSendMessage and OnSendUnreliableMessage only act when the unit is this
        /// player's CurrentUnit.
        /// </summary>
        public const string EVENT_SEND_MESSAGE = "Player.SendMessage";
        public const string EVENT_SEND_UNRELIABLE_MESSAGE = "Player.SendUnreliableMessage";
        /// <summary>
        /// Published on the main stream by LiveUp together with the resurrect-animation flag.
        /// </summary>
        public const string EVENT_REVIVED = "Network.Player.revived";
        /// <summary>
        /// Published on the server stream by SendHit for every applied hit, tagged with this game's
        /// layer.
        /// </summary>
        public const string EVENT_PLAYER_HIT = "Player.onHit";

        /// <summary>
        /// Static counter shared by every Player instance in the process; CreateUnit passes its
        /// value to InitDetructible and post-increments it, so each spawned unit gets a distinct
        /// id.
        /// </summary>
        private static int _nextDestructableId = 5555555;

        public readonly List<Player> Opponents = new List<Player>();

        /// <summary>
        /// Equipped weapons in the order from PlayerInfo; _weaponIndex selects the active one and
        /// the Weapon getter indexes this list directly, so at least one weapon must be loaded
        /// before Weapon is read.
        /// </summary>
        protected List<Weapon> _weapons = new List<Weapon>();
        protected List<ConsumableWrapper> _consumableWrappers = new List<ConsumableWrapper>();
        protected List<BaseAbility> _abilities = new List<Client.Abilities.BaseAbility>();

        protected int _weaponIndex;

        /// <summary>
        /// GameTime at which the active weapon became equipped; ApplyUsageTimeDiffToCurrentWeapon
        /// credits the elapsed time to that weapon and restarts the clock.
        /// </summary>
        private float _weaponEquipStartTime;

        private AutoUsingMedkit _autoUsingMedkit;

        private bool _isZoomed;

        private int _score;

        /// <summary>
        /// -1 means no client frame has been confirmed yet; Init and Restore reset it,
        /// OnConfirmState sets it from the client.
        /// </summary>
        private short _lastFrameIndex = -1;
        /// <summary>
        /// Active damage-over-time entries added by AddDamage; UpdateLogic drops an entry as soon
        /// as its Update call returns true.
        /// </summary>
        private List<Damage> _damages = new List<Damage>();

        /// <summary>
        /// Replaced wholesale by ReplaceConnection when the client reconnects; all outgoing
        /// messages pass through it.
        /// </summary>
        private ConnectionWrapper _connection;

        private bool _isReady;
        protected bool _isAssetBundlesLoaded;

        private ResurrectState _resurrectState;

        /// <summary>
        /// Message-type to handler table used by HandleMessage; filled by RegisterHandlers, which
        /// must run after the constructor because it reads CheatsController.
        /// </summary>
        private Dictionary<short, Action<short, BaseData>> _messageHandlers = new Dictionary<short, Action<short, BaseData>>();
        /// <summary>
        /// Current behaviour state; ChangeState always calls OnExit on the old one and OnEnter on
        /// the new one.
        /// </summary>
        private PlayerState _state;

        /// <summary>
        /// Incoming-damage scales applied in HitImpl: BulletDamageModifier for hits whose
        /// GrenadeType is None, CommonDamageModifier for everything else, and neither when the hit
        /// will resurrect the player.
        /// </summary>
        public float CommonDamageModifier = 1;
        public float BulletDamageModifier = 1;

        protected CompositeDisposable _subscriptions;

        /// <summary>
        /// _movementController exists from construction; _playerMovementController is created in
        /// CreateUnit only for non-Enemy players and stays null otherwise, which the null checks
        /// below rely on.
        /// </summary>
        protected MovementController _movementController;
        protected PlayerMovementController _playerMovementController;

        /// <summary>
        /// Created at the end of Init; SkipHpData dereferences it, so Hit and grenade damage need
        /// Init to have run.
        /// </summary>
        private DamageModifyController _damageModifyController;

        /// <summary>
        /// Reusable buffer returned by FindAllConsumables: every call clears and refills the same
        /// list, so a caller must not keep the result across another call.
        /// </summary>
        private List<BaseConsumable> _consumables = new List<BaseConsumable>();

        public int AvatarId;
        private Storage _storage;

        /// <summary>
        /// Saved by Freeze and restored by UnFreeze; Die clears it so a dead player is not put back
        /// into a pre-death state.
        /// </summary>
        private PlayerState _prevState;
        private FreezeController _freezeController;
        private PlayerInfo _playerInfo;

        private ExecutionerAbilityController _executionerAbilityController;

        private ChosenDeathAbilityController _chosenDeathAbilityController;
        /// <summary>
        /// Set when the chosen-death save is used in HitImpl; nothing in this class clears it, so
        /// the save happens at most once per Player instance.
        /// </summary>
        private bool _chosenAbilityApplied;
        /// <summary>
        /// GameTime until which IsInvulnerable reports true after LiveUp.
        /// </summary>
        private float _endInvulnerableTimeAfterRevive;
        private BaseConsumable _selectedMedpack;

        /// <summary>
        /// Construction order matters: the states exist before the first ChangeState,
        /// CheatsController exists before Init because weapon creation and Alive read it, and Init
        /// only runs when info is supplied, so without info the freeze and damage-modify
        /// controllers stay null.
        /// </summary>
        public Player(UnityEngine.Networking.NetworkConnection connection, PlayerInfo info, Game game, PlayerType playerType)
        {
            Type = playerType;
            CurrentGame = game;
            SortedPsiPowers = new List<BaseConsumable>();
            IsAiming = false;
            _connection = new ConnectionWrapper(connection);
            _weaponIndex = 0;
            Health = 0;
            FirePressed = false;
            HasTarget = false;
            ConsumableWrappers.Clear();
            Abilities.Clear();
            _storage = Storage.GetStorage();
            IsMechanical = false;
            IsArmored = false;
            _state = null;
            // PVP uses its own intro state; other modes walk the hero in at the configured hero
            // velocity.
            if (game.Mode == GameMode.PVP)
            {
                IntroState = new PvpIntroState(this);
            }
            else
            {
                IntroState = new IntroState(this, Storage.GetStorage().FightSettings.HeroVelocity);
            }
            StandState = new StandState(this);
            SitState = new SitState(this);
            StunState = new StunState(this);
            DeadState = new DeadState(this);
            MoveState = new MoveState(this);
            PsiState = new PsiState(this);
            EmptyState = new EmptyState(this);
            ChangeWeaponState = new ChangeWeaponState(this);
            ChosenDeathState = new ChosenDeathState(this);

            // Starts sitting; Init later switches human players to IntroState.
            ChangeState(SitState);
            CheatsController = CheatsControllerFactory.Create(this);

            _subscriptions = new CompositeDisposable();

            // These streams are shared by all players, so each handler filters by game layer or by
            // comparing units before acting.
            _subscriptions.Add(CommandsStreams.Server.Subscribe<Unit>("Unit.StopMove", OnStopMove));
            _subscriptions.Add(CommandsStreams.Server.Subscribe<GrenadeHit>("Grenade.Explosion", OnGrenadeExplosion));
            _subscriptions.Add(CommandsStreams.Server.Subscribe<PeriodDamageInfo>("Destructable.ApplyDamage", OnDestructableDamage));
            _subscriptions.Add(CommandsStreams.Server.Subscribe<Unit, BaseData>(EVENT_SEND_MESSAGE, OnSendMessage));
            _subscriptions.Add(CommandsStreams.Server.Subscribe<Unit, BaseData>(EVENT_SEND_UNRELIABLE_MESSAGE, OnSendUnreliableMessage));
            _subscriptions.Add(CommandsStreams.Server.Subscribe<Player, PsiSphere>("PsiSphere.EventCollectPsiSphere", OnCollectPsiSphere));

            // Only human players drop to the Down transition when a cutscene starts.
            if (Type == PlayerType.Player)
            {
                _subscriptions.Add(CommandsStreams.Main.Subscribe("CutScenePlayer.eventCutScenePlayStarted", Down));
                _subscriptions.Add(CommandsStreams.Main.Subscribe("TimelineCutScenePlayer.eventCutScenePlayStarted", Down));
            }

            // Debug hooks: set a consumable count on this player's unit, or hand this Player to a
            // callback when its unit matches.
            _subscriptions.Add(CommandsStreams.Debug.Subscribe<ServerData.Item, int, Unit>("Debug.SetUnitConsumable", SetConsumableCount));
            _subscriptions.Add(CommandsStreams.Debug.Subscribe<Unit, Action<Player>>("Debug.GetPlayer", (unit, action) =>
                {
                    if (CurrentUnit == unit)
                    {
                        action(this);
                    }
                }));

            // Each equipped weapon is registered in statistics with zero damage so it has an entry
            // even if it never deals any.
            if (info != null)
            {
                this.Init(info, Storage.GetStorage());
                CurrentGame.AddPlayer(this);

                foreach (var weapon in Weapons)
                {
                    this.GetStatistics().AddItemDamage(weapon.Id, 0);
                }
            }

            // The stun controller only receives a callback, so entering StunState is always done
            // here through ChangeState.
            StunController = new PlayerStunController(this, () => ChangeState(StunState));

            // Created after Init, so Init must not use the medkit or movement controllers.
            _autoUsingMedkit = new AutoUsingMedkit(this);
            _movementController = new MovementController(this);
            _movementController.InitializeDefaultDirection();
        }

        public int GameLayer
        {
            get { return CurrentGame.Layer; }
        }

        public Game CurrentGame
        {
            get;
            set;
        }

        public Weapon Weapon
        {
            get
            {
                return _weapons[_weaponIndex];
            }
        }

        public List<Weapon> Weapons
        {
            get
            {
                return _weapons;
            }
        }

        public string Id
        {
            get;
            private set;
        }

        public string Country
        {
            get;
            private set;
        }

        public float ReloadTime
        {
            get;
            set;
        }

        public Groups Group
        {
            get;
            set;
        }

        public bool IsAlly
        {
            get;
            set;
        }

        public int Level
        {
            get;
            set;
        }

        public int Health
        {
            get;
            protected set;
        }

        public int FullHealth
        {
            get;
            protected set;
        }

        public int PsiPower
        {
            get;
            protected set;
        }

        public float ConsumablesDamageModifier
        {
            get;
            protected set;
        }

        /// <summary>
        /// Fraction of full health, e.g. 75 / 100 = 0.75; with FullHealth still 0 before Init the
        /// float division gives NaN.
        /// </summary>
        public float NormalizedHealth
        {
            get { return Health / (float)FullHealth; }
        }

        public List<ConsumableWrapper> ConsumableWrappers
        {
            get
            {
                return _consumableWrappers;
            }
        }

        public List<BaseAbility> Abilities
        {
            get
            {
                return _abilities;
            }
        }

        public Unit CurrentUnit
        {
            get;
            private set;
        }

        public PlayerType Type
        {
            get;
            private set;
        }

        public ArmorInfo Armor
        {
            get;
            private set;
        }

        public Dictionary<string, int> Money
        {
            get;
            private set;
        }

        public float ResurrectTimer
        {
            get;
            private set;
        }

        public bool IsPsiPowerEnabled
        {
            get;
            private set;
        }

        public bool IsPriorityTarget
        {
            get;
            set;
        }

        public bool FirePressed
        {
            get;
            set;
        }

        public bool HasTarget
        {
            get;
            set;
        }

        public bool AttackOnlyPlayer
        {
            get;
            set;
        }
        
        public bool AttackBots
        {
            get;
            set;
        }

        public bool IsAiming
        {
            get;
            set;
        }

        public bool IsMechanical
        {
            get;
            set;
        }

        public bool IsArmored
        {
            get;
            set;
        }

        public virtual short LastFrameIndex
        {
            get
            {
                return _lastFrameIndex;
            }
            set
            {
                _lastFrameIndex = value;
            }
        }

        public float Timestamp
        {
            get;
            protected set;
        }

        public Player TargetPlayer
        {
            get;
            private set;
        }

        public float CurrentAngle
        {
            get
            {
                return _playerMovementController != null ? _playerMovementController.CurrentValue : 0;
            }
            set
            {
                if (_playerMovementController != null)
                {
                    _playerMovementController.SetCurrentValue(this, value);
                }
            }
        }

        public Dictionary<ConsumableType, SpawnableConsumable> SpawnableConsumables
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            set;
        }

        public string UnitPrefabPath
        {
            get;
            protected set;
        }

        public GameObject UnitPrefab
        {
            get;
            protected set;
        }

        public PlayerInfo PlayerInfo
        {
            get
            {
                return _playerInfo;
            }
        }

        public bool Alive
        {
            get
            {
                // The undead cheat keeps a player alive at zero or negative health.
                return Health > 0 || CheatsController.IsUndead;
            }
        }

        public bool Surrendered
        {
            get;
            set;
        }

        public bool WillResurrectAfterDeath
        {
            get;
            private set;
        }

        /// <summary>
        /// Only a dead human Player can buy a revive, while the fight's resurrect count is below
        /// the configured list length and the timer is under ResurrectTime; e.g. with three
        /// configured entries and two used, one more is allowed.
        /// </summary>
        public bool CanBuyResurrection
        {
            get
            {
                if (Type != PlayerType.Player || Alive)
                {
                    return false;
                }

                var storage = Storage.GetStorage();
                var statistics = GetStatistics();
                var isResAvailable = statistics.ResurrectsCount < storage.FightSettings.Resurrects.Count;
                return isResAvailable && ResurrectTimer < storage.FightSettings.ResurrectTime.TotalSeconds;
            }
        }

        public virtual int SoundProfileId
        {
            get { return 0; }
        }

        public UnityEngine.Networking.NetworkConnection Connection
        {
            get {
            return _connection.GetConnection();
        }
        }

        public bool Disconnected
        {
            // Bots are never reported disconnected, and a null connection is not treated as
            // disconnected.
            get {
            return Connection != null && !Connection.isConnected && !(this is Network.AI.Bot);
        }
        }

        public float ReconnectTimeout
        {
            get;
            set;
        }

        public PlayerStunController StunController { get; private set; }
        public ICheatsController CheatsController { get; private set; }

        public PlayerState CurrentState
        {
            get { return _state; }
        }

        public PlayerState IntroState { get; protected set; }
        public PlayerState StandState { get; protected set; }
        public PlayerState SitState { get; protected set; }
        public PlayerState StunState { get; protected set; }
        public PlayerState PsiState { get; protected set; }
        public PlayerState DeadState { get; protected set; }
        public PlayerState MoveState { get; protected set; }
        public PlayerState EmptyState { get; protected set; }
        public PlayerState ChangeWeaponState { get; protected set; }
        public PlayerState ChosenDeathState { get; protected set; }

        public MapPoint.SlotData CurrentSlot
        {
            get
            {
                return _movementController.Context.CurrentSlot;
            }
            set
            {
                _movementController.Context.CurrentSlot = value;
            }
        }

        public MapPoint.SlotData NextSlot
        {
            get
            {
                return _movementController.Context.NextSlot;
            }
        }

        public OrientationType OrientationMode
        {
            get
            {
                return _movementController.Context.OrientationMode;
            }
            set
            {
                _movementController.Context.OrientationMode = value;
            }
        }

        public virtual bool CanChangePose
        {
            get { return true; }
        }

        public bool CanStand
        {
            // Both pose checks read CurrentUnit, so they need a spawned unit.
            get { return CurrentUnit.CurrentPose == Pose.Stand || CanChangePose; }
        }

        public bool CanSit
        {
            get { return CurrentUnit.CurrentPose == Pose.Sit || CanChangePose; }
        }

        public PlayerStatistics GetStatistics()
        {
            // Statistics live in the game keyed by player Id, so this only works after Init set
            // Id.
            return CurrentGame.GetPlayerStatistics(this.Id);
        }

        public void ReplaceConnection(UnityEngine.Networking.NetworkConnection connection)
        {
            _connection = new ConnectionWrapper(connection);
        }
 
        /// <summary>
        /// Every player receives this event; comparing units picks out the collector, and the level
        /// is capped at the number of configured psi spells.
        /// </summary>
        private void OnCollectPsiSphere(Player player, PsiSphere sphere)
        {
            if (this.CurrentUnit == player.CurrentUnit && this.PsiPower < _storage.PsiSettings.Spells.Count)
            {
                PsiPower++;
                CurrentGame.Broadcast(PsiPowerData.MsgType, PsiPowerData.Create(this.Id, PsiPower));
            }
        }

        /// <summary>
        /// Clearing first makes repeated calls safe, since Dictionary.Add throws on a duplicate
        /// key.
        /// </summary>
        public void RegisterHandlers()
        {
            _messageHandlers.Clear();

            _messageHandlers.Add(MsgType.Ready, OnReadyMessage);
            _messageHandlers.Add(MsgType.Exit, OnExitMessage);
            _messageHandlers.Add(MsgType.Surrendering, OnSurrenderingMessage);
            _messageHandlers.Add(MsgType.AssetBundlesLoaded, OnAssetBundlesLoaded);
            _messageHandlers.Add(MsgType.ConfirmState, OnConfirmState);
            _messageHandlers.Add(MsgType.WeaponChange, OnWeaponChangeMessage);
            _messageHandlers.Add(MsgType.Reload, OnReloadMessage);
            _messageHandlers.Add(MsgType.UseConsumable, OnUseConsumableMessage);
            _messageHandlers.Add(MsgType.TargetRay, OnTargetRayMessage);
            _messageHandlers.Add(MsgType.Fire, OnFireMessage);
            _messageHandlers.Add(MsgType.Hide, OnHideMessage);
            _messageHandlers.Add(MsgType.PsiBallTarget, OnSetPsiBallTarget);
            _messageHandlers.Add(MsgType.Move, OnMoveMessage);
            _messageHandlers.Add(MsgType.StopMove, OnStopMoveMessage);
            _messageHandlers.Add(MsgType.Respawn, OnRespawnMessage);
            _messageHandlers.Add(MsgType.GameEvent, OnGameEventMessage);
            _messageHandlers.Add(MsgType.GrenadeAiming, OnGrenadeAimingMessage);
            _messageHandlers.Add(MsgType.CancelGrenadeAiming, OnCancelGrenadeAimingDataMessage);
            _messageHandlers.Add(MsgType.ChatMessage, OnChatMessage);
            _messageHandlers.Add(MsgType.ChatSticker, OnChatSticker);
            // Cheat commands go straight to the cheats controller created in the constructor.
            _messageHandlers.Add(MsgType.Cheat, CheatsController.OnCheatCommand);
            _messageHandlers.Add(MsgType.GrenadeTarget, OnGrenadeTarget);
            _messageHandlers.Add(MsgType.SelectActiveConsumable, OnSelectActiveConsumableData);
            _messageHandlers.Add(MsgType.LockTarget, OnLockTarget);
            _messageHandlers.Add(MsgType.UnlockTarget, OnUnlockTarget);
            _messageHandlers.Add(MsgType.EnableExhausted, OnEnableExhausted);
            _messageHandlers.Add(MsgType.DisableExhausted, OnDisableExhausted);
        }

        public ConsumableWrapper MedpacksWrapper
        {
            get
            {
                // Null when the player has no first-aid kits at all.
                return FindConsumableWrapperByType(ConsumableType.FirstAidKit);
            }
        }

        public ConsumableWrapper FindConsumableWrapperByType(ConsumableType type)
        {
            return ConsumableWrappers.Find(wrapper => wrapper.Type == type);
        }

        public List<BaseConsumable> FindAllConsumables()
        {
            // Flattens all wrappers into the shared _consumables buffer, wrapper order first and
            // inner order second.
            _consumables.Clear();
            foreach (var consumableWrapper in ConsumableWrappers)
            {
                _consumables.AddRange(consumableWrapper.InnerConsumables);
            }
            return _consumables;
        }

        private void OnSelectActiveConsumableData(short msgId, BaseData baseData)
        {
            var data = baseData as SelectActiveConsumableData;
            if (data == null)
            {
                return;
            }
            // Only a known medpack with Count above zero can be selected; other requests leave the
            // selection unchanged.
            var consumable = MedpacksWrapper.InnerConsumables.Find(c => c.Id == data.ItemId);
            if (consumable != null && consumable.Count > 0)
            {
                MedpacksWrapper.SelectedConsumable = consumable;
            }
        }

        private void OnLockTarget(short msgId, BaseData baseData)
        {
            HasTarget = true;
        }

        private void OnUnlockTarget(short msgId, BaseData baseData)
        {
            HasTarget = false;
        }

        private void OnEnableExhausted(short msgId, BaseData baseData)
        {
            if (CurrentUnit != null)
            {
                CurrentUnit.SetExhausted(true);
            }
        }

        private void OnDisableExhausted(short msgId, BaseData baseData)
        {
            if (CurrentUnit != null)
            {
                CurrentUnit.SetExhausted(false);
            }
        }

        private void OnGrenadeTarget(short msgId, BaseData data)
        {
            var target = data as GrenadeTargetData;
            if (target == null)
            {
                return;
            }
            // The target is applied to every active consumable, with an optional immediate fire;
            // grenade aiming statistics are recorded only for grenades.
            foreach (var consumable in FindAllConsumables())
            {
                if (consumable.IsActive)
                {
                    consumable.Target = target.Target;
                    consumable.TargetUnitId = target.UnitId;
                    if (target.AutoFire)
                    {
                        consumable.OnFire(this);
                    }

                    if (consumable.Type != ConsumableType.Grenade)
                    {
                        continue;
                    }

                    var statistics = GetStatistics();
                    statistics.AddGrenadeStatistics(target.AimingType, target.AimingDuration);
                }
            }
        }

        private void OnChatSticker(short msgId, BaseData data)
        {
            CurrentGame.Broadcast(msgId, data as ChatStickerData);
        }

        private void OnChatMessage(short msgId, BaseData data)
        {
            CurrentGame.Broadcast(msgId, data as ChatMessageData, player => player.Group == Group);
        }

        public void OnAssetBundlesLoaded(short msgId, BaseData baseData)
        {
            // Records this player's own flag before the game re-checks overall loading.
            _isAssetBundlesLoaded = true;
            CurrentGame.AssetBundlesLoaded();
        }

        private void OnGrenadeAimingMessage(short msgId, BaseData baseData)
        {
            if (CurrentGame != null && baseData is GrenadeAimingData)
            {
                CurrentGame.Broadcast(msgId, (GrenadeAimingData)baseData);
            }
        }

        private void OnCancelGrenadeAimingDataMessage(short msgId, BaseData baseData)
        {
            // A consumable already in use cannot be cancelled; otherwise every active consumable
            // is stopped without starting its cooldown.
            var activeConsumable = FindAllConsumables().Find(consumable => consumable.IsActive);
            if (activeConsumable != null && activeConsumable.IsInUsing)
            {
                return;
            }
            StopConsumables(false);
        }

        private void OnGameEventMessage(short msgId, BaseData baseData)
        {

        }

        /// <summary>
        /// Spawning is asynchronous: everything in the lambda, including callback, runs only once
        /// SpawnManager delivers the GameObject, so CurrentUnit stays null until then.
        /// </summary>
        public void CreateUnit(MapPoint.SlotData slot, string name, bool immediately, Action callback, BotData botData = null)
        {
            SpawnManager.Create(UnitPrefab, go =>
            {
                CurrentUnit = go.GetComponent<Unit>();
                CurrentUnit.State.Init(this);

                // The root and every child collider, inactive ones included, are moved to the
                // game's layer so the whole unit shares it.
                var layer = CurrentGame.Layer;
                go.layer = layer;
                
                var colliders = go.GetComponentsInChildren<Collider>(true);
                foreach (var col in colliders)
                {
                    col.gameObject.layer = layer;
                }

                CurrentUnit.SetMecanimEventReceiver(this);
                CurrentUnit.SetDeathHandler(this);
                CurrentUnit.SetPositionAndRotation(slot.Transform.position, slot.Transform.rotation);
                
                Game.SpawnObject(CurrentGame.Layer, CurrentUnit);
                
                var smoothTransformComponent = go.GetComponent<SmoothTransform>();
                if (smoothTransformComponent != null)
                {
                    smoothTransformComponent.CanRollback = true;
                }
                        
                // Bot-only settings fall back to defaults for humans: no camera expand, Common
                // rank, aiming velocity 0, and always blocking the fight finish.
                bool canExpandCamera = botData != null && botData.Info.ExpandCamera;
                var unitRank = botData?.Rank ?? ServerData.Bot.RankE.Common;
                bool blockFightFinish = botData == null || !botData.StorageBot.NotBlockFightFinish;
                this.CurrentUnit.State.Static.UpdateValue(new UnitStaticState
                {
                    PlayerId = Id,
                    Name = name,
                    Type = Type,
                    Rank = unitRank,
                    Group = Group,
                    ExpandCamera = canExpandCamera,
                    BlockFightFinish = blockFightFinish,
                    AimingVelocity = botData != null ? botData.StorageBot.AimingVelocity : 0f
                }, false);

                CurrentUnit.Init();

                foreach (var weapon in Weapons)
                {
                    CurrentUnit.AddWeapon(weapon);
                }

                // The two-weapon state is only published when exactly two weapons are equipped.
                if (Weapons.Count == 2)
                {
                    CurrentUnit.State.Weapons.UpdateValue(new UnitWeapons(Weapons), false);
                }

                // The id comes from the static counter; a unit without a destructible part returns
                // null and is not added to the world.
                var destructible = CurrentUnit.InitDetructible(_nextDestructableId++);

                if (destructible != null)
                {
                    CurrentGame.World.Destructibles.Add(destructible);
                }

                CurrentUnit.UpdateAnimatorWeaponType();
                CurrentUnit.SetConsumableActive(ConsumableType.None);

                // The armor's special ability is applied only when the equipped item really is
                // armor.
                bool armorItemIsArmor = Armor != null && Armor.Item != null && Armor.Item.TypeIsArmor();                   
                if (armorItemIsArmor)
                { 
                    CurrentUnit.UpdateSpecialAbilityState(Armor.Item.TypeAsArmor().SpecialAbility);
                }

                // The movement context must point at the new unit and slot before a movement
                // controller or state moves it.
                _movementController.Context.CurrentUnit = CurrentUnit;
                _movementController.Context.CurrentSlot = slot;

                if (this.Type != PlayerType.Enemy)
                {
                    _playerMovementController = new PlayerMovementController(this);
                }

                // The unit's state and the UnitData message go out before the executioner ability
                // and the caller's callback run.
                CurrentUnit.State.SendState(CurrentGame);
                SendUnitInit();

                CreateExecutionerAbility();

                callback.Invoke();
            }, immediately);
        }

        /// <summary>
        /// Sends the fight start, the active weapon, then one ammo message per weapon index so the
        /// client can fill its weapon slots.
        /// </summary>
        public void SendStartGame(int fightIndex)
        {
            Send(StartGameData.MsgType, StartGameData.Create(CurrentGame.Mode, CurrentGame.GameType, CurrentGame.BaseFightId, Weapon.Type, fightIndex));

            Send(MsgType.WeaponChange, WeaponChangeData.Create(Weapons.IndexOf(Weapon), Weapon.Type));

            for (int i = 0; i < Weapons.Count; i++)
            {
                Send(AmmoCountData.MsgType, AmmoCountData.Create(i, Weapons[i]));
            }
        }

        public void SendConsumablesState()
        {
            // Each consumable is reset before its count is sent, so the client always starts from
            // fresh state.
            foreach (var consumable in FindAllConsumables())
            {
                consumable.Reset();
                Send(MsgType.SetConsumable, ConsumableData.Create(consumable.Id, consumable.Type, consumable.Count));
            }
        }

        /// <summary>
        /// Starts the reconnect countdown that UpdateLogic runs; the unit is marked AFK, frozen
        /// effects and movement are cleared, and active consumables stop without cooldown.
        /// </summary>
        public void Disconnect()
        {
            var storage = Storage.GetStorage();
            ReconnectTimeout = storage.PvpSettings.ReconnectTimeout;
            if (CurrentUnit != null)
            {
                CurrentUnit.SetAfk(true);
                CurrentUnit.SetConsumableActive(ConsumableType.None);
                CurrentUnit.Unfreeze();
                if (IsMoving)
                {
                    this.StopMove(true);
                }
            }
            StopConsumables(false);
        }

        /// <summary>
        /// ReconnectTimeout -1 stops the countdown because UpdateLogic only counts down positive
        /// values; LastFrameIndex -1 lets the next ConfirmState start fresh.
        /// </summary>
        public void Restore()
        {
            ReconnectTimeout = -1;

            LastFrameIndex = -1;

            if (CurrentUnit == null)
            {
                return;
            }

            CurrentGame.SpawnAndSendUnits(this);
            SendUnitInit();

            CurrentUnit.SetAfk(false);

            Send(MsgType.Health, HealthData.Create(Id, Health, NormalizedHealth, false));

            if (CurrentGame.Mode != GameMode.PVP)
            {
                return;
            }

            // PVP only: the returning client is told which heroes are dead (death count 0) and
            // given the score for the heroes still alive.
            var aliveHeroes = new HashSet<Player>();
            foreach (Player player in CurrentGame.Players)
            {
                if (player.Type == PlayerType.Player)
                {
                    if (player.Alive)
                    {
                        aliveHeroes.Add(player);
                    }
                    else
                    {
                        Send(DeathData.MsgType, DeathData.Create(player.Id, 0));
                    }
                }
            }

            Send(PvpScoreUpdateData.MsgType, PvpScoreUpdateData.Create(aliveHeroes));
        }
    
        private void SendUnitInit()
        {
            Send(UnitData.MsgType, UnitData.Create(Id, Quaternion.identity, (int)Group, CurrentGame.Mode));
        }

        public void StartRunAnimation()
        {
            _movementController.AnimatorSetRunning(true);
        }
    
        /// <summary>
        /// The stun animation value comes from the last stun type the stun controller recorded;
        /// StopStunAnimation resets it to 0.
        /// </summary>
        public void StartStunAnimation()
        {
            CurrentUnit.StunState = StunController.LastStunType.CurrentValue;
        }

        public void StopStunAnimation()
        {
            CurrentUnit.StunState = 0;
        }

        /// <summary>
        /// Area damage from a destructible: ignored on other layers, without a unit or when dead;
        /// otherwise a physical hit with weapon id -1 is applied if the unit lies strictly inside
        /// the radius.
        /// </summary>
        private void OnDestructableDamage(PeriodDamageInfo periodDamageInfo)
        {
            if (CurrentGame.Layer != periodDamageInfo.Layer || CurrentUnit == null || !Alive)
            {
                return;
            }
            if (Vector3.Distance(periodDamageInfo.Position, CurrentUnit.transform.position) < periodDamageInfo.Radius)
            {
                var damage = new Damage(DamageTypeCode.Physical, TypeE.None, BodyParts.None, 0, 0);
                var hitData = HpData.Create(FullHealth, periodDamageInfo.Damage, damage, Health, periodDamageInfo.OwnerId, Id, -1, PlayerType.Enemy);
                Hit(hitData);
            }
        }

        public void OnGrenadeExplosion(GrenadeHit hit)
        {
            if (CurrentGame.Layer != hit.Layer || CurrentUnit == null || !Alive)
            {
                return;
            }

            // Explosions from this player's own psi ball never hurt the owner.
            if (hit.PlayerId == Id && hit.DamageType == DamageTypeCode.PsiPower)
            {
                return;
            }

            // Missiles hit every Red-group player whatever the distance; other explosions need the
            // unit inside the cylindrical radius.
            var isMissile = hit.GrenadeType == TypeE.Missile;
            var dist = CurrentUnit.GetDistanceToCylindricExplosion(hit.Position, hit.Height);
            if (dist <= hit.Radius || (isMissile && Group == Groups.Red))
            {
                var damagePosition = CurrentUnit.HpBarBone != null ? CurrentUnit.HpBarBone.position + new Vector3(0, CurrentUnit.HpBarOffset, 0)
                                                                   : CurrentUnit.transform.position;
                // Inside CriticalRadius the explosion's critical multiplier applies, otherwise 1.
                var criticalMultiplier = dist < hit.CriticalRadius ? hit.CriticalMultiplier : 1;
                // This runs once per player hit, so a non-missile first explosion credits the
                // thrower's grenade statistics once for each victim.
                if (!isMissile && hit.IsFirstExplosion)
                {
                    CurrentGame.GetPlayerStatistics(hit.PlayerId).AddGrenadeStatistics(criticalMultiplier);
                }

                int damage = hit.Damage;
                // Missiles hitting a bot deal a configured fraction of its full health when that
                // fraction is positive, e.g. FullHealth 400 with 0.25 gives 100.
                var bot = this as Network.AI.Bot;
                if (isMissile && bot != null)
                {
                    var healthPercent = _storage.GetLauncherDamage((int)bot.Description.Rank);
                    if (healthPercent > 0)
                    {
                        damage = (int)(FullHealth * healthPercent);
                    }
                }

                // The first blast or any missile deals direct damage; later ticks only apply
                // burning effects.
                if (hit.IsFirstExplosion || isMissile)
                {
                    var data = HpData.CreateGrenadeExplosion(hit, damage, criticalMultiplier, FullHealth, Health, Id, this as Network.AI.Bot, damagePosition);
                    Hit(data);
                }
                else if (IsArmored && hit.DamageType == DamageTypeCode.Acid || !IsArmored && hit.DamageType == DamageTypeCode.Fire)
                {
                    // Body part for the damage-over-time entry: body by default, legs when
                    // armored, armor when mechanical, with mechanical taking precedence.
                    BodyParts criticalPart = BodyParts.body;
                    if (IsArmored)
                    {
                        criticalPart = BodyParts.legs;
                    }
                    if (IsMechanical)
                    {
                        criticalPart = BodyParts.armor;
                    }

                    // Falls back to the hit's own Id when no weapon id is set.
                    var weaponId = (hit.WeaponId != -1) ? hit.WeaponId : hit.Id;
                    var damageInfo = new Damage(hit.DamageType, hit.GrenadeType, criticalPart, 0, damage);
                    var data = HpData.Create(FullHealth, damage, damageInfo, Health, hit.PlayerId, Id, weaponId, Player.PlayerType.Enemy, true);
                    Player owner = CurrentGame.Players.Find(player => data.OwnerId == player.Id);
                    // The damage-modify controller may veto the hit before any damage-over-time is
                    // queued.
                    if (!SkipHpData(owner, data))
                    {
                        AddDamage(hit.PlayerId, damageInfo, weaponId);
                    }
                }
            }
        }

        public void RemoveUnit()
        {
            if (CurrentUnit != null)
            {
                Game.UnspawnObject(CurrentGame.Layer, CurrentUnit);
                CurrentUnit.RemoveWeapons();
                CurrentUnit = null;
            }
        }

        /// <summary>
        /// Order: stop the controller, optionally release the slot being moved to, turn the client
        /// toward the current slot's orientation, let the state react, then call the subclass hook.
        /// </summary>
        public void StopMove(bool freeTargetSlot = false)
        {
            _movementController.Stop();
            if (freeTargetSlot)
            {
              _movementController.FreeNextSlot();
            }
            if (CurrentSlot != null)
            {
                var orientation = CurrentSlot.Point.transform.rotation;
                Send(SendTargetRayData.MsgType, SendTargetRayData.Create(true, orientation, false));
            }
            _state.StopMove(this);
          
            OnStopMove();
        }

        public virtual void OnActionCompleted()
        {
            // Consumables are told that an animation action (for example a grenade throw) has
            // finished.
            FindAllConsumables().ForEach(consumable => consumable.CompleteAction(this));
        }

        /// <summary>
        /// A psi ball that hit something becomes an explosion on the server stream, so every player
        /// on the layer handles it through OnGrenadeExplosion, and the PsiPower damage type lets
        /// the owner skip itself.
        /// </summary>
        public void OnPsiBulletFinish(PsiBallBullet bullet)
        {
            if (bullet.IsHitted)
            {
                var hit = new GrenadeHit(bullet.WeaponId, 
                                              bullet.PhysicsPosition,
                                              bullet.ExplosionRadius * 2,
                                              bullet.ExplosionRadius,
                                              0,
                                              0,
                                              CurrentGame.Layer,
                                              (int)bullet.ExplosionDamage,
                                              Id,
                                              TypeE.None,
                                              0,
                                              DamageTypeCode.PsiPower,
                                              false);
                // WeaponId is set explicitly after construction so OnGrenadeExplosion uses it
                // instead of the hit's Id.
                hit.WeaponId = bullet.WeaponId;
                CommandsStreams.Server.OnNext("Grenade.Explosion", hit);
            }     
        }

        /// <summary>
        /// Ordinary bullets damage on hit; explosive bullets damage only when EnableBulletDamage is
        /// set and may then spawn an explosion.
        /// </summary>
        public void OnBulletFinish(Bullet bullet)
        {  
            var explosiveBullet = bullet.gameObject.GetComponent<ExplosiveBullet>();
            var shouldDamage = explosiveBullet == null || explosiveBullet.EnableBulletDamage;

            Player hittedPlayer = null;

            if (bullet.IsHitted && shouldDamage)
            {
                var hitCollider = bullet.HitCollider;

                var hitObject = hitCollider.gameObject;
                var targetUnit = hitObject.GetComponentInParent<Unit>();
                var destructiblePart = hitObject.GetComponentInParent<DestructablePart>();
                if (destructiblePart == null)
                {
                    destructiblePart = hitObject.GetComponent<DestructablePart>();
                }

                // Destructible parts take precedence; only when the hit is not handled as a
                // destructible does the bullet damage a player.
                if (!DamageDestructible(destructiblePart, targetUnit, hitCollider, bullet))
                {
                    hittedPlayer = DamagePlayer(targetUnit, hitCollider, bullet);
                }
            }

            // No explosion for plain bullets or without a unit; with ExplodeOnKill set, a hit
            // player who survived also prevents it.
            if (explosiveBullet == null || CurrentUnit == null || (hittedPlayer != null && hittedPlayer.Alive && explosiveBullet.ExplodeOnKill))
            {
                return;
            }

            var pos = bullet.PhysicsPosition;
            // Explosion damage is the active weapon's special damage at distance 0, and the
            // grenade starts and ends at the bullet's position.
            var gd = explosiveBullet.GetGrenadeData(pos, this.Weapon.GetDamage(0, true, BodyParts.None).ShortDamage);
            gd.WeaponId = bullet.WeaponId;
            CurrentUnit.ThrowGrenade(pos, pos, gd, false, explosiveBullet.GrenadePrefab, false, true);
        }

        /// <summary>
        /// Returns true when the hit was consumed by a destructible, false to let DamagePlayer
        /// handle it.
        /// </summary>
        private bool DamageDestructible(DestructablePart destructiblePart, Unit targetUnit, Collider collider, Bullet bullet)
        {
            if (destructiblePart == null)
            {
                return false;
            }
            // A part belonging to a same-group unit is not damaged here; the hit falls through to
            // DamagePlayer, whose Attack ignores same-group targets.
            bool isLinkedAlly = false; 
            if (targetUnit != null && this.CurrentUnit != null)
            {
                Player player = CurrentGame.Players.Find(p => p.Id == targetUnit.Id);
                if (player != null && player.Group == this.Group)
                {
                    isLinkedAlly = true;
                }
            }

            if (isLinkedAlly) {
                return false;
            }

            var gameOb = collider.gameObject;
            var destructibleComponent = gameOb.GetComponentInParent<Destructable>();
            if (destructibleComponent == null)
            {
                destructibleComponent = gameOb.GetComponent<Destructable>();
            }
            if (destructibleComponent == null)
            {
                return false;
            }
            
            // Damage uses the bullet's travel distance and special flag; the part counts as shot
            // off when its health has reached zero after the damage.
            int damage = this.Weapon.GetDamage(bullet.Distance, bullet.IsSpecial, BodyParts.general).ShortDamage;
            var targetId = targetUnit != null ? targetUnit.Id : string.Empty;
            CurrentGame.ApplyDamageToDestructable(this.Id, targetId, destructibleComponent.Id, destructiblePart, damage, bullet.PhysicsPosition);
            if (destructiblePart.Health <= 0)
            {
                this.GetStatistics().ShotBodyParts++;
            }
            return true;
        }

        private Player DamagePlayer(Unit targetUnit, Collider collider, Bullet bullet)
        {
            // Colliders tagged "critical" count as headshots; anything else is a body hit.
            var critical = collider.gameObject.tag == "critical" ? BodyParts.critical : BodyParts.body;
            var headShot = critical == BodyParts.critical;
            // Shooting your own unit does nothing; TargetPlayer is remembered even when no player
            // matches, and Attack ignores the null.
            if (targetUnit != null && targetUnit.Id != Id)
            {
                TargetPlayer = CurrentGame.Players.Find(player => player.Id == targetUnit.Id);
                Attack(TargetPlayer, headShot, critical, bullet, bullet.IsSpecial, false, bullet.StunParameter);
                return TargetPlayer;
            }
            return null;
        }

        public bool IsInvulnerable()
        {
            // A player without a unit counts as invulnerable, as does an immortal unit or one
            // still inside the post-revive window.
            var isInvulnerable = CurrentUnit == null || CurrentUnit.IsImmortal || (_endInvulnerableTimeAfterRevive > GameTime.Time);
            return isInvulnerable;
        }

        /// <summary>
        /// Damage is computed from the active weapon with the bullet's distance, or 0 without a
        /// bullet (melee, chain attacks).
        /// </summary>
        public void Attack(Player targetPlayer, bool headShot, BodyParts bodyPart, Bullet bullet, bool isSpecial = false, bool isMeleeAttack = false, int stun = 0)
        {
            var distance = bullet != null ? bullet.Distance : 0;
            Damage damage = Weapon.GetDamage(distance, isSpecial, bodyPart, targetPlayer);
            Attack(damage, targetPlayer, headShot, bullet, isMeleeAttack, false, stun);
        }

        public void Attack(Damage damage,
                           Player targetPlayer,
                           bool headShot,
                           Bullet bullet,
                           bool isMeleeAttack = false,
                           bool isExecutionerDamage = false,
                           int stun = 0)
        {
            // Friendly fire, missing targets and targets without a unit are ignored.
            if (targetPlayer == null || targetPlayer.Group == Group || targetPlayer.CurrentUnit == null)
            {
                return;
            }

            var weaponId = bullet != null ? bullet.WeaponId : -1;
            var critical = UnityEngine.Random.value < Weapon.CritChance;
            int resultDamage = damage.ShortDamage;
            float critMultiplier = Weapon.CritMultiplier;
            float hitMultiplier = Weapon.HitMultiplier;
            // Armored targets shrink both multipliers by DAMAGE_REDUCTION_CRIT percent; e.g. 20
            // turns a headshot 2.0 into 1.6 and a crit 1.5 into 1.2.
            if (targetPlayer.Armor != null)
            {
                var damageReduction = 1 - targetPlayer.GetTotalSkillValue("DAMAGE_REDUCTION_CRIT") / 100;
                critMultiplier *= damageReduction;
                hitMultiplier *= damageReduction;
            }
            // Bonuses add rather than multiply: headshot 1.6 plus crit 1.2 gives 1 + 0.6 + 0.2 =
            // 1.8, so 40 base damage becomes 72.
            float multiplier = 1;
            multiplier += headShot ? hitMultiplier - 1 : 0;
            multiplier += critical ? critMultiplier - 1 : 0;

            if (isMeleeAttack)
            {
                multiplier *= 1 - targetPlayer.GetTotalSkillValue("DAMAGE_REDUCTION_MELEE") / 100;
            }

            resultDamage = Mathf.RoundToInt(resultDamage * multiplier);

            // Long damage starts a damage-over-time entry on the target in addition to this direct
            // hit.
            if (damage.LongDamage > 0)
            {
                targetPlayer.AddDamage(Id, damage, weaponId);
            }

            // Bots add the group damage bonus and then their action modifier; for humans the
            // blank-shot cheat zeroes damage and one-shot makes it equal to the target's health.
            var bot = this as Network.AI.Bot;
            if (bot != null)
            {
                var groupDamageBonus = CurrentGame.GetGroupDamageBonus(bot);
                resultDamage += (int)(groupDamageBonus * resultDamage);
                resultDamage = Mathf.RoundToInt(resultDamage * bot.ActionDamageModifier);
            }
            else if (CheatsController.IsBlankShot)
            {
                resultDamage = 0;
            }
            else if (CheatsController.IsOneShot)
            {
                resultDamage = targetPlayer.Health;
            }

            // Reports the hit as a percentage of the target's full health, e.g. 72 of 400 is 18,
            // plus whether the target survives it.
            FixateDamage(resultDamage * 100f / targetPlayer.FullHealth, resultDamage < targetPlayer.Health, targetPlayer, bullet);

            HpData data = HpData.Create(targetPlayer.FullHealth,
                                        resultDamage,
                                        damage,
                                        targetPlayer.Health,
                                        Id,
                                        targetPlayer.Id,
                                        weaponId,
                                        PlayerType.Enemy);
            // `bullet ?` uses UnityEngine.Object's bool conversion; without a bullet the target's
            // and attacker's unit positions are used instead, so the attacker's unit must exist.
            data.Position = bullet ? bullet.PhysicsPosition : targetPlayer.CurrentUnit.transform.position;
            data.IsCritical = critical;
            data.Counter = bullet ? bullet.Counter : 0;
            data.ForcePosition = bullet ? bullet.ForcePosition : CurrentUnit.transform.position;
            data.ProjectilesCount = bullet ? bullet.ProjectilesCount : 0;
            data.IsMeleeAttack = isMeleeAttack;
            data.IsExecutionerAbilityDamage = isExecutionerDamage;
            data.Stun = stun;

            targetPlayer.Hit(data);
        }

        /// <summary>
        /// Plays the target unit's damage reaction only for bullet hits that have a collider.
        /// </summary>
        private void FixateDamage(float damagePercent, bool isAlive, Player targetPlayer, Bullet bullet)
        {
            if (bullet == null || bullet.HitCollider == null)
            {
                return;
            }
            var reaction = targetPlayer.CurrentUnit.DamageReaction;
            if (reaction != null)
            {
                reaction.Invoke(damagePercent, isAlive, bullet.HitCollider, targetPlayer);
            }
        }

        private void OnMoveMessage(short msgType, BaseData baseData)
        {
            var data = baseData as MoveData;
            if (data == null)
            {
                return;
            }

            // Moving while zoomed with an empty magazine drops the zoom.
            if (CurrentUnit.State.Zoomed.Value && this.Weapon.Ammo == 0)
            {
                CurrentUnit.Zoom(false);
            }

            if (_playerMovementController != null)
            {
                _playerMovementController.AddState(this, data);
            }
        }

        private void OnStopMoveMessage(short msgType, BaseData baseData)
        {
            var data = baseData as StopMoveData;
            if (data == null)
            {
                return;
            }

            // Only clears the running animation flag; the movement itself is stopped elsewhere.
            if (CurrentUnit != null)
            {
                CurrentUnit.SetIsRunning(false);
            }
        }

        private void OnConfirmState(short msgType, BaseData baseData)
        {
            var data = baseData as ConfirmStateData;
            // Records the latest client frame; once Timestamp is positive UpdateLogic advances it
            // every tick.
            LastFrameIndex = data.Index;
            Timestamp = data.Timestamp;
        }

        /// <summary>
        /// This player pays for a same-group teammate (or itself) to be revived, but only during a
        /// running game and only if the target has a unit and is dead.
        /// </summary>
        private void OnRespawnMessage(short msgType, BaseData baseData)
        {
            var data = baseData as RespawnData;
            if (data == null || !CurrentGame.IsRun)
            {
                return;
            }
            
            var player = CurrentGame.Players.Find(p => p.Id == data.PlayerId);
            if (player == null || player.Group != Group || player.CurrentUnit == null || player.Alive)
            {
                return;
            }

            var storage = Storage.GetStorage();

            var statistics = GetStatistics();
            // The price tier uses the payer's resurrect count, while LiveUp increments the revived
            // player's count.
            var resurrectPrice = storage.GetResurrectPrice(statistics.ResurrectsCount);
            var hasFreeRes = HasFreeResurrections();

            if (!HasEnoughMoney(resurrectPrice) && !hasFreeRes)
            {
                return;
            }

            // The payer's own offer machine is reset.
            _resurrectState = ResurrectState.None;

            // A free daily revive bumps the DAILY_RESURECTIONS counter instead of spending money.
            if (hasFreeRes)
            {
                var resCount = GetTotalSkillValue("DAILY_RESURECTIONS");
                SetTotalSkillValue("DAILY_RESURECTIONS", resCount + 1);
            }
            else
            {
                statistics.SpendMoney(resurrectPrice);
            }

            player.LiveUp(this, GetHealthAfterResurrection());
            this.CurrentGame.OnAlivePlayersCountChanged();
        }

        /// <summary>
        /// Each currency is checked as balance minus money already spent this fight; e.g. 100 held,
        /// 30 spent, price 80 fails since 70 &lt; 80. An empty price list passes.
        /// </summary>
        private bool HasEnoughMoney(IList<MoneyCount> price)
        {
            PlayerStatistics stats = this.CurrentGame.GetPlayerStatistics(this.Id);
            foreach (MoneyCount resPrice in price)
            {
                int left = this.Money.GetValueAlways(resPrice.Code);
                left -= stats.MoneySpent.GetValueAlways(resPrice.Code);
                if (left < resPrice.Count.CurrentValue)
                {
                    return false;
                }
            }
            return true;
        }

        private void OnHideMessage(short msgType, BaseData baseData)
        {
            _state.Hide();
        }

        private void OnFireMessage(short msgType, BaseData baseData)
        {
            var data = baseData as FireData;
            FirePressed = data.Pressed;
            var weaponIndex = data.WeaponIndex;

            // Releasing fire clears the firing flag and re-enables every weapon.
            if (!FirePressed)
            {
                CurrentUnit.IsFiring = false;
                foreach (var weapon in Weapons)
                {
                    weapon.Enable();
                }
            }

            // A press on weapon 0 while aiming only cancels the zoom and is otherwise swallowed.
            if (IsAiming && FirePressed && weaponIndex == 0)
            {
                CurrentUnit.Zoom(false);
                IsAiming = false;
                return;
            }

            var consumable = GetActiveConsumable();
            // With an active psi power a press on weapon 0 never switches weapons; otherwise a
            // press for the other index switches before firing.
            if (consumable == null || consumable.Type != ConsumableType.PsiPower || weaponIndex == 1)
            {
                if (weaponIndex != _weaponIndex)
                {
                    _state.ChangeWeapon();
                }
            }

            _state.Fire();
        }

        private BaseConsumable GetActiveConsumable()
        {
            foreach (var consumable in FindAllConsumables())
            {
                if (consumable.IsActive)
                {
                    return consumable;
                }
            }
            return null;
        }

        private void OnSetPsiBallTarget(short msgType, BaseData baseData)
        {
            var data = baseData as SetPsiBallTargetData;

            foreach (var consumable in FindAllConsumables())
            {
                if (consumable.IsActive && consumable.Type == ConsumableType.PsiPower)
                {
                    consumable.TargetUnitId = data.TargetId;
                }
            }
        }

        /// <summary>
        /// Only the first active consumable is tried; its OnFire result is returned and the rest
        /// are never consulted.
        /// </summary>
        public bool ConsumablesOnFire()
        {
            foreach (var consumable in FindAllConsumables())
            {
                if (consumable.IsActive)
                {
                    if (consumable.OnFire(this))
                    {
                        return true;
                    }

                    break;
                }
            }
            return false;
        }

        private void OnTargetRayMessage(short msgType, BaseData baseData)
        {
            // Aim updates are ignored until the unit exists and the game is ready and running.
            if (CurrentUnit != null && CurrentGame.IsReady && CurrentGame.IsRun)
            {
                var data = baseData as TargetRayData;
                CurrentUnit.TargetRay = data.GetTargetRay(CurrentUnit.TargetRay);
                if (data.HasRotation())
                {
                    _movementController.UpdateOrientation(data.Rotation);
                }
            }
        }

        private void OnReadyMessage(short msgType, BaseData baseData)
        {
            ProcessReady();
        }

        private void OnExitMessage(short msgType, BaseData baseData)
        {
            // Weapon usage time is closed before the player leaves or surrenders so statistics
            // include the last weapon.
            ApplyUsageTimeDiffToCurrentWeapon();

            if (CurrentGame != null)
            {
                CurrentGame.Remove(this, true);
            }
        }

        private void OnSurrenderingMessage(short msgType, BaseData baseData)
        {
            ApplyUsageTimeDiffToCurrentWeapon();

            if (CurrentGame != null)
            {
                CurrentGame.Surrendering(this);
            }
        }

        public void FreeSlots()
        {
            if (CurrentSlot != null)
            {
                CurrentSlot.FreeSlot();
            }
            if (NextSlot != null)
            {
                NextSlot.FreeSlot();
            }
        }

        private void OnUseConsumableMessage(short msgType, BaseData baseData)
        {
            // Consumables cannot be used while dead, stunned or in the psi state.
            if (!Alive || _state == StunState || _state == PsiState)
            {
                return;
            }

            var data = baseData as UseConsumableData;

            BaseConsumable consumable = GetCurrentUsingConsumable(data.Type, data.ItemId);
            UseConsumable(consumable, data.Target, data.TargetId);
        }

        private BaseConsumable GetCurrentUsingConsumable(ConsumableType type, int itemId)
        {
            // Psi power requests pick the spell matching the current psi level instead of looking
            // up the sent item id.
            return type == ConsumableType.PsiPower
                   ? PsiPowerHelper.GetPsiPower(SortedPsiPowers, PsiPower)
                   : FindConsumableById(itemId);
        }

        /// <summary>
        /// FirstAidKit and Stasis are consumed immediately and bypass every check on the active
        /// consumable.
        /// </summary>
        public void UseConsumable(BaseConsumable consumable, UnityEngine.Vector3 target, string targetId = "")
        {
            if (consumable == null)
            {
                return;
            }

            var type = consumable.Type;

            if (type.IsOneOf(ConsumableType.FirstAidKit, ConsumableType.Stasis))
            {
                consumable.Consume(this);
                return;
            }

            var activeConsumable = FindAllConsumables().Find(item => item.IsActive);
            // With another consumable active: one in use blocks the request; a different type with
            // zero count is ignored; the same psi power is re-targeted and fired; anything else
            // stops all consumables and sits the player down.
            if (activeConsumable != null)
            {
                if (activeConsumable.IsInUsing)
                {
                    return;
                }
                if (activeConsumable.Type != type && consumable.Count == 0)
                {
                    return;
                }
                if (activeConsumable.Type == type && type == ConsumableType.PsiPower)
                {
                    activeConsumable.TargetUnitId = targetId;
                    activeConsumable.OnFire(this);
                }
                else
                {
                    StopConsumables(false);
                    ChangeState(SitState);
                }

                // Requesting the already active type acts as a toggle and ends here.
                if (activeConsumable.Type == type)
                {
                    return;
                }
            }

            // Launchers, grenades and psi powers fire at once at the sent target.
            if (type.IsOneOf(ConsumableType.Launcher, ConsumableType.Grenade, ConsumableType.PsiPower))
            {
                consumable.Consume(this);
                consumable.Target = target;
                consumable.TargetUnitId = targetId;
                consumable.OnFire(this);
                return;
            }

            // Other consumables go through the state first; throwables then put a grenade in a
            // human player's hand.
            _state.Consume(consumable);
            consumable.Consume(this);

            if (type.IsThrowable() && CurrentUnit.IsPlayer)
            {
                CurrentUnit.InsertThrowableGranadeInHand(type);
            }
        }

        private void OnReloadMessage(short msgType, BaseData baseData)
        {
        }

        private void OnWeaponChangeMessage(short msgType, BaseData baseData)
        {
            _state.ChangeWeapon();
        }

        /// <summary>
        /// Controllers are disposed and nulled before the consumables; consumables are only
        /// disposed, not removed from their wrappers.
        /// </summary>
        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _freezeController);

            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _movementController);
            Utils.DisposeAndSetNull(ref _damageModifyController);
            Utils.DisposeAndSetNull(ref _playerMovementController);

            foreach (var consumable in FindAllConsumables())
            {
                consumable.Dispose();
            }
        }

        public void OnSendMessage(Unit unit, BaseData data)
        {
            if (CurrentUnit != null && unit == CurrentUnit)
            {
                CallSendMethod("Send", data);
            }
        }

        public void OnSendUnreliableMessage(Unit unit, BaseData data)
        {
            if (CurrentUnit != null && unit == CurrentUnit)
            {
                CallSendMethod("SendUnreliable", data);
            }
        }

        /// <summary>
        /// Reflection looks up the public method by name on the runtime type and closes it over the
        /// data's runtime type, so Send&lt;T&gt; sees the concrete message class; adding an
        /// overload with the same name would make GetMethod throw AmbiguousMatchException.
        /// </summary>
        private void CallSendMethod(string methodName, BaseData data)
        {
            var method = GetType().GetMethod(methodName);
            if (method == null)
            {
                return;
            }

            var generic = method.MakeGenericMethod(data.GetType());
            generic.Invoke(this, new[] { (object)data.MessageType, data });
        }

        /// <summary>
        /// Channel 0 for reliable, 1 for unreliable and 2 for priority-reliable traffic; subclasses
        /// can redirect all three through SendByChannel.
        /// </summary>
        public void Send<T>(short msgType, T data) where T : BaseData, new()
        {
            this.SendByChannel(msgType, data, 0);
        }

        public void SendUnreliable<T>(short msgType, T data) where T : BaseData, new()
        {
            this.SendByChannel(msgType, data, 1);
        }

        public void SendPriorityReliable<T>(short msgType, T data) where T : BaseData, new()
        {
            this.SendByChannel(msgType, data, 2);
        }

        protected virtual void SendByChannel<T>(short msgType, T data, int channelId) where T : BaseData, new()
        {
            _connection.SendByChannel(msgType, data, channelId);
        }

        public bool IsAssetBundlesLoaded
        {
            get
            {
                // Non-human players never wait for asset bundles; Loaded likewise only waits for a
                // human's unit to exist.
                return Type != PlayerType.Player || _isAssetBundlesLoaded;
            }
        }

        public bool Loaded
        {
            get
            {
                return Type != PlayerType.Player || CurrentUnit != null;
            }
        }

        public virtual bool IsReady
        {
            get
            {
                return _isReady;
            }
        }

        public void Ready()
        {
            _isReady = true;
        }

        /// <summary>
        /// Order: identity and money, psi enablement, armor (which may set the unit prefab), health
        /// from the HP skill, regeneration, flags and starting state, weapons, consumables sent to
        /// the client, and the damage modify controller last.
        /// </summary>
        protected virtual void Init(PlayerInfo info, Storage storage)
        {
            _playerInfo = info;
            _freezeController = new FreezeController(this);
            Id = info.UserId;
            Name = info.Name;
            Country = info.Country;
            AvatarId = info.AvatarId;
            Group = info.Group;
            IsAlly = info.IsAlly;
            Level = info.Level;
            Surrendered = false;
            ResurrectTimer = 0;
            LastFrameIndex = -1;
            Money = info.Money;

            // Psi powers are enabled only when the inventory holds the configured psi item.
            IsPsiPowerEnabled = info.ItemsData.ContainsKey(storage.PsiSettings.PsiItem.Id);

            InitPlayerArmor(info, storage);

            var health = info.GetSkillValue("HP");
            FullHealth = (int)health;
            Health = FullHealth;

            var regenerationValue = info.GetSkillValue("REGENERATION");
            if (regenerationValue > 0)
            {
                Abilities.Add(new Regeneration(regenerationValue));
            }

            _isAssetBundlesLoaded = false;
            _isReady = false;
            ChangeState(Type == PlayerType.Player ? IntroState : SitState);

            ReloadTime = 0;
            _weaponIndex = 0;
            _score = 0;

            // CONS_DAMAGE_SCALE is a percentage floored at 1: 150 gives 1.5, 80 gives 1.
            ConsumablesDamageModifier = Mathf.Max(1, info.GetSkillValue("CONS_DAMAGE_SCALE") / 100f);

            InitPlayerWeapons(info, storage);

            _weaponEquipStartTime = GameTime.Time;
            SpawnableConsumables = new Dictionary<ConsumableType, SpawnableConsumable>();

            PrepareFightConsumables(info, storage);
            SendConsumablesState();
            if (CurrentUnit != null)
            {
                CurrentUnit.SetConsumableActive(ConsumableType.None);
            }
            _damageModifyController = new DamageModifyController(this, CurrentGame, storage);
        }

        private void PrepareFightConsumables(PlayerInfo info, Storage storage)
        {
            CreateFightConsumables(info, storage);

            Send(FightConsumableData.MsgType, FightConsumableData.Create(this));

            UpdateSelectedMedpack();
        }

        /// <summary>
        /// Picks the first medpack with Count above zero in the wrapper's sorted order, or null
        /// when all are empty; the client is told only when the choice changes to a real medpack.
        /// </summary>
        public void UpdateSelectedMedpack()
        {
            if (MedpacksWrapper == null)
            {
                return;
            }
            var newSelected = MedpacksWrapper.InnerConsumables.FirstOrDefault(consumable => consumable.Count > 0);
            if (newSelected != MedpacksWrapper.SelectedConsumable && newSelected != null)
            {
                Send(MsgType.SelectActiveConsumable, SelectActiveConsumableData.Create(newSelected.Id, ConsumableType.FirstAidKit));
            }
            MedpacksWrapper.SelectedConsumable = newSelected;
        }

        /// <summary>
        /// Ids are skipped when missing from storage or from the inventory, or when the item is not
        /// a battle item; a missing "count" reads as 0.
        /// </summary>
        private void CreateFightConsumables(PlayerInfo info, Storage storage)
        {
            foreach (int id in info.ConsumableIds)
            {
                if (!storage.Items.ContainsKey(id))
                {
                    continue;
                }

                if (!info.ItemsData.ContainsKey(id))
                {
                    continue;
                }

                var item = storage.Items[id];
                if (!item.IsBattleItem())
                {
                    continue;
                }

                var data = info.ItemsData[id] as Dictionary<string, object>;
                var count = JsonUtils.JsonGetIntAlways("count", data, 0);

                BaseConsumable consumable = BaseConsumable.Create(item, count);
                AddConsumable(consumable);
            }

            // Only human players get the full psi power set, added in the sorted order that
            // GetCurrentUsingConsumable indexes.
            if (Type == PlayerType.Player)
            {
                SortedPsiPowers.AddRange(PsiPowerHelper.CreateAllPsiPowerConsumables(storage));
                foreach (BaseConsumable consumable in SortedPsiPowers)
                {
                    AddConsumable(consumable);
                }
            }

            if (MedpacksWrapper != null)
            {
                // Medpacks are sorted by restored health ascending, so UpdateSelectedMedpack
                // prefers the weakest kit still available.
                MedpacksWrapper.InnerConsumables.Sort((consumableA, consumableB) =>
                                                      {
                    var itemA = storage.Items[consumableA.Id];
                    var itemB = storage.Items[consumableB.Id];
                    var restoreHealthA = itemA.TypeAsBattle().PropertiesAsFirstAidKit().RestoreHealth;
                    var restoreHealthB = itemB.TypeAsBattle().PropertiesAsFirstAidKit().RestoreHealth;
                    return restoreHealthA.CompareTo(restoreHealthB);
                });
            }
        }

        public List<BaseConsumable> FindConsumablesByType(ConsumableType type)
        {
            var wrapper = ConsumableWrappers.Find(item => item.Type == type);
            // Returns a new empty list when no wrapper exists, never null.
            return wrapper != null ? wrapper.InnerConsumables : new List<BaseConsumable>();
        }

        public BaseConsumable FindConsumableById(int id)
        {
            foreach (var wrapper in ConsumableWrappers)
            {
                var consumable = wrapper.InnerConsumables.Find(item => item.Id == id);

                if (consumable != null)
                {
                    return consumable;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps one wrapper per consumable type and appends to it.
        /// </summary>
        public void AddConsumable(BaseConsumable consumable)
        {
            var wrapper = ConsumableWrappers.Find(item => item.Type == consumable.Type);
            if (wrapper == null)
            {
                wrapper = new ConsumableWrapper(consumable.Type, new List<BaseConsumable>() { consumable });
                ConsumableWrappers.Add(wrapper);
            }
            else
            {
                wrapper.InnerConsumables.Add(consumable);
            }
        }

        public virtual void Reset()
        {
        }

        /// <summary>
        /// Closes usage time, then cycles the index: with two weapons, 1 becomes 2 % 2 = 0. A
        /// single weapon never changes.
        /// </summary>
        public void ChangeWeapon()
        {
            ApplyUsageTimeDiffToCurrentWeapon();

            if (_weapons.Count > 1)
            {
                ++_weaponIndex;
                _weaponIndex %= _weapons.Count;
            }
        }

        private void InitPlayerWeapons(PlayerInfo info, Storage storage)
        {
            // Every weapon key must exist in storage.Items or the dictionary indexer throws.
            foreach (var pair in info.Weapons)
            {
                WeaponInfo weaponInfo = WeaponInfo.Create(storage.Items[pair.Key], pair.Value);
                weaponInfo.ApplyModifier(info);

                _weapons.Add(Weapon.Create(weaponInfo, storage, CheatsController));
            }

            _weapons.ForEach(weapon =>
                             {
                weapon.Reset();
            });
        }

        private void InitPlayerArmor(PlayerInfo info, Storage storage)
        {
            // An explicit ArmorInfo wins over the armor slot; the armor prefab replaces UnitPrefab
            // only if Resources can load it.
            if (info.ArmorInfo != null)
            {
                Armor = info.ArmorInfo;
            }
            else if (info.Slots.ContainsKey("armor"))
            {
                var armorItemId = info.Slots["armor"];
                var armorItem = storage.Items[armorItemId];
                var data = info.ItemsData.ContainsKey(armorItemId) ? info.ItemsData[armorItemId] as Dictionary<string, object> : null;
                Armor = new ArmorInfo(storage, armorItem, data);
            }

            if (Armor != null)
            {
                var path = Armor.Item.TypeAsArmor().ArmorPrefab;
                var tmpPrefab = Resources.Load<GameObject>(path);
                if (tmpPrefab != null)
                {
                    UnitPrefabPath = string.Format("Assets/Resources/{0}.prefab", path);
                    UnitPrefab = tmpPrefab;
                }
            }
        }

        public float GetTotalSkillValue(string code)
        {
            return PlayerInfo.GetSkillValue(code);
        }

        /// <summary>
        /// Adds the skill when missing, otherwise overwrites its value.
        /// </summary>
        public void SetTotalSkillValue(string code, float value)
        {
            var skill = PlayerInfo.Skills.Find(info => info.Code == code);
            if (skill == null)
            {
                PlayerInfo.Skills.Add(new SkillInfo(code, value));
            }
            else
            {
                skill.Value = value;
            }
        }

        public void ApplyUsageTimeDiffToCurrentWeapon()
        {
            GetStatistics().AddWeaponUsage(Weapon.Id, GameTime.Time - _weaponEquipStartTime);
            _weaponEquipStartTime = GameTime.Time;
        }

        /// <summary>
        /// The damage modifier may veto the hit; the state handles it unless the immortal cheat is
        /// on, and headshots are credited to the owner's statistics.
        /// </summary>
        public void Hit(HpData data)
        {
            Player owner = CurrentGame.Players.Find(player => data.OwnerId == player.Id);
            if (SkipHpData(owner, data))
            {
                return;
            }

            if (_state != null && !CheatsController.IsImmortal)
            {
                _state.Hit(data);
            }

            if (HeadBlowEffect.IsHeadshot(data, Storage.GetStorage()))
            {
                owner.GetStatistics().ShotBodyParts++;
            }
        }

        private bool SkipHpData(Player owner, HpData data)
        {
            bool skipData = false;
            // Skipping requires both that the controller modified the data and that it asked to
            // skip.
            var hasModifiedByOwner = _damageModifyController.Modify(data, owner, ref skipData);

            if (hasModifiedByOwner && skipData)
            {
                return true;
            }
            
            return false;
        }

        private void SendHit(HpData data)
        {
            // The local hit event always fires; the network broadcast happens only when the data
            // asks for it or the hit is lethal.
            CommandsStreams.Server.OnNext(EVENT_PLAYER_HIT, data, GameLayer);

            if (data.NeedToSend || data.Health <= 0)
            {
                CurrentGame.Broadcast(MsgType.Hp, data);
            }
        }

        /// <summary>
        /// A null state is allowed; UpdateLogic then skips most per-tick work.
        /// </summary>
        public void ChangeState(PlayerState state)
        {
            if (_state != null)
            {
                _state.OnExit();
            }
            _state = state;
            if (_state != null)
            {
                _state.OnEnter();
            }
        }

        public virtual bool ShootImpl()
        {
            var weapon = Weapon;

            // The weapon decides whether a shot happens (ammo, rate); on refusal nothing is sent.
            if (!weapon.Shoot(HasTarget))
            {
                return false;
            }

            if (Type == PlayerType.Player)
            {
                CurrentUnit.IsFiring = true;
            }

            Send(ShootData.MsgType, ShootData.Create(weapon.Type));

            Send(AmmoCountData.MsgType, AmmoCountData.Create(Weapons.IndexOf(weapon), weapon));
            UnitShoot(weapon, Timestamp);
            return true;
        }

        protected virtual void UnitShoot(Weapon weapon, float timestamp)
        {
            CurrentUnit.Shoot(this.Weapon, Timestamp, this.CurrentGame);
        }

        /// <summary>
        /// One weapon shot hits every listed opponent: the first takes the primary damage and the
        /// rest the secondary damage, without bullets, so no headshots and weapon id -1.
        /// </summary>
        protected void ChainAttack(List<Player> opponents, Damage damage, Damage secondaryDamage)
        {
            if (Weapon.Shoot(HasTarget))
            {                
                for (int i = 0; i < opponents.Count; i++)
                {
                    Attack(i == 0 ? damage : secondaryDamage, opponents[i], false, null);
                }

                CurrentGame.Broadcast(ChainAttackData.MsgType, ChainAttackData.Create(this, opponents));
                CurrentUnit.SetAnimatorTrigger("Fire");
            }
        }

        public void LaunchMissile(Quaternion direction, UnityEngine.Vector3 target, Player player, Launcher launcher)
        {
            CurrentUnit.LaunchMissile(CurrentGame, direction, target, player, launcher);
        }

        /// <summary>
        /// Stops consumables and zoom before switching so the new weapon starts clean, then updates
        /// unit and client.
        /// </summary>
        public bool ChangeWeaponImpl()
        {
            Send(ReloadedData.MsgType, ReloadedData.Create());
            CurrentUnit.SetConsumableActive(ConsumableType.None);
            StopConsumables(false);
            ChangeWeapon();
            CurrentUnit.Zoom(false);
            CurrentUnit.WeaponChange(_weaponIndex);
            CurrentUnit.UpdateAnimatorWeaponType();
            Send(MsgType.WeaponChange, WeaponChangeData.Create(_weaponIndex, Weapon.Type));
            return true;
        }

        public bool HitImpl(HpData data)
        {
            if (!Alive)
            {
                return false;
            }

            float damageModifier = 1;
            // Damage that will resurrect the player ignores both damage modifiers.
            if (!data.WillResurrectAfterDeath)
            {
                damageModifier = data.DamageInfo.GrenadeType == TypeE.None ? BulletDamageModifier : CommonDamageModifier;
            }
            // Damage is capped at remaining health unless undead, e.g. 50 × 0.8 = 40 against 30
            // health deals 30; undead players can go below zero.
            var receivedDamage = Mathf.RoundToInt(data.Damage * damageModifier);
            var damage = CheatsController.IsUndead ? receivedDamage : Mathf.Min(Health, receivedDamage);
            Health -= damage;
            Health = Health < 0 && !CheatsController.IsUndead ? 0 : Health;
            data.Health = Health / (float)FullHealth;

            var abilitySetiings = CurrentUnit.GetComponent<ChosenAbilitySettings>();
            // The chosen-death save triggers on a lethal hit only with the CHOSEN_DEATH skill, the
            // settings component on the unit, and the save unused; the lethal hit is then not
            // broadcast yet.
            var needToShowChosenDeath = Health <= 0
                                        && GetTotalSkillValue("CHOSEN_DEATH") > 0
                                        && !_chosenAbilityApplied
                                        && abilitySetiings != null;

            if (!needToShowChosenDeath)
            {
                SendHit(data);
            }


            var owner = GetDamageOwner(data);
            var ownerStats = owner != null ? owner.GetStatistics() : null;
            // Self-inflicted damage does not count toward the owner's damage totals.
            if (ownerStats != null && data.TargetId != data.OwnerId)
            {
                ownerStats.TotalDamage += damage;
                if (data.WeaponId != -1)
                {
                    ownerStats.AddItemDamage(data.WeaponId, damage);
                }
            }

            var statistics = GetStatistics();
            statistics.TotalReceivedDamage += damage;
            statistics.OnHit(data, CurrentGame);

            if (Health <= 0)
            {
                if (CheatsController.IsUndead)
                {
                    // An undead player records death statistics only the first time, detected by
                    // an empty LastKillerId.
                    var isFirstDie = string.IsNullOrEmpty(GetStatistics().LastKillerId);
                    if (isFirstDie)
                    {
                        FillTargetStatisticOnDie(owner);
                        FillKillerStatsOnTargetDie(data, owner);
                    }
                }
                else if (needToShowChosenDeath)
                {
                    // The save restores full health and plays its effect; when the effect finishes
                    // a copy of the lethal hit is broadcast with health 0 and the player dies.
                    Health = FullHealth;
                    _chosenAbilityApplied = true;
                    var tmpHp = data.Clone();
                    _chosenDeathAbilityController = new ChosenDeathAbilityController(this, abilitySetiings);
                    _chosenDeathAbilityController
                        .WhenEffectFinished()
                        .Then(() =>
                              {
                                  _chosenDeathAbilityController = null;

                                  Health = 0;
                                  tmpHp.Health = 0;
                                  SendHit(tmpHp);
                                  Die(tmpHp, owner, ownerStats);
                              });
                }
                else
                {
                    Die(data, owner, ownerStats);
                }
            }

            // Stun is applied even on lethal hits when the stun controller allows it.
            if (StunController.CanStun(data.Stun))
            {
                StunController.Stun(data.Stun);
            }

            return true;
        }

        private void CreateExecutionerAbility()
        {
            var dataCode = "EXECUTOR_LIGHTNING_DAMAGE";
            var value = GetTotalSkillValue(dataCode);
            // The executioner ability exists only with a positive skill value; its settings
            // component is fetched or added to the unit.
            if (value > 0)
            {
                var settings = CurrentUnit.gameObject.GetComponentAlways<ExecutionerAbilitySettings>();
                settings.Damage = (int)value;
                _executionerAbilityController = new ExecutionerAbilityController(this, CurrentGame, settings);
            }
        }

        protected virtual void Die(HpData data, Player killer, PlayerStatistics killerStats)
        {
            // A death that will resurrect does not touch kill or death statistics.
            if (!data.WillResurrectAfterDeath)
            {
                FillTargetStatisticOnDie(killer);
                FillKillerStatsOnTargetDie(data, killer);
            }

            _prevState = null;
            // Bots are switched back to active when they die.
            if (this is Network.AI.Bot)
            {
                (this as Network.AI.Bot).IsActive = true;
            }

            if (CurrentUnit != null)
            {
                CurrentUnit.Unfreeze();
                if (IsMoving)
                {
                    this.StopMove(true);
                }
            }
            ChangeState(DeadState);
            if (CurrentUnit != null)
            {
                CurrentUnit.Kill();
            }

            // The flag is consumed by OnDead, which revives the player instead of announcing the
            // death.
            if (data.WillResurrectAfterDeath)
            {
                WillResurrectAfterDeath = true;
                return;
            }

            if (Type == PlayerType.Enemy && CurrentGame.IsLastEnemy())
            {
                CurrentGame.Broadcast(CameraZoomTargetData.MsgType, CameraZoomTargetData.Create(Id, CurrentGame.Mode));
            }

            if (Type == PlayerType.Player)
            {
                CurrentGame.OnAlivePlayersCountChanged();
            }
            CurrentGame.CheckPveGameFinish();
        }

        private void FillKillerStatsOnTargetDie(HpData data, Player killer)
        {
            if (killer == null)
            {
                return;
            }

            // A killer who is undead at zero health or below gets no kill credit.
            var isUndeadKiller = killer.CheatsController.IsUndead && !(killer.Health > 0);
            var killerStatistics = killer.GetStatistics();
            if (killerStatistics != null && !isUndeadKiller)
            {
                killerStatistics.KillsCount++;
                killerStatistics.AddKill(killer, data, this);
            }
        }

        public int GetCurrentBotKillerId()
        {
            // -1 while alive and not surrendered; otherwise the bot id of the last killer.
            return Alive && !Surrendered ? -1 : GetStatistics().LastKillerBotId;
        }

        public void FillTargetStatisticOnDie(Player killer)
        {
            var stats = GetStatistics();
            // With no killer the player is recorded as its own killer.
            stats.LastKillerId = killer != null ? killer.Id : Id;
            if (killer is Network.AI.Bot)
            {
                var bot = killer as Network.AI.Bot;
                var botId = bot.Description.Id;
                stats.LastKillerBotId = botId;
            }
            else
            {
                stats.LastKillerBotId = -1;
            }
            stats.DeathTime = CurrentGame.Duration;
            stats.LastPlayerWave = CurrentGame.WavesManager.CurrentWaveIndex;
            stats.DeathCount++;
        }

        private Player GetDamageOwner(HpData data)
        {
            return CurrentGame.Players.Find(player => data.OwnerId.Equals(player.Id));
        }

        public void Up()
        {
            if (_state != null)
            {
                _state.Up();
            }
        }

        public void Down()
        {
            if (_state != null)
            {
                _state.Down();
            }
        }

        public void LiveUp(Player reviver, int resurrectHp, MapPoint.SlotData resurrectSlot = null)
        {
            // Only a dead player with a unit in a running game can be revived.
            if (CurrentUnit == null || Alive || !CurrentGame.IsRun)
            {
                return;
            }

            GetStatistics().ResurrectsCount++;
            ResurrectTimer = 0;

            Reset();

            if (resurrectSlot != null)
            {
                _movementController.Context.CurrentSlot = resurrectSlot;
                CurrentUnit.SetSlotAndUpdatePosition(resurrectSlot);
            }
            
            CurrentUnit.SetActive(CurrentGame.Layer);

            // The resurrect animation flag is true for PVE, COOP and PVP modes.
            var willShowResurrectAnimation = CurrentGame.Mode == GameMode.PVE
                                             || CurrentGame.Mode == GameMode.COOP
                                             || CurrentGame.Mode == GameMode.PVP;
            
            CurrentGame.Broadcast(MsgType.Respawn, RespawnData.Create(Id, reviver.Id, willShowResurrectAnimation));
            
            ChangeState(SitState);

            // The revived player gets the configured invulnerability window.
            _endInvulnerableTimeAfterRevive = GameTime.Time + _storage.FightSettings.ReviveInvulnerabilityTime;

            // Health is clamped to at least 1, e.g. a resurrectHp of 0 still revives with 1.
            Health = Mathf.Clamp(resurrectHp, 1, FullHealth);
            CurrentGame.Broadcast(MsgType.Health, HealthData.Create(Id, Health, NormalizedHealth, false));

            // All weapons are refilled and the client receives the weapon and ammo state again.
            Weapons.ForEach(weapon => weapon.Reload());
            Send(MsgType.WeaponChange, WeaponChangeData.Create(_weaponIndex, Weapon.Type));
            for (var i = 0; i < Weapons.Count; i++)
            {
                Send(AmmoCountData.MsgType, AmmoCountData.Create(i, Weapons[i]));
            }

            if (resurrectSlot != null)
            {
                var orientation = resurrectSlot.Point.transform.rotation;
                
                Send(SendTargetRayData.MsgType, SendTargetRayData.Create(true, orientation, true));
            }

            RunOut();

            CurrentGame.CheckPveGameFinish();
            CommandsStreams.Main.OnNext(EVENT_REVIVED, this, willShowResurrectAnimation);
        }

        public void RunOut()
        {
            CurrentUnit.RunOut(CurrentGame);
        }

        /// <summary>
        /// Move uses fixed velocity with optional strafe, acceleration curve and wait; MoveBySpline
        /// keeps whatever Acceleration and WaitTime earlier Move calls set.
        /// </summary>
        public virtual void Move(MapPoint.SlotData slot, float velocity, float waitTime = 0, AnimationCurve accelerateCurve = null, bool strafe = false)
        {
            _movementController.Context.Type = MoveType.FixedVelocity;
            _movementController.Context.Velocity = velocity;
            _movementController.Context.Strafe = strafe;
            _movementController.Context.Acceleration = accelerateCurve;
            _movementController.Context.WaitTime = waitTime;
            _movementController.Run(slot);
        }

        public void MoveBySpline(BezierSpline spline, float velocity)
        {
            _movementController.Context.Type = MoveType.FixedVelocity;
            _movementController.Context.Velocity = velocity;
            _movementController.Context.Strafe = true;
            _movementController.Run(spline);
        }

        /// <summary>
        /// This player as a bot, or null for a real player.
        /// </summary>
        public Network.AI.Bot AsBot()
        {
            return this as Network.AI.Bot;
        }

        public bool IsMoving
        {
            get
            {
                // Movement is identified only by being in MoveState.
                return (_state == MoveState);
            }
        }

        public List<BaseConsumable> SortedPsiPowers { get; private set; }

        public void OnStopMove(Unit unit)
        {
            // Stream event: only stops when the stopped unit is this player's own.
            if (unit != null && this.CurrentUnit == unit)
            {
                this.StopMove();
            }
        }

        protected virtual void OnStopMove()
        {
        }

        protected virtual void OnAnimatorEvent(string name)
        {
            // The PVP intro animation ends by dropping the player into SitState.
            if (name == "PvpIntroEnded")
            {
                ChangeState(SitState);
            }
        }

        protected bool IsFreezed
        {
            get { return _freezeController.IsFreezed; }
        }

        public BaseConsumable SelectedMedpack
        {
            get { return MedpacksWrapper != null ? MedpacksWrapper.SelectedConsumable : null; }
        }

        public bool IsBot
        {
            get { return this is Network.AI.Bot; }
        }

        /// <summary>
        /// The bot's description id, or -1 for a real player.
        /// </summary>
        public int BotId
        {
            get { return IsBot ? AsBot().Description.Id : -1; }
        }

        public bool UpImpl()
        {
            ChangeState(StandState);
            return true;
        }

        public bool DownImpl()
        {
            ChangeState(SitState);
            return true;
        }

        /// <summary>
        /// With the default cooldown each stopped consumable starts its cooldown; the unit's active
        /// consumable is cleared for each one, so a unit must exist whenever a consumable is
        /// active.
        /// </summary>
        public void StopConsumables(bool cooldown = true)
        {
            foreach (var consumable in FindAllConsumables())
            {
                if (consumable.IsActive)
                {
                    consumable.Stop(this, cooldown);
                    CurrentUnit.SetConsumableActive(ConsumableType.None);
                }
            }
        }

        /// <summary>
        /// Individual consumables update before their wrappers.
        /// </summary>
        public void UpdateConsumables()
        {
            var subscriptionsAll = FindAllConsumables();
            foreach (var consumable in subscriptionsAll)
            {
                consumable.UpdateLogic(this);            
            }

            foreach (var wrapper in ConsumableWrappers)
            {
                wrapper.UpdateLogic(this);            
            }
        }

        public void UpdateAbilities()
        {
            for (var i = 0; i < Abilities.Count; i++)
            {
                Abilities[i].UpdateLogic(this);
            }    
        }

        /// <summary>
        /// Duration and tick count come from weapon settings; the total is broadcast only when
        /// positive, and the entry then lives in _damages until its Update reports done.
        /// </summary>
        public void AddDamage(string id, Damage damage, int weaponId)
        {
            var duration = _storage.WeaponSettings.DotsDuration;
            var ticks = _storage.WeaponSettings.DotsTicks;
            var total = damage.Init(id, this, duration, ticks, weaponId);
            if (total > 0)
            {
                CurrentGame.Broadcast(DotDamageData.MsgType, DotDamageData.Create(total, FullHealth, Id));
            }

            _damages.Add(damage);
        }

        public virtual void UpdateLogic()
        {
            // Counts down only positive timeouts; at expiry the player is marked disconnected,
            // removed from the server, and the rest of the tick is skipped.
            if (ReconnectTimeout > 0)
            {
                ReconnectTimeout -= GameTime.DeltaTime;
                if (ReconnectTimeout <= 0)
                {
                    Debug.Log("Player reconnect timeout " + Id);
                    PlayerInfo.Disconnected = true;
                    CurrentGame.Server.RemovePlayer(this.Connection);
                    return;
                }
            }

            _freezeController.UpdateLogic();

            if (_chosenDeathAbilityController != null)
            {
                _chosenDeathAbilityController.UpdateLogic();
            }
            if (_executionerAbilityController != null) {
                _executionerAbilityController.UpdateLogic();
            }

            // Timestamp only starts advancing after a positive value arrives from the client.
            if (Timestamp > 0)
            {
                Timestamp += GameTime.DeltaTime;
            }

            // Everything below needs a state; movement is skipped while frozen and the state
            // updates after consumables, abilities, damage-over-time and movement.
            if (_state != null)
            {
                UpdateConsumables();
                UpdateAbilities();
                UpdateResurrectState();

                if (_damages.Count > 0)
                {
                    _damages.RemoveAll(damage => damage.Update(GameTime.DeltaTime));
                }

                if (_playerMovementController != null && Type == PlayerType.Player)
                {
                    _playerMovementController.UpdateLogic();
                }

                if (!IsFreezed)
                {
                    _movementController.UpdateLogic();
                }

                _state.UpdateLogic();

                UpdateWeapons();

                _autoUsingMedkit.UpdateLogic();
            }

            // Unit state is sent every tick when a unit exists, even without a player state.
            if (CurrentUnit != null)
            {
                CurrentUnit.State.SendState(CurrentGame);
            }
        }

        public bool IsBloodyKill(float damage)
        {
            return CurrentUnit != null && CurrentUnit.GetRagdollForce(damage, Storage.GetStorage()) > 0;
        }

        private void UpdateResurrectState()
        {
            // None moves to WaitForDelay once a revive can be bought; after ResurrectScreenDelay
            // the timer restarts and the offer is sent; e.g. with a 2 s delay and a 10 s
            // ResurrectTime the offer appears after about 2 s and lasts about 10 s.
            switch (_resurrectState)
            {
                case ResurrectState.None:
                    if (CanBuyResurrection)
                    {
                        _resurrectState = ResurrectState.WaitForDelay;
                    }
                    break;

                case ResurrectState.WaitForDelay:
                    ResurrectTimer += GameTime.DeltaTime;
                    var storage = Storage.GetStorage();
                    if (ResurrectTimer > storage.FightSettings.ResurrectScreenDelay)
                    {
                        _resurrectState = ResurrectState.WaitForUserChoise;
                        ResurrectTimer = 0;

                        var stats = GetStatistics();
                        var resurrectPrice = storage.GetResurrectPrice(stats.ResurrectsCount);
                        var hasEnaughMoney = HasEnoughMoney(resurrectPrice);
                        var hasFreeRes = HasFreeResurrections();
                        Send(OfferResurrectData.MsgType, OfferResurrectData.Create(Id, stats.ResurrectsCount, hasEnaughMoney, hasFreeRes));
                    }
                    break;

                case ResurrectState.WaitForUserChoise:
                    ResurrectTimer += GameTime.DeltaTime;

                    // When CanBuyResurrection turns false, a real client on an active server
                    // leaves the game and starts its reconnect timeout; in every case the machine
                    // resets, slots are freed and the game re-checks its finish.
                    if (!CanBuyResurrection)
                    {
                        if (!(this is Network.AI.Bot) && UnityEngine.Networking.NetworkServer.active)
                        {
                            Debug.Log("Resurrection reconnectTimeout " + Id);
                            CurrentGame.Leave(this, true);
                            ReconnectTimeout = Storage.GetStorage().PvpSettings.ReconnectTimeout;
                        }
                        _resurrectState = ResurrectState.None;
                        this.FreeSlots();
                        CurrentGame.CheckPveGameFinish();
                    }
                    break;
            }
        }

        private void UpdateWeapons()
        {
            for (int i = 0; i < Weapons.Count; i++)
            {
                Weapons[i].Update(this, CurrentUnit, i, IsAiming, FirePressed);
            }
        }

        /// <summary>
        /// A free revive needs a positive allowance and either fewer uses than the allowance or a
        /// stored reset time (read as Unix time) already in the past; e.g. allowance 1, used 1,
        /// past reset time gives true.
        /// </summary>
        private bool HasFreeResurrections()
        {
            var lastFreeRes = GetTotalSkillValue("DAILY_RESURECTIONS_UPDATE_TIME");
            var resCount = GetTotalSkillValue("DAILY_RESURECTIONS");
            var totalResurrectionsFree = GetTotalSkillValue("DAILY_RESURECTIONS_FREE");

            var timeManager = TimeManager.Get();
            // Falls back to the local clock when no TimeManager exists.
            var now = timeManager != null ? timeManager.Now : DateTime.Now;
            var needReset = lastFreeRes > 0 && Utils.CreateFromUnixTime(lastFreeRes) < now;
            return totalResurrectionsFree > 0 && (resCount < totalResurrectionsFree || needReset);
        }

        public void StartReload()
        {
            CurrentUnit.StartReload();
            CurrentUnit.Reload();
            PlayReloadStartSound();
        }

        public void StopReload()
        {
            CurrentUnit.StopReload();
            PlayReloadStopSound();
        }

        private void PlayReloadStartSound()
        {
            CurrentUnit.PlayWeaponSound(CurrentGame, WeaponSounds.ReloadStart);
        }

        private void PlayReloadStopSound()
        {
            CurrentUnit.PlayWeaponSound(CurrentGame, WeaponSounds.ReloadStop);
        }

        public void PlayerShootEndSound()
        {
            CurrentUnit.PlayWeaponSound(CurrentGame, WeaponSounds.ShootEnd);
        }

        public void ProcessReady()
        {
            Ready();
            // Marks this player ready and asks the game to start after its delay.
            CurrentGame.StartWithDelay();
        }

        public void HandleMessage(short type, BaseData data)
        {
            // Unknown message types are only logged.
            if (_messageHandlers.ContainsKey(type))
            {
                _messageHandlers[type](type, data);
            }
            else
            {
                Debug.Log("Can't find a handler for a message: " + type);
            }
        }

        public void SitImpl()
        {
            ChangeState(SitState);
        }

        public void AddHealth(int restoreHealth, bool showEffect = false)
        {
            // Healing is capped at full health and statistics count only what was gained, e.g. 80
            // + 50 with full 100 gives 100 and a heal of 20.
            var resultHealth = Math.Min(Health + restoreHealth, FullHealth);
            var healAmount = resultHealth - Health;
            Health = resultHealth;
            CurrentGame.Broadcast(MsgType.Health, HealthData.Create(Id, Health, NormalizedHealth, showEffect));
            this.GetStatistics().TotalHeal += healAmount;
        }

        /// <summary>
        /// Runs after death: a pending self-resurrect revives at once at the subclass's slot and
        /// plays the resurrect trigger, stopping a bot's planner; otherwise non-human units are
        /// removed and the death is broadcast with the death count.
        /// </summary>
        public void OnDead()
        {
            if (WillResurrectAfterDeath)
            {             
                WillResurrectAfterDeath = false;
                LiveUp(this, GetHealthAfterResurrection(), GetPveResurrectionSlot());

                CurrentUnit.SetAnimatorTrigger("Resurrect");

                var bot = this as Network.AI.Bot;
                if (bot != null)
                {
                    bot.Planner.Stop();
                }
            }
            else
            {
                if (CurrentUnit != null && Type != PlayerType.Player)
                {
                    RemoveUnit();
                }

                var deathMessage = DeathData.Create(Id, GetStatistics().DeathCount);
                CurrentGame.Broadcast(DeathData.MsgType, deathMessage);
            }
        }

        protected virtual MapPoint.SlotData GetPveResurrectionSlot()
        {
            return null;
        }

        public virtual int GetHealthAfterResurrection()
        {
            // Percentage of full health, e.g. 400 × 30 / 100 = 120, truncated by the int cast.
            var health = (int)(FullHealth * Storage.GetStorage().FightSettings.ResurrectHealth / 100);
            return health;
        }

        public virtual void OnDeath()
        {
        }

        private void SetConsumableCount(ServerData.Item consumableItem, int count, Unit unit)
        {
            if (CurrentUnit == unit)
            {
                var it = consumableItem.Type as ServerData.Item.ItemBattle;
                var type = it.GetConsumableType();
                var wrapper = ConsumableWrappers.Find(item => item.Type == type);

                BaseConsumable consumable;
                // Without a wrapper for the item's type a consumable is created with count 0
                // before SetCount applies the requested amount.
                if (wrapper == null)
                {
                    consumable = BaseConsumable.Create(consumableItem, 0);
                    AddConsumable(consumable);
                }
                else
                {
                    consumable = wrapper.InnerConsumables.Find(c => c.Id == consumableItem.Id);
                }

                consumable.SetCount(this, count);
            }
        }

        public void IncreasePsiPowerLevel(int psiCharges = 1)
        {
            if (!IsPsiPowerEnabled)
            {
                return;
            }
            var maxPsiPowerLevel = _storage.PsiSettings.Spells.Count;
            // The level is capped at the spell count, e.g. max 3, level 2, charges 2 gives 3.
            if (PsiPower < maxPsiPowerLevel)
            {
                PsiPower = Mathf.Min(PsiPower + psiCharges, maxPsiPowerLevel);
                CurrentGame.Broadcast(PsiPowerData.MsgType, PsiPowerData.Create(Id, PsiPower));
            }
        }

        public void ResetPsiPower()
        {
            PsiPower = 0;
            CurrentGame.Broadcast(PsiPowerData.MsgType, PsiPowerData.Create(Id, PsiPower));
        }

        public void Freeze()
        {
            // Consumables are locked on the client before the unit freezes; the current state is
            // saved and replaced by EmptyState, and a bot's current action is broken.
            Send(LockConsumablesData.MsgType, LockConsumablesData.Create(true, false, true));

            CurrentUnit.Freeze();

            _prevState = _state;
            ChangeState(EmptyState);

            var bot = this as Network.AI.Bot;
            if (bot != null)
            {
                bot.BreakLastAction(Network.AI.BreakReason.Stasis, true);
            }
        }

        public void UnFreeze()
        {
            Send(LockConsumablesData.MsgType, LockConsumablesData.Create(false, false, true));

            if (CurrentUnit != null)
            {
                CurrentUnit.Unfreeze();
            }

            // A dead player stays in DeadState instead of returning to the saved state.
            if (_state != DeadState)
            {
                ChangeState(_prevState);
            }
        }

        public bool ShouldBeFreezed(Groups stasisGroup, string attackerId)
        {
            // Stasis affects living players with a unit outside the stasis group, never the
            // attacker itself.
            return CurrentUnit != null && Alive && attackerId != Id && !(Group == stasisGroup);
        }

        public void FlushChannels()
        {
             _connection.FlushChannels();
        }

        public virtual void EventHandler(string mecanimParameter)
        {
            // Animator events: death starts the unit's death coroutine, a thrown grenade completes
            // consumable actions, and a weapon change refreshes the animator weapon type; every
            // event also reaches OnAnimatorEvent.
            switch (mecanimParameter)
            {
                case "Death":
                    this.CurrentUnit.StartCoroutineOnDead();
                    break;
                case "GrenadeThrown":
                    this.OnActionCompleted();
                    break;
                case "ChangeWeapon":
                    this.CurrentUnit.UpdateAnimatorWeaponType();
                    break;
            }

            OnAnimatorEvent(mecanimParameter);
        }

        public virtual void ChangeValue(Parameters parameter, int modifier)
        {
        }
    }
}
