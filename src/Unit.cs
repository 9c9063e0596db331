/*
 * Drives one networked combat character on both the server and the client, and many branches split
 * on NetworkServer.active or NetworkClient.active. Values other machines need are written into the
 * shared UnitState through UpdateValue. The unit then reacts to game messages it subscribes to in
 * OnEnable on CommandsStreams.Main, and most handlers first check that the message carries this
 * unit's Id or spawn net id. Methods that take a Game run on the server and broadcast a message;
 * the matching private On... handler shows the effect on each client. The call order across one
 * life is: Awake caches bones, colliders and renderers; OnEnable subscribes; Init resets per-life
 * state; then hits and deaths flow through OnHpChanged, DeathOnView, the ragdoll and finally the
 * death handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.Networking;
using GamePlay;
using GamePlay.Aiming;
using GamePlay.Audio;
using GamePlay.Ragdoll;
using GamePlay.Sync;
using Network;
using Network.Client.Consumable;
using Network.Client.PsiPower;
using ResourceManagment;
using ServerData;
using ServerSide;
using Yarx;
using Yarx.Subjects;
using Grenade = GamePlay.Grenade;
using Pool = GamePlay.SharedPool;
using PlayerType = Network.Client.Player.PlayerType;
using Time = ServerSide.Time.GameTime;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Spawned through AbstractSpawnable with SpawnUnitData as its custom payload, and also serves as
/// an aiming target and as a receiver of animation events. Other units and systems find instances
/// through the static GetUnit helpers, which go through the message stream rather than a registry.
/// </summary>
public class Unit : AbstractSpawnable<SpawnUnitData>, IAimingTarget, IMecanimEventReceiver
{
    public const string PUNCH_TRIGGER = "Punch";
    public const string EVENT_END_PVP_INTRO = "PvpIntroEnded";
    public const string EVENT_FREEZED = "Unit.Freezed";
    public const string EVENT_UNFREEZED = "Unit.Unfreezed";
    public const string EVENT_RUNOUT = "Unit.RunOut";
    public const string EVENT_STOP_MOVE = "Unit.StopMove";
    /// <summary>
    /// The static lookups publish this event with a callback, and every enabled unit answers it in
    /// OnGetUnit by passing itself in. That is the only way they enumerate units.
    /// </summary>
    public const string EVENT_GET_UNIT = "Unit.getUnit";
    public const string EVENT_THROW_GRENADE = "Unit.EventThrowGrenade";
    public const string EVENT_LAUNCH_MISSILE = "Unit.EventLaunchMissile";
    public const string EVENT_CHANGE_WEAPON = "Unit.EventChangeWeapon";
    public const string EVENT_FOOTSTEP = "Unit.EventFootstep";
    public const string EVENT_DISABLE_SHADOW = "Unit.EventDisableShadow";
    public const string EVENT_STUN_STATE_CHANGE = "Unit.EventStunStateChange";
    public const string EVENT_RUNNING_STATE_CHANGE = "Unit.EventRunningStateChange";
    public const string EVENT_CHANGE_POSE = "Unit.EventChangePose";
    public const string EVENT_CREATE_PLAYER_UNIT = "Unit.CreatePlayerUnit";
    public const string EVENT_SHOW_AFK = "Unit.showAfk";
    public const string EVENT_HIDE_AFK = "Unit.hideAfk";
    public const string WEAPON_BONE_TAG = "WeaponBone";
    public const string LAUNCHER_PREFAB_PATH = "Prefabs/Weapons/Playable/play_cons_rocketLauncher_g1_prefab";
    public const string EXHAUSTED_ANIMATOR_PARAM = "Exhausted";
    public const string ORIENTATION_ANIMATOR_PARAM = "Orientation";
    public const float RAYCAST_DISTANCE = 40f;

    #region Inspector fields

    /// <summary>
    /// Read by other code only through HpBarColor.
    /// </summary>
    [Header("HpBar")]
    [SerializeField]
    private Color _hpBarColor = new Color(0.8f, 0, 0, 1);

    /// <summary>
    /// FixedUpdate caps each ragdoll rigidbody's speed at this value while the ragdoll is active. A
    /// body moving at 10 is scaled back to 7 with its direction kept.
    /// </summary>
    [Header("Ragdoll")]
    [SerializeField]
    private float _maxRagdollVelocity = 7f;

    /// <summary>
    /// When true, ActivateRagdoll switches the Animator off while the ragdoll is on and back on
    /// when it is turned off.
    /// </summary>
    [SerializeField]
    private bool _ragdollDisableAnimator = true;

    [SerializeField]
    private float _playerAimingVelocity = 10f;

    /// <summary>
    /// IsBehindCover requires this flag to report that the sitting unit is behind cover.
    /// </summary>
    [Tooltip("Необходимость поворота юнита в положении сидя за укрытием")]
    [SerializeField]
    private bool _isRotateBehindCover = true;

    /// <summary>
    /// Anchor for the HP bar. The editor gizmo falls back to the unit root when it is unset and
    /// draws the bar HpBarOffset above the anchor.
    /// </summary>
    public Transform HpBarBone;

    public float HpBarOffset;

    public Transform EmojiViewBone;

    public float EmojiBarOffset;

    /// <summary>
    /// Client-only prefab. Start instantiates one hidden copy under the unit, and OnLaser shows or
    /// hides it.
    /// </summary>
    public GameObject SniperLaser;

    [SerializeField]
    public GameObject _explosionPrefab;

    [SerializeField]
    [Header("Aming Cones")]
    private GameObject _psiBallAimingCone;

    [SerializeField]
    private GameObject _psiRayAimingCone;

    [SerializeField]
    private GameObject _meleeAttackAimingCone;

    [SerializeField]
    private Transform _aimingBone;

    /// <summary>
    /// Backing field for the lazily fetched Storage property.
    /// </summary>
    private Storage _storage;

    #region Ragdoll
    [Header("Ragdoll")]
    public float RagdollWait;
    /// <summary>
    /// OnEnable allows the ragdoll only when both RagdollForceMin and RagdollForceMax are above
    /// zero. GetRagdollForce maps damage linearly into this range.
    /// </summary>
    public float RagdollForceMin;
    public float RagdollForceMax;
    [SerializeField]
    public float _deathDelay;
    [SerializeField]
    private bool _ragdollOnly;
    #endregion

    [Header("Aiming rotation")]
    [SerializeField]
    private float _playerAimingRotation;

    #region Triggers
    [Header("Triggers")]
    public Collider[] TriggersColliders;
    #endregion

    [SerializeField]
    private GameObject _grenade;

    [SerializeField]
    private GameObject _throwableGrenadePrefab;

    #region Target bones
    [SerializeField]
    [Header("Target bones")]
    private Transform _head;

    [SerializeField]
    private Transform _chest;

    [SerializeField]
    private Transform[] _chests;

    [SerializeField]
    private Transform _rightHandSlot;
    #endregion

    #region Grenade

    [SerializeField]
    private Transform[] _grenadeTargets;
    #endregion

    #region Bot properties
    [SerializeField]
    [Header("Bot properties")]
    private bool _generating;

    [SerializeField]
    private bool _mechanical;
    #endregion

    #region Outro settings
    [Header("Outro settings")]
    public float Distance = 0f;

    [SerializeField]
    private bool _leanLock = true;
    #endregion

    /// <summary>
    /// Started by OnAimingNotification when this unit aims at the local player, stopped when that
    /// aiming ends, and ticked every client frame in Update.
    /// </summary>
    private readonly AimingNotificationManager _aimingNotificationManager = new AimingNotificationManager();

    #region Targetnig

    [Tooltip("Радиус наведения/захвата цели игроком")]
    [SerializeField]
    private float _aimingRadius = 0.3f;

    [SerializeField]
    private bool _headShotEvent = true;
    #endregion
    #region Effects
    [Header("Effects")]
    public PlayerEffect _playerEffect;
    #endregion

    [SerializeField]
    public Vector2 Angle = Vector2.zero;

    public float BrakeDuration = 0.2f;

    #endregion

    /// <summary>
    /// Networked state of this unit. OnEnable subscribes it and OnDisable unsubscribes it, except
    /// while RestoreAnimator has _lockState set.
    /// </summary>
    private readonly UnitState _state = new UnitState();

    /// <summary>
    /// Rocket launcher model. CreateLauncher creates it only for units of PlayerType.Player that
    /// have a weapon bone. Missile launches and launcher effects return early while it is null.
    /// </summary>
    private Weapon _launcher;

    /// <summary>
    /// Every stream subscription made in OnEnable, disposed together in OnDisable.
    /// </summary>
    private CompositeDisposable _subscriptions;

    private Transform _rightHand;

    private IWeaponLaser _laser;

    /// <summary>
    /// Which fire bone of the current weapon shoots next. Init sets it to 0 and UpdateFireBoneIndex
    /// advances it round-robin after each shot.
    /// </summary>
    private int _fireBoneIndex;

    /// <summary>
    /// Seconds of respawn invulnerability left. OnUnitRespawn sets it, and it is counted down only
    /// in Update's client branch.
    /// </summary>
    private float _invulnerableTimeLeft;

    private UnitAnimatorController _animatorController;

    /// <summary>
    /// Cached in OnEnable from the two RagdollForce fields.
    /// </summary>
    private bool _isAllowRagdoll;

    /// <summary>
    /// Set by ActivateRagdoll; FixedUpdate caps velocities only while it is true.
    /// </summary>
    private bool _isRagdollActivated;

    /// <summary>
    /// Every child collider except the trigger colliders. These bodies sit on Ignore_Raycast and
    /// are enabled only while the ragdoll is active.
    /// </summary>
    private List<Collider> _colliders;

    private SplineMovement _splineMovement;
    private HeadBlowEffect _headBlowEffect;
    private CustomDeathEffect _deathEffect;

    // Эффекты, показывающие силу, собранную юнитом для использования псиабилок.
    private List<Transform> _psiEffectRoots;

    /// <summary>
    /// One scaler per entry of _colliders, filled at the end of Awake and driven by
    /// SetColliderSize.
    /// </summary>
    private readonly List<ColliderScaler> _colliderScalers = new List<ColliderScaler>();

    /// <summary>
    /// All renderers of the body plus the weapon renderers AddWeapon appends. RemoveWeapons takes
    /// the weapon ones out again. Visibility and highlighting work over this list.
    /// </summary>
    private readonly List<Renderer> _meshRenderers = new List<Renderer>();

    /// <summary>
    /// Renderers that Awake found on layer 4 which are not trigger objects and not the root.
    /// SetActiveShadows moves only these between layer 4 and Default.
    /// </summary>
    private readonly List<Renderer> _meshRenderersWithoutColliders = new List<Renderer>();

    private AimingConeController _aimingConeController;

    // Кости, куда прикрепляется оружие.
    private List<Transform> _weaponBones;

    /// <summary>
    /// Set by outside code and cleared in OnDisable. RestoreAnimator saves and restores it together
    /// with _deathHandler across its disable/enable cycle.
    /// </summary>
    private IMecanimEventReceiver _playerMecanimEventReceiver;

    private Network.Client.IDeathHandler _deathHandler;

    private bool _isFiring;

    /// <summary>
    /// True only inside RestoreAnimator, so that its forced OnDisable/OnEnable pair keeps State
    /// subscribed.
    /// </summary>
    private bool _lockState;

    private GameObject _throwableGrenade;

    private GameObject _throwableStasisGrenade;

    private float _originalAnimatorSpeed;

    /// <summary>
    /// Guards Freeze and Unfreeze so repeated calls do nothing.
    /// </summary>
    private bool _isFreezed;

    /// <summary>
    /// Last SpecialAbility animator value. SetActive writes it back into the Animator after the
    /// animator has been reset.
    /// </summary>
    private int _specialAbilityState;

    /// <summary>
    /// Pooled trajectory currently shown. It is released in HideDetonateAiming by deactivating its
    /// object.
    /// </summary>
    private DetonateTrajectory _detonateTrajectoryInstance;

    private GameObject _trajectoryPrefab;

    #region Rotation

    /// <summary>
    /// Lazily created by EnableMeleeAiming. While it is null, DisableMeleeAimingClient has nothing
    /// to hide.
    /// </summary>
    private AimingCone _meleeCone;
    #endregion

    // 0 - не оглушен; > 0 - оглушен.
    private int _stunState;

    /// <summary>
    /// Set by MarkAsVisibleInCamera and cleared in OnDisable.
    /// </summary>
    private bool _wasVisibleInCamera;

    /// <summary>
    /// Fetched on first use through the message stream by the PsiAimingConeController property.
    /// </summary>
    private PsiAimingConeController _psiAimingConeController;

    public Color HpBarColor
    {
        get { return _hpBarColor; }
    }

    public GameObject PsiBallAimingCone
    {
        get { return _psiBallAimingCone;}
    }
    
    public GameObject PsiRayAimingCone
    {
        get { return _psiRayAimingCone;}
    }

    public GameObject MeleeAttackAimingCone
    {
        get { return _meleeAttackAimingCone; }
    }

    public PsiRayController PsiRayController { get; private set; }
    /// <summary>
    /// Loaded on first access and cached afterwards.
    /// </summary>
    public Storage Storage
    {
        get
        {
            if (_storage == null)
                _storage = Storage.GetStorage();
            return _storage;
        }
    }

    public int CurrentWeaponIndex { get { return State.WeaponIndex.Value; } }

    public String Id { get { return State.Static.Value.PlayerId; } }

    public String Name { get { return State.Static.Value.Name; } }

    public bool BlockFightFinish { get { return State.Static.Value.BlockFightFinish; } }

    private PlayerType PlayerType { get { return State.Static.Value.Type; } }

    public ServerData.Bot.RankE Rank { get { return State.Static.Value.Rank; } }

    public int GroupId { get { return (int)State.Static.Value.Group; } }

    public bool ExpandCamera { get { return State.Static.Value.ExpandCamera; } }

    public bool WasVisibleInCamera { get { return _wasVisibleInCamera; } }

    public int PointId { get { return State.PointId.Value; } }
    
    #region Unit state
    public bool IsAlive { get; private set; }

    public bool IsGivingDamageBonus { get; private set; }

    public bool IsConsumableAiming { get; private set; }

    public bool IsPlayer { get; set; }

    public bool IsAlly { get; set; }

    public bool IsImmortal { get { return State.IsImmortal.Value; } }

    /// <summary>
    /// True only while the animator reports running and charging at the same time.
    /// </summary>
    public bool IsDetonating { get { return IsRunning() && IsCharging(); } }

    public Animator Animator { get; set; }

    public bool Mechanical { get { return _mechanical; } }

    #region Targeting

    public bool HeadShotEvent { get { return _headShotEvent; } }
    #endregion

    public UnitState State { get { return _state; } }

    public DamageReaction DamageReaction { get; set; }

    /// <summary>
    /// The setter does nothing when the pose is unchanged. On a change it writes the state, drops
    /// any pending Fire trigger, sets isStanding for Stand only, and announces the new pose.
    /// </summary>
    public Pose CurrentPose
    {
        get
        {
            return (Pose)State.CurrentPose.Value;
        }
        set
        {
            if (State.CurrentPose.Value != (int)value)
            {
                State.CurrentPose.UpdateValue((int)value, false);
                ResetAnimatorTrigger("Fire");
                SetAnimatorBool("isStanding", value == Pose.Stand);
                CommandsStreams.Main.OnNext<Unit>(EVENT_CHANGE_POSE, this);
            }
        }
    }

    public bool IsDetonateOrMelee
    {
        get { return State.IsDetonateOrMelee.Value; }
        set { State.IsDetonateOrMelee.UpdateValue(value, false); }
    }

    public List<WeaponView> Weapons { get; private set; }

    public ConsumableType LastConsumable { get { return (ConsumableType)State.LastConsumable.Value; } }

    /// <summary>
    /// Ray used for player shots and for sniper bias. Bot aiming also uses its direction in
    /// GetAimingTarget.
    /// </summary>
    public Ray TargetRay { get; set; }

    /// <summary>
    /// Looked up lazily by name. Because GetBone falls back to the root, the value is never null
    /// after the first read.
    /// </summary>
    public Transform Chest
    {
        get
        {
            if (_chest == null)
            {
                _chest = GetBone("Chest_M");
            }

            return _chest;
        }
    }

    /// <summary>
    /// Chests fills itself from Chest, so First finds at least one element whenever Chest resolved.
    /// </summary>
    public Transform FirstChest
    {
        get
        {
            return Chests.First();
        }
    }

    /// <summary>
    /// Calls OnValidate on every read so the array is filled from Chest before anyone uses it.
    /// </summary>
    public Transform[] Chests
    {
        get
        {
            OnValidate();
            return _chests;
        }
    }

    public Transform Head
    {
        get
        {
            if (_head == null)
            {
                _head = GetBone("Head_M");
            }

            return _head;
        }
    }

    public Transform RightHand
    {
        get
        {
            if (_rightHand == null)
            {
                _rightHand = GetBone("Slot_weapon_R");
            }

            return _rightHand;
        }
    }

    /// <summary>
    /// Null when the stored index does not reach into Weapons, for example index 0 before any
    /// weapon was added.
    /// </summary>
    public WeaponView CurrentWeapon
    {
        get
        {
            if (CurrentWeaponIndex < Weapons.Count)
            {
                return Weapons[CurrentWeaponIndex];
            }
            return null;
        }
    }

    /// <summary>
    /// The spline movement root when the component exists, otherwise the unit's own transform.
    /// </summary>
    public Transform RotationRoot
    {
        get
        {
            return _splineMovement != null ? _splineMovement.GetRoot() : transform;
        }
    }

    public bool IsRotateBehindCover
    {
        get { return _isRotateBehindCover; }
    }

    public bool LeanLock { get { return _leanLock; } }

    #endregion

    #region Controlled by animator

    public AimingController AimingController { get; private set; }

    /// <summary>
    /// Pushes isFiring to the animator only on a real change, but stores the value every time.
    /// </summary>
    public bool IsFiring
    {
        get { return _isFiring; }
        set
        {
            if (_isFiring != value)
            {
                SetAnimatorBool("isFiring", value);
            }
            _isFiring = value;
        }
    }

    public bool IsDamageBonusAffectsMechs { get; private set; }

    #endregion
    #region Ragdoll

    private readonly RagdollController _ragdollController = new RagdollController();

    public List<Collider> Colliders { get { return _colliders; } }
    #endregion

    public bool IsInvulnerable
    {
        get { return _invulnerableTimeLeft > 0f; }
    }

    public UnitHighlightController HighlightController { get; private set; }

    public bool SelectNearestTarget { get; set; }

    public IEnumerable<Renderer> MeshRenderers
    {
        get { return _meshRenderers; }
    }

    /// <summary>
    /// Runs once per instance. It caches components, bones, colliders and renderers before OnEnable
    /// subscribes to messages and before Init is called.
    /// </summary>
    public void Awake()
    {
        InitAimingController();
        InitPsiRayController();
        Animator = GetComponent<Animator>();
        
        Weapons = new List<WeaponView>();
        
        _splineMovement = GetComponent<SplineMovement>();
        _headBlowEffect = GetComponent<HeadBlowEffect>();
        _deathEffect = GetComponent<CustomDeathEffect>();

        DamageReaction = GetComponentInParent<DamageReaction>();
        
        _aimingConeController = new AimingConeController(this);
        _animatorController = new UnitAnimatorController(this);

        // Tagged weapon bones, searched including inactive children. The root is added when none
        // exist, so AddWeapon always has at least one bone.
        _weaponBones = Utils.FindChildrenByTag(transform, WEAPON_BONE_TAG, true);
        if (_weaponBones.Count == 0)
        {
            _weaponBones.Add(transform);
        }

        //calc colliders
        foreach (var item in TriggersColliders)
        {
            if (item != null)
            {
                item.enabled = true;
            }
        }

        // Collects every collider, including inactive ones, then removes the triggers. What
        // remains is the ragdoll body set, put on Ignore_Raycast so raycasts pass through it.
        _colliders = new List<Collider>(GetComponentsInChildren<Collider>(true));
        for (var i = 0; i < TriggersColliders.Length; i++)
        {
            _colliders.Remove(TriggersColliders[i]);
        }
        foreach (var c in _colliders)
        {
            c.gameObject.layer = Layers.Ignore_Raycast;
        }
        
        // The server strips all joints and rigidbodies, so ragdoll physics exists only on clients.
        if (NetworkServer.active)
        {
            Utils.RemoveComponentsInChildren<Joint>(gameObject, true);
            Utils.RemoveComponents<Joint>(gameObject);

            Utils.RemoveComponentsInChildren<Rigidbody>(gameObject, true);
            Utils.RemoveComponents<Rigidbody>(gameObject);
        }

        _meshRenderers.AddRange(GetComponentsInChildren<Renderer>(true));

        // An empty path leaves _trajectoryPrefab null.
        var trajectoryPrefabPath = ServerData.Storage.GetStorage().WeaponSettings.DetonateTrajectoryPrefab;
        if (!String.IsNullOrEmpty(trajectoryPrefabPath))
        {
            _trajectoryPrefab = Resources.Load<GameObject>(Utils.GetResourcesPath(trajectoryPrefabPath));
        }

        // Collects the renderers whose layer SetActiveShadows switches. The root object and
        // trigger objects are excluded.
        foreach (var item in _meshRenderers)
        {
            if (!IsTriggerCollider(item.gameObject) && item.gameObject != gameObject && item.gameObject.layer == 4)
            {
                _meshRenderersWithoutColliders.Add(item);
            }
        }

        RemoveAudioListener();

        // Built after the full renderer list exists; AddWeapon later appends weapon renderers to
        // that same list.
        HighlightController = new UnitHighlightController(this, _meshRenderers);
        CacheBones();

        // Psi eye roots exist only on clients. On the server the list stays null, which
        // DisablePsiPotentialEffect checks for.
        if (!NetworkServer.active)
        {
            _psiEffectRoots = Utils.FindChildrenByTag(transform, "PsiEye", true);
        }

        if (_grenade != null)
        {
            Pool.Instance.Reserve(_grenade, 1, false);
        }

        // Client-only preloading of effects, the explosion, the trajectory and the hand grenade,
        // so they are ready before first use.
        if (!NetworkServer.active)
        {
            if (_playerEffect != null)
            {
                _playerEffect.Preload();
            }

            if (_explosionPrefab != null)
            {
                Pool.Instance.Reserve(_explosionPrefab, 1, false);
            }

            // load prefab to local instance
            Pool.Instance.ReserveWithLimit(_trajectoryPrefab, 1, 6, false);

            // load grenade model
            if (_throwableGrenadePrefab != null)
            {
                // Builds the hand grenade model once up front and hides it until
                // InsertThrowableGranadeInHand shows it.
                GetThrowableGrenade(ConsumableType.Grenade).SetActive(false);
            }
        }

        // Gives each ragdoll collider a ColliderScaler; the list stays in the same order as
        // _colliders.
        foreach (var item in _colliders)
            _colliderScalers.Add(item.gameObject.GetComponentAlways<ColliderScaler>());
    }

    private void OnDestroy()
    {
        // Releases the animator controller created in Awake.
        Utils.DisposeAndSetNull(ref _animatorController);
    }

    #region Initialization
    /// <summary>
    /// Removes any AudioListener the unit's prefab contains, searching inactive children too.
    /// </summary>
    private void RemoveAudioListener()
    {
        var listener = GetComponentInChildren<AudioListener>(true);
        if (listener != null)
        {
            Destroy(listener);
        }
    }

    private void InitPsiRayController()
    {
        PsiRayController = gameObject.GetComponent<PsiRayController>();
    }

    /// <summary>
    /// Reading the properties triggers their lazy lookups so the bones are cached during Awake.
    /// </summary>
    private void CacheBones()
    {
        if (Chest == null)
        {
            Debug.Log("Can't find chest bone.");
        }

        if (Head == null)
        {
            Debug.Log("Can't find head bone.");
        }

        if (RightHand == null)
        {
            Debug.Log("Can't find right hand bone.");
        }
    }

    /// <summary>
    /// Runs first in Awake, so AimingController exists before anything else in Awake runs.
    /// </summary>
    private void InitAimingController()
    {
        AimingController = gameObject.GetComponentAlways<AimingController>();
        AimingController.Init(transform, LeanLock);
    }
    #endregion

    /// <summary>
    /// Clients only: creates the sniper laser under the unit, hidden and bound to this unit, until
    /// OnLaser activates it.
    /// </summary>
    private void Start()
    {
        if (NetworkServer.active || SniperLaser == null)
        {
            return;
        }

        var laserObj = Instantiate(SniperLaser);
        laserObj.transform.SetParent(transform);
        laserObj.gameObject.SetActive(false);
        _laser = laserObj.GetComponent<IWeaponLaser>();
        _laser.Init(this);
    }

    /// <summary>
    /// Finds a child by exact name and returns the root transform when none matches, so callers
    /// never get null.
    /// </summary>
    private Transform GetBone(string boneName)
    {
        var result = transform.FindChildByName(boneName);
        if (result == null)
        {
            result = transform;
        }

        return result;
    }

    public static Unit GetUnit(string id)
    {
        return GetUnit(unit => unit.Id == id);
    }

    public static Unit GetPlayerUnit()
    {
        return GetUnit(unit => unit.IsPlayer);
    }

    public static Unit GetAllyUnit()
    {
        return GetUnit(unit => unit.PlayerType == PlayerType.Ally);
    }

    /// <summary>
    /// Publishes EVENT_GET_UNIT with a callback, and every enabled unit passes itself in. When
    /// several match, the last one to answer wins; when none match, the result is null. The result
    /// is read right after OnNext returns, so only answers given during that call count.
    /// </summary>
    public static Unit GetUnit(Func<Unit, bool> condition)
    {
        Unit result = null;
        CommandsStreams.Main.OnNext(EVENT_GET_UNIT, (Action<Unit>)(unit =>
        {
            if (condition(unit))
            {
                result = unit;
            }
        }));

        return result;
    }

    /// <summary>
    /// Same broadcast as GetUnit, keeping every answering unit in answer order.
    /// </summary>
    public static List<Unit> GetAllUnits()
    {
        var result = new List<Unit>();
        CommandsStreams.Main.OnNext(EVENT_GET_UNIT, (Action<Unit>)(unit =>
        {
            result.Add(unit);
        }));

        return result;
    }

    /// <summary>
    /// Union of all renderer bounds, starting from the first renderer's bounds. Returns null when
    /// there are no renderers.
    /// </summary>
    private Bounds? GetBounds()
    {
        if (_meshRenderers.Count == 0)
        {
            return null;
        }

        var result = _meshRenderers.First().bounds;
        foreach (var item in _meshRenderers)
        {
            result.Encapsulate(item.bounds);
        }

        return result;
    }

    /// <summary>
    /// Edit mode only: shows the HP bar anchor, chest and head points, the root and the grenade
    /// targets.
    /// </summary>
    private void OnDrawGizmos()
    {
        if(Application.isPlaying) {
            return;
        }

        Gizmos.DrawIcon(transform.position + Vector3.up * 2, "warning.png", false);

        var current = Gizmos.color;

        Gizmos.color = Color.green;

        var bone = HpBarBone != null ? HpBarBone : transform;
        var pos = bone.position + new Vector3(0, HpBarOffset, 0);
        Gizmos.DrawCube(pos, new Vector3(1, 0.1f, 0.1f));

        Gizmos.color = Color.cyan;

        if (_chests.Length > 0)
        {
            foreach (var chest in _chests)
            {
                Gizmos.DrawWireCube(chest.position, new Vector3(0.05f, 0.05f, 0.05f));
            }
        }

        if (Head != null)
        {
            Gizmos.DrawWireCube(Head.position, new Vector3(0.05f, 0.05f, 0.05f));
        }

        //draw position

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position, 0.3f);


        foreach (var item in _grenadeTargets)
        {
            Gizmos.DrawSphere(item.transform.position, 0.2f);
        }

        Gizmos.color = current;
    }

    /// <summary>
    /// Starts with the root as best candidate and replaces it only with a strictly closer grenade
    /// target. With the root 3 away and two targets 2 and 2 away, the first of those two targets is
    /// returned.
    /// </summary>
    public Vector3 GetNearTarget(Vector3 position)
    {
        if (_grenadeTargets == null || _grenadeTargets.Length == 0)
        {
            return transform.position;
        }

        Vector3 result = transform.position;
        float distance = Vector3.Distance(position, transform.position);
        foreach(var target in _grenadeTargets)
        {
            var newDistance = Vector3.Distance(target.position, position);
            if (distance > newDistance)
            {
                result = target.position;
                distance = newDistance;
            }
        }

        return result;
    }

    public void FightFinished()
    {
        HighlightController.RemoveHighlight();
        SetAnimatorTrigger("FightFinished");
    }

    /// <summary>
    /// The zoom flag is stored on every machine. Only the local player's client hides the weapon
    /// model and tells the player controller the weapon's field of view and type. This branch
    /// expects a current weapon.
    /// </summary>
    public void Zoom(bool isZoomed)
    {
        State.Zoomed.UpdateValue(isZoomed, false);
        if (NetworkServer.active || !IsPlayer)
        {
            return;
        }

        if (isZoomed)
        {
            CurrentWeapon.PlayZoomInSound();
            CurrentWeapon.SetActive(false);

            CommandsStreams.Main.OnNext("PlayerController.ZoomIn", CurrentWeapon.Fov, CurrentWeapon.Type);
        }
        else
        {
            CurrentWeapon.SetActive(true);
            CommandsStreams.Main.OnNext("PlayerController.ZoomOut");
        }
    }

    public void SetMecanimEventReceiver(IMecanimEventReceiver receiver)
    {
        _playerMecanimEventReceiver = receiver;
    }

    public void SetDeathHandler(Network.Client.IDeathHandler deathHandler)
    {
        _deathHandler = deathHandler;
    }

    /// <summary>
    /// Subscribes State unless RestoreAnimator is cycling the object, then rebuilds all message
    /// subscriptions and resets the firing and stun flags. On clients it puts the trigger colliders
    /// back on Default, undoing the Ignore_Raycast that Kill or DeathOnView set.
    /// </summary>
    private void OnEnable()
    {
        if (!_lockState)
        {
            State.Subscribe(this);
        }

        _subscriptions = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<Unit>(EVENT_DISABLE_SHADOW, DisableShadow),
            CommandsStreams.Main.Subscribe<Action<Unit>>(EVENT_GET_UNIT, OnGetUnit),

            CommandsStreams.Main.Subscribe<LaserData>("Connector.laser", OnLaser),
            CommandsStreams.Main.Subscribe<AimingNotificationData>("Connector.aimingNotification", OnAimingNotification),
            CommandsStreams.Main.Subscribe<UnitData>("Connector.unitInit", OnInit),
            CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged),
            CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
            CommandsStreams.Main.Subscribe<HealthData>("Connector.setHealth", OnSetHealth),
            CommandsStreams.Main.Subscribe<PsiPowerData>("Connector.psiPowerChanged", OnPsiPowerChanged),
            CommandsStreams.Main.Subscribe<bool>("Aim.changeStateSniperAim", OnChangeSniperAim),
            CommandsStreams.Main.Subscribe<RespawnData>("Connector.respawn", OnUnitRespawn),
            CommandsStreams.Main.Subscribe<GroupDamageBonusData>("Connector.groupDamageBonusChanged", OnGroupDamageBonusChanged),
            CommandsStreams.Main.Subscribe<CameraZoomTargetData>("lastBotData.lastBot", OnCameraZoomTarget),
            CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChanged),
            CommandsStreams.Main.Subscribe<UnitRunOutData>(EVENT_RUNOUT, OnRunOut),

            CommandsStreams.Main.Subscribe<UnitShowStasisEffectData>("UnitShowStasisEffectData.showEffect", OnShowStasisActivationEffect),
            CommandsStreams.Main.Subscribe<UnitShowExplosionData>("UnitShowExplosionData.ShowExplosion", OnShowExplosion),
            CommandsStreams.Main.Subscribe<UnitShowLauncherEffectData>("UnitShowLauncherEffectData.ShowEffect", OnShowLauncherEffect),
            CommandsStreams.Main.Subscribe<UnitShowMuzzleData>("UnitShowMuzzleData.ShowMuzzle", OnShowMuzzle),
            CommandsStreams.Main.Subscribe<UnitPlayWeaponSoundData>("UnitPlayWeaponSoundData.playWeaponSound", OnPlayWeaponSound),
            CommandsStreams.Main.Subscribe<UnitSpawnMedicFxData>("UnitSpawnMedicFxData.showEffect", OnSpawnMedicFx),
            CommandsStreams.Main.Subscribe<UnitShowPsiRayData>("UnitShowPsiRayData.ShowRay", OnShowPsiRay),
        };

        _isAllowRagdoll = RagdollForceMin > 0f && RagdollForceMax > 0f;

        _isFiring = false;
        _stunState = 0;

        if (Animator != null)
        {
            Animator.enabled = true;
        }
        SetActiveShadows(true);

        if (NetworkClient.active)
        {
            SetCollidersLayer(Layers.Default);
        }
    }

    /// <summary>
    /// Reacts only when this unit is the aimer. The evasion notification starts only when the
    /// target is the local player and is stopped on any inactive notice.
    /// </summary>
    private void OnAimingNotification(AimingNotificationData data)
    {
        if (data.AimingUnitId != Id)
        {
            return;
        }

        if (data.IsActive)
        {
            var unit = GetUnit(data.TargetUnitId);
            if (unit != null && unit.IsPlayer)
            {
                var notificationDistance = Storage.FightSettings.EvasionNotificationDistance;
                _aimingNotificationManager.Init(this, unit, notificationDistance);
            }
        }
        else
        {
            _aimingNotificationManager.DeInit();
        }
    }

    /// <summary>
    /// Drops shadows only for this unit and only once it is dead.
    /// </summary>
    private void DisableShadow(Unit unit)
    {
        if (unit == this && !unit.IsAlive)
        {
            SetActiveShadows(false);
        }
    }

    /// <summary>
    /// Also called from the Chests getter, not only in the editor. It fills _chests from the Chest
    /// bone when the array is empty.
    /// </summary>
    private void OnValidate()
    {
        if (_chests == null || _chests.Length == 0)
        {
            if (Chest != null)
            {
                _chests = new[] { Chest};
            }
        }
    }

    /// <summary>
    /// Clears both flags, then takes the first buff cast by this unit in sorted order; any later
    /// buffs from it are ignored.
    /// </summary>
    private void OnGroupDamageBonusChanged(GroupDamageBonusData groupDamageBonus)
    {
        IsGivingDamageBonus = false;
        IsDamageBonusAffectsMechs = false;
        foreach (var buff in groupDamageBonus.Bonus.SortedBuffs)
        {
            if (buff.BufferPlayerId != null && buff.BufferPlayerId == Id)
            {
                IsGivingDamageBonus = true;
                IsDamageBonusAffectsMechs = buff.AffectMechs;
                break;
            }
        }
    }

    /// <summary>
    /// Client only: strips the aiming controller and plays the death animation on the unit the
    /// camera zooms to.
    /// </summary>
    private void OnCameraZoomTarget(CameraZoomTargetData data)
    {
        if (data.Id != Id || !NetworkClient.active)
        {
            return;
        }

        DestroyComponents();
        Animator.SetTrigger("Death");
    }

    private void OnHudStateChanged(HudStateData data)
    {
        SetAimingConeState(data.State == HudStateData.HudState.Game);
    }

    private void DestroyComponents()
    {
        Destroy(gameObject.GetComponent<AimingController>());
    }

    /// <summary>
    /// On clients this unit returns to Default layers through SetActive, which also resets the
    /// animator. The aiming cone and weapon come back, and the ragdoll is turned off. CurrentWeapon
    /// is expected to be present here.
    /// </summary>
    private void OnUnitRespawn(RespawnData respawnData)
    {
        var isThisUnit = respawnData.PlayerId == Id;

        if (isThisUnit)
        {
            if (NetworkClient.active)
            {
                SetActive(Layers.Default);
            }

            SetAimingConeState(true);
            ActivateRagdoll(false);

            CurrentWeapon.SetActive(true);

            Animator.SetBool("isSelf", IsPlayer);
            SetActiveShadows(true);
        }

        // Starts the invulnerability countdown only for this unit and only when the respawn asks
        // for it.
        var isScheduled = respawnData.Invulnerable && respawnData.PlayerId == Id;
        if (isScheduled)
        {
            _invulnerableTimeLeft = Storage.FightSettings.ReviveInvulnerabilityTime;
        }
    }

    /// <summary>
    /// Every unit hides its aiming cone, and only the player unit goes further. The player stops
    /// running, stands, and drops consumables unless the status is still Game outside PVP. The
    /// fight-finished animation plays only in PVP.
    /// </summary>
    private void OnGameOver(GameOverData data)
    {
        SetAimingConeState(false);
        if (!IsPlayer)
        {
            return;
        }
        DestroyComponents();

        if (data.CurrentStatus == GameOverData.Status.Game &&
            data.Mode != GameMode.PVP)
        {
            return;
        }

        SetIsRunning(false);
        Animator.SetBool("isStanding", true);
        SetConsumableActive(ConsumableType.None);

        if (data.Mode == GameMode.PVP)
        {
            FightFinished();
        }
    }

    /// <summary>
    /// The AFK flag is stored on every machine; only clients announce it so the marker is shown or
    /// hidden.
    /// </summary>
    public void SetAfk(bool value)
    {
        State.IsAfk.UpdateValue(value, false);
        
        if (NetworkServer.active)
        {
            return;
        }
        
        if (value)
        {
            CommandsStreams.Main.OnNext<Unit>(EVENT_SHOW_AFK, this);
        }
        else
        {
            CommandsStreams.Main.OnNext<Unit>(EVENT_HIDE_AFK, this);
        }
    }

    public void SyncAimingTarget(Vector3 newTargetPosition)
    {
        State.AimingTarget.UpdateValue(newTargetPosition, false);
    }

    /// <summary>
    /// Adds a health effect under this unit only for a matching player id with ShowEffect set. The
    /// prefab depends on whether this unit is the local player.
    /// </summary>
    private void OnSetHealth(HealthData data)
    {
        var shouldShowEffect = data.ShowEffect && data.PlayerId == Id && _playerEffect != null;
        if (!shouldShowEffect)
        {
            return;
        }

        var prefab = _playerEffect.GetHealthEffect(IsPlayer);
        if (prefab != null)
        {
            EffectQueue.EnqueEffect(prefab, effect =>
            {
                effect.transform.SetParent(transform, false);
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localRotation = Quaternion.identity;
            });
        }
    }

    /// <summary>
    /// Only a positive psi power value for this unit shows the effect, parented to the first chest
    /// bone.
    /// </summary>
    private void OnPsiPowerChanged(PsiPowerData data)
    {
        if (data.PsiPower <= 0
            || data.PlayerId != Id
            || _playerEffect == null)
        {
            return;
        }

        var prefab = _playerEffect.GetPsiEffect();
        if (prefab == null)
        {
            return;
        }

        EffectQueue.EnqueEffect(prefab, effect =>
        {
            effect.transform.SetParent(FirstChest, false);
        });
    }

    public void SetAnimatorOrientation(int direction)
    {
        SetAnimatorFloat(ORIENTATION_ANIMATOR_PARAM, direction);
    }

    public float GetAnimatorOrientation()
    {
        return _animatorController.GetAnimatorFloat(ORIENTATION_ANIMATOR_PARAM);
    }

    /// <summary>
    /// The local player's own model is hidden while sniper aiming and shown again when it ends.
    /// </summary>
    private void OnChangeSniperAim(bool value)
    {
        IsSniperAiming = value;
        if (IsPlayer)
        {
            SetVisible(!value);
        }
    }

    public bool IsSniperAiming { get; private set; }

    /// <summary>
    /// Renderers with shadows go to layer 4 and the rest to Default. Only renderers collected in
    /// Awake are affected.
    /// </summary>
    private void SetActiveShadows(bool shouldEnableShadows)
    {
        var layer = shouldEnableShadows ? 4 : Layers.Default;
        foreach (var renderer in _meshRenderersWithoutColliders)
        {
            renderer.gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Linear scan over TriggersColliders comparing game objects.
    /// </summary>
    private bool IsTriggerCollider(GameObject someObject)
    {
        for (int i = 0; i < TriggersColliders.Length; ++i)
            if (TriggersColliders[i].gameObject == someObject)
                return true;

        return false;
    }

    private void SetCollidersLayer(int layer)
    {
        foreach (var item in TriggersColliders)
        {
            item.gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Marks the unit dead and takes its hit triggers out of raycasts. Ragdoll-only units just wait
    /// RagdollWait and call OnDead. Others stop running and play the Death animation.
    /// </summary>
    public void Kill()
    {
        IsAlive = false;
        SetCollidersLayer(Layers.Ignore_Raycast);
        if (_ragdollOnly)
        {
            Utils.StartDelayedCoroutine(this, RagdollWait, OnDead);
        }
        else
        {
            SetIsRunning(false);

            SetAnimatorTrigger("Death");
        }
    }

    /// <summary>
    /// Runs OnDead after _deathDelay seconds.
    /// </summary>
    public void StartCoroutineOnDead()
    {
        Utils.StartDelayedCoroutine(this, _deathDelay, OnDead);
    }

    /// <summary>
    /// Toggles every body and weapon renderer, then the object of the current fire bone. Null
    /// renderers are skipped.
    /// </summary>
    public void SetVisible(bool value)
    {
        foreach (var item in _meshRenderers)
        {
            if(item != null)
            {
                item.enabled = value;
            }

        }
        
        if (CurrentWeapon == null)
        {
            return;
        }
        
        Transform bone = CurrentWeapon.GetFireBone(_fireBoneIndex);
        if (bone == null)
        {
            return;
        }

        bone.gameObject.SetActive(value);
    }

    /// <summary>
    /// Records the consumable in shared state, then applies the view. Init calls
    /// OnSetConsumableActive directly and so skips the state write.
    /// </summary>
    public void SetConsumableActive(ConsumableType type)
    {
        State.LastConsumable.UpdateValue((int)type, false);
        OnSetConsumableActive(type);
    }

    /// <summary>
    /// The weapon is shown only when no consumable is held and the unit is alive. The launcher
    /// model is shown only for the Launcher type, and the local player's aim UI is told whether
    /// this consumable aims.
    /// </summary>
    public void OnSetConsumableActive(ConsumableType type)
    {
        if(CurrentWeapon != null)
        {
            CurrentWeapon.SetActive(type == ConsumableType.None && IsAlive);
        }

        IsConsumableAiming = type.HasAiming();
        if (!NetworkServer.active)
        {
            UpdateAimingView();
            if(_launcher != null)
            {
                _launcher.AllChildSetActiveRecursively(type == ConsumableType.Launcher);
            }

            if (IsPlayer)
            {
                CommandsStreams.Main.OnNext("Aim.consumableAiming", IsConsumableAiming, type);
            }
        }
    }

    /// <summary>
    /// Client-side death view. Damage is first turned into percent of max health: 50 damage at 200
    /// max health gives 25. shouldActivateRagdoll is decided before the head blow check, so after a
    /// head blow the ragdoll still activates, only with zero force.
    /// </summary>
    private void DeathOnView(float damage, HpData data)
    {
        DisableAnimatorEventActivator();

        SetCollidersLayer(Layers.Ignore_Raycast);
        SetAimingConeState(false);

        if (CurrentWeapon != null)
        {
            CurrentWeapon.HideMuzzle();
            CurrentWeapon.HighlightController.ResetHighlight();
            CurrentWeapon.ActivateRagdoll(transform.position);
        }
        IsAlive = false;

        damage *= 100.0f / data.MaxHealth;
        float force = GetRagdollForce(damage, Storage);
        bool shouldActivateRagdoll = !Mathf.Approximately(force, 0);

        if (_headBlowEffect != null && _headBlowEffect.TryBlowHead(data))
        {
            force = 0;
            DisablePsiPotentialEffect();
        }

        if (shouldActivateRagdoll)
        {
            ActivateRagdollWithForce(data, force);
        }
    }

    /// <summary>
    /// Notifies the AnimatorEventActivator, if one is present, that the unit died.
    /// </summary>
    private void DisableAnimatorEventActivator()
    {
        AnimatorEventActivator eventActivator = gameObject.GetComponent<AnimatorEventActivator>();
        if(eventActivator != null)
        {
            eventActivator.OnDeath();
        }
    }

    /// <summary>
    /// Up force defaults to the minimum. For explosive weapons it is interpolated by distance: at
    /// the blast centre it is the maximum, at or beyond the radius the minimum. With radius 5 and
    /// distance 2.5 it is the midpoint.
    /// </summary>
    private void ActivateRagdollWithForce(HpData data, float force)
    {
        ActivateRagdoll(true);

        float upForce = Storage.FightSettings.RagdollMinExplosionUpForce;
        var explosionRadius = Storage.GetExplosionRadius(data.WeaponId);
        if (!Mathf.Approximately(explosionRadius, 0))
        {
            // if unit scheduled to death by grenade explosion then upForce related with distance to explosion
            var distanceToExplosion = Vector3.Distance(data.ForcePosition, transform.position);
            var normalizedExplosionDistance = Mathf.Clamp01(distanceToExplosion / explosionRadius);
            upForce = Mathf.Lerp(
                Storage.FightSettings.RagdollMaxExplosionUpForce,
                Storage.FightSettings.RagdollMinExplosionUpForce,
                normalizedExplosionDistance);
        }

        if (_deathEffect != null)
        {
            // The custom effect runs _deathDelay before OnDead; with RagdollWait 2 and _deathDelay
            // 0.5 it starts after 1.5 seconds, and never below 0.
            var delay = Mathf.Max(0, RagdollWait - _deathDelay);
            _deathEffect.ScheduleEffect(delay);
        }

        ApplyForce(force, data.ForcePosition, upForce);
        Utils.StartDelayedCoroutine(this, RagdollWait, OnDead);
    }

    /// <summary>
    /// Radius 0 in AddExplosionForce applies the full force to every body regardless of distance
    /// from the position.
    /// </summary>
    private void ApplyForce(float force, Vector3 position, float upForce)
    {
        foreach (var rigidbody in _ragdollController.Rigidbodies)
        {
            rigidbody.AddExplosionForce(force, position, 0, upForce);
        }
    }

    /// <summary>
    /// Maps damage percent linearly into the force range. With min 20, max 80, forces 2 to 10 and
    /// damage 50: (30 / 60) * 8 + 2 = 6. Damage below 20 gives 0 unless the unit is ragdoll-only,
    /// in which case 10 is clamped up to 20 and yields RagdollForceMin. A disallowed ragdoll always
    /// gives 0.
    /// </summary>
    public float GetRagdollForce(float damage, Storage storage)
    {
        var minRagdollDamage = storage.FightSettings.RagdollDamageMinValue;
        var maxRagdollDamage = storage.FightSettings.RagdollDamageMaxValue;
        // Активировать рэгдолл, если дамаг от выстрела превышает порог.
        if ((!_ragdollOnly && damage < minRagdollDamage) || !_isAllowRagdoll)
        {
            return 0;
        }

        damage = Mathf.Max(minRagdollDamage, Mathf.Min(maxRagdollDamage, damage));
        return (damage - minRagdollDamage) / (maxRagdollDamage - minRagdollDamage)
            * (RagdollForceMax - RagdollForceMin) + RagdollForceMin;
    }

    #region Ragdoll
    /// <summary>
    /// While the ragdoll is on, network transform smoothing is off and the animator may be off.
    /// Every body collider is made solid and is enabled only while the ragdoll is active.
    /// </summary>
    private void ActivateRagdoll(bool value)
    {
        _isRagdollActivated = value;
        SetNetworkSync(!value);

        if (_ragdollDisableAnimator)
        {
            Animator.enabled = !value;
        }

        if (value)
        {
            _ragdollController.Enable();
        }
        else
        {
            _ragdollController.Disable(gameObject);
        }

        for (int i = 0; i < _colliders.Count; ++i)
        {
            _colliders[i].isTrigger = false;
            _colliders[i].enabled = value;
        }
    }

    /// <summary>
    /// Weapon scatter, recoil and muzzle direction update on all machines. The muzzle follows the
    /// synced aiming target or the aiming controller's rotation. Clients also count down
    /// invulnerability, refresh aiming visuals and tick aiming notifications.
    /// </summary>
    void Update()
    {
        var weapon = CurrentWeapon;
        if (weapon != null)
        {
            weapon.DynamicScatter.UpdateLogic();
            weapon.CameraRecoil.UpdateLogic();
            if (weapon.UseAimingBoneDirection)
            {
                weapon.UpdateMuzzle(_state.AimingTarget.Value);
            }
            else
            {
                weapon.UpdateMuzzle(AimingController.LastRotation);
            }
        }

        if (!NetworkServer.active)
        {
            if (IsInvulnerable)
            {
                _invulnerableTimeLeft -= Time.DeltaTime;
                // When invulnerability ends while the unit is highlighted, the highlight switches
                // to the grenade highlight settings.
                if (!IsInvulnerable && HighlightController.IsHighlighted)
                {
                    HighlightController.SetHighlight(HighlightController.GrenadeHighlightSettings);
                }
            }

            if (weapon != null)
            {
                UpdateAimingView();
            }

            _aimingNotificationManager.Update();
        }
    }

    /// <summary>
    /// Caps ragdoll speeds by comparing squared magnitudes, so no square root is taken per body.
    /// </summary>
    private void FixedUpdate()
    {
        if (!_isRagdollActivated)
        {
            return;
        }
        
        var maxVelocitySquared = _maxRagdollVelocity * _maxRagdollVelocity;
        foreach (var body in _ragdollController.Rigidbodies)
        {
            if (body != null)
            {
                if (body.velocity.sqrMagnitude > maxVelocitySquared)
                {
                    body.velocity = body.velocity.normalized * _maxRagdollVelocity;
                }
            }
        }
    }

    /// <summary>
    /// Enables or disables the SmoothTransform, if present; ActivateRagdoll turns it off while
    /// physics moves the body.
    /// </summary>
    private void SetNetworkSync(bool state)
    {
        SmoothTransform transform = GetComponent<SmoothTransform>();
        if (transform != null)
        {
            transform.enabled = state;
        }
    }
    #endregion
    /// <summary>
    /// Damage summed per shot counter. CreateBullets gives all projectiles of one volley the same
    /// counter, so a multi-pellet volley's damage adds up here. Init clears it.
    /// </summary>
    private readonly Dictionary<int, int> _damages = new Dictionary<int, int>();

    private void OnHpChanged(HpData data)
    {
        if (data.TargetId != Id)
        {
            return;
        }

        Health = Mathf.RoundToInt(data.Health);
        FullHealth = data.MaxHealth;

        var damage = data.Damage;

        // Sums only multi-projectile volleys with a counter. With counter 7 and three 10-damage
        // pellets, the stored total goes 10, 20, 30, so a killing third pellet passes 30 to
        // DeathOnView.
        if (data.Damage > 0 && data.Counter > 0 && data.ProjectilesCount > 1)
        {
            if (_damages.ContainsKey(data.Counter))
            {
                damage = _damages[data.Counter] + data.Damage;
                _damages[data.Counter] = damage;
            }
            else
            {
                _damages.Add(data.Counter, data.Damage);
            }
        }

        // The death view runs only when the reported health has reached zero or below.
        if (data.Health > 0f)
        {
            return;
        }

        DeathOnView(damage, data);
    }

    /// <summary>
    /// Per-life reset. The bullet counter restarts at 1, the Id is appended to the object name on
    /// each call, and the ragdoll is turned off before the animator rebinds. Client bots without
    /// weapons get their bot weapon. The final call shows the weapon and sets up aiming.
    /// </summary>
    public void Init()
    {
        BulletCounter = 1;
        IsAlive = true;
        name += " " + Id;

        _damages.Clear();

        _fireBoneIndex = 0;
        CreateLauncher();

        ActivateRagdoll(false);
        Animator.Rebind();

        if (PsiRayController != null)
        {
            PsiRayController.Init(Id);
        }

        if (NetworkClient.active)
        {
            if (Weapons.Count == 0)
            {
                AddWeapon(Network.Weapon.CreateClientBotWeapon(State.BotId, Storage));
            }
        }
        OnSetConsumableActive(ConsumableType.None); // init AimingView
    }

    /// <summary>
    /// Only PlayerType.Player units with a tagged weapon bone get a launcher model, parented to the
    /// first such bone.
    /// </summary>
    private void CreateLauncher()
    {
        var weaponBone = transform.FindChildByTag(WEAPON_BONE_TAG);
        var hasWeaponBone = weaponBone != null;
        if (hasWeaponBone && PlayerType == PlayerType.Player)
        {
            _launcher = CreateWeapon(LAUNCHER_PREFAB_PATH);
            _launcher.transform.SetParent(weaponBone, false);
        }
    }

    public void PutAnimatorState(AnimatorFrame frame)
    {
        _animatorController.PutAnimatorState(frame);
    }

    /// <summary>
    /// The flag is stored on every machine. Only clients with psi power enabled put one pooled
    /// effect under each psi eye root.
    /// </summary>
    public void EnablePsiPotentialEffect()
    {
        State.HasPsiPotentialEffect.UpdateValue(true, false);

        var userInfo = UserInfo.GetUserInfo();
        if (NetworkServer.active || !userInfo.IsPsiPowerEnabled())
        {
            return;
        }
        
        var psiPotentialEffectPrefab = Resources.Load<GameObject>(Storage.PsiSettings.PsiPotentialEffectPrefab);
        foreach (var effectRoot in _psiEffectRoots)
        {
            var effect = Pool.Instance.Get(psiPotentialEffectPrefab);
            effect.transform.SetParent(effectRoot, false);
        }
    }

    /// <summary>
    /// Client only, and skipped when the roots were never collected.
    /// </summary>
    public void DisablePsiPotentialEffect()
    {
        if (!NetworkServer.active && _psiEffectRoots != null)
        {
            foreach (var effectRoot in _psiEffectRoots)
            {
                effectRoot.DeactivateAllChilds();
            }
        }
    }

    /// <summary>
    /// Every unit shows its aiming cone and notifies its IUnitComponents. Only the unit whose id
    /// matches becomes the player. On clients it loses its SmoothTransform, and on non-servers its
    /// weapons are initialised and the current weapon is shown.
    /// </summary>
    public void OnInit(UnitData data)
    {
        if (data.PlayerId == Id)
        {
            IsPlayer = true;
            if (NetworkClient.active)
            {
                // Removing SmoothTransform also makes later SetNetworkSync calls find nothing for
                // this unit.
                Destroy(GetComponent<SmoothTransform>());

                // Выставить позу стоя после лобби. Баг на клиенте - если герой стоял, то он сразу при старте падал лицом в грунт.
                State.CurrentPose.UpdateValue((int)Pose.Stand, false);
            }

            if (!NetworkServer.active)
            {
                foreach (var weapon in Weapons)
                {
                    weapon.Init(IsPlayer, this, data);
                }
                CurrentWeapon.SetActive(true);
            }
            Animator.SetBool("isSelf", IsPlayer);
            CommandsStreams.Main.OnNext<Unit>(EVENT_CREATE_PLAYER_UNIT, this);
        }

        SetAimingConeState(true);

        var components = GetComponentsInChildren<IUnitComponent>();
        if (components != null)
        {
            foreach (var component in components)
            {
                component.OnUnitInit(data);
            }
        }
    }

    /// <summary>
    /// Clients hide the unit's HP bar while it is immortal and show it again afterwards.
    /// </summary>
    public void SetImmortalMode(bool immortalMode, bool disableAutoAimWithImmortal = false)
    {
        State.IsImmortal.UpdateValue(immortalMode, false);
        State.DisableAutoAimWithImmortal.UpdateValue(disableAutoAimWithImmortal, false);

        if (!NetworkServer.active)
        {
            CommandsStreams.Main.OnNext("HpBar.setState", Id, !immortalMode);
        }
    }

    public void SetAnimatorTrigger(string name)
    {
        _animatorController.SetAnimatorTrigger(name);
    }

    public void ResetAnimatorTrigger(string name)
    {
        _animatorController.ResetAnimatorTrigger(name);
    }

    public void SetAnimatorBool(string name, bool value)
    {
        _animatorController.SetAnimatorBool(name, value);
    }

    public void SetAnimatorInt(string name, int value)
    {
        _animatorController.SetAnimatorInt(name, value);
    }

    public void SetAnimatorFloat(string name, float value)
    {
        _animatorController.SetAnimatorFloat(name, value);
    }

    /// <summary>
    /// Setting the cone state also always hides the melee cone.
    /// </summary>
    private void SetAimingConeState(bool state)
    {
        _aimingConeController.SetAimingConeState(state);
        DisableMeleeAimingClient();
    }

    private void UpdateAimingView()
    {
        _aimingConeController.UpdateAimingView();
    }

    public void SetPointId(int id)
    {
        State.PointId.UpdateValue(id, false);
    }

    public void StartReload()
    {
        SetAnimatorBool("isReloading", true);
    }

    public void Reload()
    {
        SetAnimatorTrigger("Reload");
    }

    public void StopReload()
    {
        SetAnimatorBool("isReloading", false);
    }

    public void SetIsRunning(bool value)
    {
        SetAnimatorBool("isRunning", value);
    }

    /// <summary>
    /// The aiming controller gets the full rotation, while the body keeps only the yaw so it stays
    /// upright.
    /// </summary>
    public void SetRotation(Quaternion rotation)
    {
        AimingController.SetRotation(rotation);
        transform.rotation = Quaternion.Euler(new Vector3(0, rotation.eulerAngles.y, 0));
    }

    /// <summary>
    /// The primary weapon is added first, so it sits at index 0 and starts active.
    /// </summary>
    public void AddWeapons(UnitWeapons weapons)
    {
        AddWeapon(Network.Weapon.CreateClientWeapon(weapons.PrimaryId, Storage));
        AddWeapon(Network.Weapon.CreateClientWeapon(weapons.SecondaryId, Storage));
    }

    /// <summary>
    /// One view holds one weapon copy per weapon bone. The new weapon's renderers join the shared
    /// list. Only the first view added is active; later ones start hidden.
    /// </summary>
    public void AddWeapon(Network.Weapon playerWeapon)
    {
        var view = WeaponView.Create(playerWeapon);
        var prefabPath = playerWeapon.PrefabPath;
        if (prefabPath.IsNonEmpty())
        {
            foreach (var bone in _weaponBones)
            {
                var weapon = CreateWeapon(prefabPath);
                var weaponObj = weapon.gameObject;
                
                weaponObj.transform.SetParent(bone, false);
                view.AddWeapon(weapon);
                _meshRenderers.AddRange(view.GetWeaponsRenderers());
            }
        }
        view.SetActive(Weapons.Count == 0);

        Weapons.Add(view);
    }

    /// <summary>
    /// Takes each weapon's renderers out of the shared list before destroying the weapon, then
    /// empties Weapons.
    /// </summary>
    public void RemoveWeapons()
    {
        if (!NetworkServer.active)
        {
            HighlightController.ResetWeaponsHighlight();
        }
        foreach (var weapon in Weapons)
        {
            var weaponRenders = weapon.GetWeaponsRenderers();
            _meshRenderers.RemoveAll(weaponRenders.Contains);
            weapon.Destroy();
        }
        Weapons.Clear();
    }

    /// <summary>
    /// Clients take weapon objects from the shared pool; otherwise they are created through
    /// SpawnManager. The server also strips rigidbodies. The weapon is zeroed in local space so it
    /// sits exactly on the bone it is parented to.
    /// </summary>
    private Weapon CreateWeapon(string prefabPath)
    {
        var prefab = ResourceManager.LoadSync(prefabPath);
        GameObject weaponObj;

        if (NetworkClient.active)
        {
            weaponObj = Pool.Instance.Get(prefab);
        }
        else
        {
            weaponObj = Network.SpawnManager.Create(prefab);
        }

        if (NetworkServer.active)
        {
            Utils.RemoveComponentsInChildren<Rigidbody>(weaponObj, true);
            Utils.RemoveComponents<Rigidbody>(weaponObj);
        }

        var weapon = weaponObj.GetComponentInChildren<Weapon>();
        weapon.OriginPrefab = prefab;
        if (_aimingBone != null)
        {
            weapon.AimingBone = _aimingBone;
        }
        weapon.Reset(); // reset visible of animation
        var weaponTransform = weaponObj.transform;
        weaponTransform.localPosition = Vector3.zero;
        weaponTransform.localRotation = Quaternion.identity;

        return weapon;
    }

    /// <summary>
    /// The value is stored everywhere. The hand model is shown only on the local player's client
    /// and only when a grenade prefab and hand slot exist.
    /// </summary>
    public void InsertThrowableGranadeInHand(ConsumableType type)
    {
        State.ThrowableGrenadeInHand.UpdateValue((int)type, false);
        if (!NetworkServer.active && _grenade && _rightHandSlot && IsPlayer)
        {
            GetThrowableGrenade(type).SetActive(true);
        }
    }

    /// <summary>
    /// Server side: broadcasts to clients that this unit's stasis effect should play.
    /// </summary>
    public void ShowStasisActivationEffect(Game game)
    {
        var data = UnitShowStasisEffectData.Create(GetSpawnNetId());
        game.Broadcast(UnitShowStasisEffectData.MsgType, data);
    }

    /// <summary>
    /// Plays the effect only on the unit whose spawn net id matches.
    /// </summary>
    private void OnShowStasisActivationEffect(UnitShowStasisEffectData data)
    {
        if (data.NetId == GetSpawnNetId())
        {
            ShowStasisActivationEffect();
        }
    }

    public void ShowStasisActivationEffect()
    {
        var prefab = _playerEffect.GetStasisActivateEffect();
        if (prefab != null)
        {
            EffectQueue.EnqueEffect(prefab, (effect) =>
            {
                effect.transform.SetParent(RotationRoot, false);
            });
        }
    }

    private GameObject GetThrowableGrenade(ConsumableType type)
    {
        return _throwableGrenade ?? (_throwableGrenade = Instantiate(_throwableGrenadePrefab, _rightHandSlot, false));
    }

    /// <summary>
    /// Uses the unit's own grenade prefab when none is given and does nothing when neither exists.
    /// For the player it hides the hand model and announces the throw before spawning.
    /// </summary>
    public void ThrowGrenade(Vector3 origin, Vector3 target, GrenadeData data, bool isBot = false, GameObject prefab = null, bool isFake = false, bool isNeedSync = false)
    {
        if (prefab == null)
        {
            prefab = _grenade;
        }

        if (!prefab)
        {
            return;
        }
        
        if (IsPlayer)
        {
            GetThrowableGrenade(ConsumableType.Grenade).SetActive(false);
            CommandsStreams.Main.OnNext(EVENT_THROW_GRENADE);
        }

        SpawnGrenade(prefab, origin, grenade =>
        {
            grenade.Init(
                origin, 
                target, 
                Id, 
                PlayerType,
                (Groups)GroupId, 
                data, 
                Grenade.TypeE.Grenade, 
                isFake, 
                isNeedSync);
        }, isFake);
    }

    /// <summary>
    /// The last spawned grenade is kept in the Grenade property. It takes the unit's layer and is
    /// registered with the game only when it is not fake.
    /// </summary>
    private void SpawnGrenade(GameObject prefab, Vector3 position, Action<Grenade> callback, bool isFake = false)
    {
        SpawnManager.Create(prefab, go =>
        {
            var grenade = go.GetComponent<Grenade>();
            Grenade = grenade;
            go.transform.position = position;
            go.layer = gameObject.layer;

            callback(grenade);

            if (!isFake)
            {
                Game.SpawnObject(gameObject.layer, grenade);
            }
        }, false);
    }

    private void OnGetUnit(Action<Unit> callback)
    {
        callback(this);
    }

    /// <summary>
    /// Only lasers fired by this unit are handled. The target lookup fails quietly when the target
    /// unit is not found, and the weapon glare effects then start or stop with the laser.
    /// </summary>
    private void OnLaser(LaserData data)
    {
        if (data.FromId != Id)
        {
            return;
        }

        if(_laser != null)
        {
            _laser.SetActive(data.IsActive);

            if (data.IsActive)
            {
                var target = GetUnit(data.ToId);
                if (target != null)
                {
                    _laser.Init(GetAimingBone(), target, data.Duration);
                }
            }
        }

        var glare = CurrentWeapon.GetGlare();
        foreach (var item in glare)
        {
            if (item == null)
            {
                continue;
            }

            item.gameObject.SetActive(data.IsActive);
            if (data.IsActive)
            {
                item.Play();
            }
            else
            {
                item.Stop();
            }
        }
    }

    /// <summary>
    /// The old weapon's muzzle is hidden before the index changes. All views are then hidden and
    /// only the new current one is shown, so the new index must point into Weapons.
    /// </summary>
    public void WeaponChange(int weaponIndex)
    {
        if (!NetworkServer.active && CurrentWeapon != null)
        {
            CurrentWeapon.HideMuzzle();
        }

        State.WeaponIndex.UpdateValue(weaponIndex, false);

        foreach (var item in Weapons)
        {
            item.SetActive(false);
        }
        CurrentWeapon.SetActive(true);

        if (!NetworkServer.active)
        {
            CommandsStreams.Main.OnNext<Unit>(EVENT_CHANGE_WEAPON, this);
            UpdateAimingView();
        }
    }

    /// <summary>
    /// Forwards every animation event to the attached receiver on all machines. Explosions,
    /// footsteps and exploders are handled only off the server, and the local player's client also
    /// passes the event to the fire controller.
    /// </summary>
    public void EventHandler(string mecanimEvent)
    {
        if (_playerMecanimEventReceiver != null)
        {
            _playerMecanimEventReceiver.EventHandler(mecanimEvent);
        }

        if (NetworkServer.active)
        {
            return;
        }

        switch (mecanimEvent)
        {
            case "Explode":
                Explode();
                break;
            case "Footstep":
                PlayFootstepSound();
                break;
        }

        ActivateExploders(mecanimEvent);

        if (NetworkClient.active && IsPlayer)
        {
            CommandsStreams.Main.OnNext("ClientFireController.AnimEvent", mecanimEvent);
        }
    }

    public void PlayFootstepSound()
    {
        CommandsStreams.Main.OnNext<Unit>(EVENT_FOOTSTEP, this);
    }

    /// <summary>
    /// Gathers the exploders in the scene that accept this event at this position, then explodes
    /// only the one nearest the unit.
    /// </summary>
    private void ActivateExploders(string eventName)
    {
        var position = transform.position;
        var exploders = new List<Exploder>();
        CommandsStreams.Main.OnNext("exploder.GetExploders", (Action<Exploder>)(exploder =>
        {
            if (exploder.Check(eventName, position))
            {
                exploders.Add(exploder);
            }
        }));

        if (exploders.Count == 0)
        {
            return;
        }

        exploders.Sort((first, second) =>
        {
            return Vector3.Distance(position, first.transform.position).CompareTo(Vector3.Distance(position, second.transform.position));
        });
        exploders.First().Explode();
    }

    /// <summary>
    /// Server side: broadcasts an explosion at a position, skipped when there is no explosion
    /// prefab.
    /// </summary>
    public void ShowExplosion(Game game, Vector3 position)
    {
        if (_explosionPrefab == null)
        {
            return;
        }

        var data = UnitShowExplosionData.Create(GetSpawnNetId(), position);
        game.Broadcast(UnitShowExplosionData.MsgType, data);
    }

    /// <summary>
    /// Places the explosion at the world position without a parent and requests a camera shake of
    /// strength 1.
    /// </summary>
    private void OnShowExplosion(UnitShowExplosionData data)
    {
        if (_explosionPrefab == null || data.NetId != GetSpawnNetId())
        {
            return;
        }

        var position = data.Position;
        EffectQueue.EnqueEffect(_explosionPrefab, position, (explosion) =>
        {
            explosion.transform.SetParent(null);
            explosion.transform.position = position;
            CommandsStreams.Main.OnNext("CameraShakingController.GrenadeEffect", 1f);
        });
    }

    /// <summary>
    /// Explodes every Exploder under this unit.
    /// </summary>
    public void Explode()
    {
        foreach (var item in GetComponentsInChildren<Exploder>())
        {
            item.Explode();
        }
    }

    private void OnDead()
    {
        if (_deathHandler != null)
        {
            _deathHandler.OnDead();
        }
    }

    public void UpdateAnimatorWeaponType()
    {
        SetAnimatorInt("WeaponType", (int)CurrentWeapon.Type);
    }

    public void UpdateSpecialAbilityState(int specialAbility)
    {
        _specialAbilityState = specialAbility;
        SetAnimatorInt("SpecialAbility", specialAbility);
    }

    /// <summary>
    /// Server marks the unit alive again and tells clients, whose OnRunOut does the same for the
    /// matching id.
    /// </summary>
    public void RunOut(Game game)
    {
        IsAlive = true;
        game.Broadcast(UnitRunOutData.MsgType, UnitRunOutData.Create(Id));
    }

    private void OnRunOut(UnitRunOutData data)
    {
        if (data.PlayerId == Id)
        {
            IsAlive = true;
        }
    }

    public void SetSlotAndUpdatePosition(MapPoint.SlotData slot)
    {
        // Moves to the slot, then stores the resulting position and rotation in state so client
        // and server agree.
        SetPositionAndRotation(slot.Transform.position, slot.Transform.rotation);

        // Синхронизировать клиента и сервер
        State.UnitPosition.UpdateValue(new UnitPosition(transform.position, transform.rotation), false);
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        transform.SetPositionAndRotation(position, rotation);
        AimingController.SetRotation(rotation);
    }

    public int BulletCounter { get; set; }

    public PsiAimingConeController PsiAimingConeController
    {
        get
        {
            if (_psiAimingConeController == null)
            {
                _psiAimingConeController = Utils.GetFromStream<PsiAimingConeController>("PsiAimingConeController.EventGet", null);
            }
            return _psiAimingConeController;
        }
    }

    public bool IsSpecialEffectActive
    {
        get; set;
    }

    /// <summary>
    /// Values of StunState.
    /// </summary>
    public static class StunStateE
    {
        public const int Normal = 0;
    }

    /// <summary>
    /// The setter also writes the animator; ProcessClientAnimatorData updates the field alone from
    /// animator data.
    /// </summary>
    public int StunState
    {
        get { return _stunState; }
        set
        {
            _stunState = value;
            SetAnimatorInt("Stun", value);
        }
    }

    /// <summary>
    /// Puts the unit on a layer, resets the animator by toggling the object, and then writes the
    /// weapon type and special ability back into the fresh animator.
    /// </summary>
    public void SetActive(int layer)
    {
        gameObject.layer = layer;
        RestoreAnimator();
        SetCollidersLayer(layer);
        UpdateAnimatorWeaponType();
        UpdateSpecialAbilityState(_specialAbilityState);
    }

    /// <summary>
    /// Deactivating and reactivating the object resets the Animator. That cycle also runs
    /// OnDisable, which clears both handlers and the message subscriptions. The handlers are saved
    /// and restored here, OnEnable rebuilds the subscriptions, and _lockState keeps State
    /// subscribed.
    /// </summary>
    public void RestoreAnimator()
    {
        var playerHandler = _playerMecanimEventReceiver;
        var deathHandler = _deathHandler;

        _lockState = true;
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        _lockState = false;

        _playerMecanimEventReceiver = playerHandler;
        _deathHandler = deathHandler;
    }

    /// <summary>
    /// Falls back in order: first chest when psi aiming or unarmed, then the weapon's aiming bone,
    /// then the fire bone.
    /// </summary>
    private Transform GetAimingBone()
    {
        if (IsPsiAimingOrEmptyWeapon())
            return FirstChest;

        Transform bone = CurrentWeapon.GetAimingBone();
        return bone == null ? GetFireBone() : bone;
    }

    /// <summary>
    /// The fire bone at the current index, or the root when the weapon has none there.
    /// </summary>
    private Transform GetFireBone()
    {
        if (IsPsiAimingOrEmptyWeapon())
            return FirstChest;

        Transform bone = CurrentWeapon.GetFireBone(_fireBoneIndex);
        return bone == null ? transform : bone;
    }

    private bool IsPsiAimingOrEmptyWeapon()
    {
        var isPsiAiming = IsConsumableAiming && LastConsumable == ConsumableType.PsiPower;
        return isPsiAiming || CurrentWeapon == null;
    }

    public Vector3 GetAimingBonePosition()
    {
        return GetAimingBone().position;
    }

    public Vector3 GetFireBonePosition()
    {
        return GetFireBone().position;
    }

    /// <summary>
    /// Syncs an aiming point only for weapons that aim from the aiming bone.
    /// </summary>
    public void UpdateAimingTarget(Transform target)
    {
        if (CurrentWeapon.UseAimingBoneDirection)
        {
            var shotBone = GetAimingBonePosition();
            var direction = GetAimingTarget(target, shotBone, target.position);
            SyncAimingTarget(direction);
        }
    }

    /// <summary>
    /// Bots aim from the aiming bone or the fire bone depending on the weapon, but the bullets
    /// always start at the fire bone.
    /// </summary>
    public void BotShoot(Network.Weapon weapon, float timestamp, Transform target)
    {
        SetAnimatorTrigger("Fire");

        var shotBone = GetFireBonePosition();
        var direction = Vector3.zero;
        if (CurrentWeapon.UseAimingBoneDirection)
        {
            var aimBone = GetAimingBonePosition();

            direction = GetAimingTarget(target, aimBone, target.position);
            SyncAimingTarget(direction);
        }
        else
        {
            direction = GetAimingTarget(target, shotBone, target.position);
        }
        var ray = new Ray(shotBone, direction - shotBone);
        CreateBullets(weapon, timestamp, ray, shotBone);
        UpdateFireBoneIndex();
    }

    /// <summary>
    /// Projects along TargetRay's direction for the distance between firing point and target, then
    /// sets the height to the target's own y, which replaces the vertical offset added just before.
    /// Firing from (0,1,0) at a target at (0,0,10) with the ray along +Z gives about (0,0,10.05).
    /// </summary>
    private Vector3 GetAimingTarget(Transform target, Vector3 firePosition, Vector3 targetPosition)
    {
        Vector3 verticalOffset = CurrentWeapon.GetVerticalAimOffset() * Vector3.up;
        float distance = Vector3.Distance(firePosition, targetPosition);
        var pointAtDistance = firePosition + TargetRay.direction * distance + verticalOffset;
        pointAtDistance.y = target.position.y;

        return pointAtDistance;
    }

    /// <summary>
    /// Player sniper shots start at the biased point next to the ray origin; every other shot
    /// starts at the fire bone.
    /// </summary>
    public void Shoot(Network.Weapon weapon, float timestamp, Game game)
    {
        var isSniper = weapon.Type == ServerData.WeaponKinds.sniper_rifle && IsPlayer;
        var shotBone = isSniper ? GetSniperShotBias() : GetFireBonePosition();
        SetAnimatorTrigger("Fire");

        CreateBullets(weapon, timestamp, TargetRay, shotBone);
        UpdateFireBoneIndex();
    }

    /// <summary>
    /// Takes one counter value for the whole volley, so every projectile carries the same counter.
    /// The first volley after Init uses 1.
    /// </summary>
    private void CreateBullets(IWeapon weapon, float timestamp, Ray ray, Vector3 origin)
    {
        var index = BulletCounter++;
        for (var i = 0; i < weapon.Projectiles; ++i)
        {
            var direction = weapon.GetDirection(this, i, ray, origin);
            CreateBullet(weapon, origin, index, direction, timestamp);
        }
    }

    /// <summary>
    /// Round-robin over the weapon's fire bones: with 2 bones the index goes 0, 1, 0.
    /// </summary>
    private void UpdateFireBoneIndex()
    {
        _fireBoneIndex = (_fireBoneIndex + 1) % CurrentWeapon.FireBonesCount;
    }

    /// <summary>
    /// Running widens the scatter by the movement modifier. Shotgun pellets fill 45-degree sectors,
    /// with pellets 0 to 7 in an inner ring and later ones in an outer ring. Submachine guns split
    /// the scatter evenly between projectiles. Sniper rifles aim at what a raycast hits, and other
    /// weapons scatter randomly within the angle.
    /// </summary>
    public Vector3 GetDirection(int count, Ray ray, Vector3 origin, float scatterAngle, float weaponVerticalScatter, float movementAccuracyModifier, ServerData.WeaponKinds weaponType, int projectiles)
    {

        var rotation = Quaternion.identity;
        var target = ray.direction;
        if (IsRunning())
        {
            scatterAngle *= movementAccuracyModifier;
        }

        if (weaponType == ServerData.WeaponKinds.shot_gun)
        {
            // Inner ring radius is about 0.707 of the scatter angle. A vertical scatter near zero
            // is replaced by the scatter angle.
            var radius = Mathf.Sqrt(0.5f) * scatterAngle;
            if (weaponVerticalScatter < Mathf.Epsilon)
            {
                weaponVerticalScatter = scatterAngle;
            }
            var hasVerticalScatter = count / 8 == 0;
            var spread = hasVerticalScatter
                ? new Vector2(0, radius)
                : new Vector2(radius, scatterAngle);
            var scatter = hasVerticalScatter
                ? new Vector2(0, Mathf.Sqrt(0.5f) * weaponVerticalScatter)
                : new Vector2(Mathf.Sqrt(0.5f) * weaponVerticalScatter, weaponVerticalScatter);
            // Pellet 10 is in the outer ring (10 / 8 = 1) and its sector runs from 90 to 135
            // degrees (10 % 8 = 2).
            var angle = count % 8 * 45f;
            rotation = Utils.GetScatterRotation(spread, scatter, new Vector2(angle, angle + 45f), target);
        }
        else if (weaponType == ServerData.WeaponKinds.submachine_gun)
        {
            // With scatter 6 and 3 projectiles the step is 4, so the slices are -6 to -2, -2 to 2
            // and 2 to 6.
            var stepAngle = scatterAngle * 2 / projectiles;
            var angle = -scatterAngle + stepAngle * count;
            rotation = Utils.GetScatterRotation(new Vector2(angle, angle + stepAngle), target);
        }
        else if (weaponType == ServerData.WeaponKinds.sniper_rifle)
        {
            target = GetSniperDirection(ray, origin);
        }
        else
        {
            rotation = Utils.GetScatterRotation(scatterAngle, target);
        }

        return (rotation * target).normalized;
    }

    /// <summary>
    /// Reads the current animator bool through the animator controller.
    /// </summary>
    public bool IsRunning()
    {
        return _animatorController.GetAnimatorBool("isRunning");
    }

    public bool IsCharging()
    {
        return _animatorController.GetAnimatorBool("isCharging");
    }

    public bool IsStanding()
    {
        return _animatorController.GetAnimatorBool("isStanding");
    }

    public bool IsReloading()
    {
        return _animatorController.GetAnimatorBool("isReloading");
    }

    /// <summary>
    /// Casts up to 64 units against the unit's layer mask and aims from the firing origin to the
    /// hit point. With no hit it keeps the ray direction.
    /// </summary>
    private Vector3 GetSniperDirection(Ray ray, Vector3 origin)
    {
        var layerMask = Server.GetLayerMask(gameObject.layer);
        RaycastHit hit;
        var result = ray.direction;

        if (Physics.Raycast(ray.origin, ray.direction, out hit, 64, layerMask))
        {
            return (hit.point - origin).normalized;
        }

        return result;
    }

    /// <summary>
    /// The bias is expressed in the ray's frame, so it turns with the aim.
    /// </summary>
    private Vector3 GetSniperShotBias()
    {
        var bias = Storage.GetSniperShotBias();

        return TargetRay.origin + Quaternion.LookRotation(TargetRay.direction) * bias;
    }

    /// <summary>
    /// Server missile: spawned as a real registered grenade at the launcher's first fire bone,
    /// after which the launch effect is broadcast.
    /// </summary>
    public void LaunchMissile(Game game, Quaternion direction, Vector3 target, Network.Client.Player player, Launcher launcher)
    {
        if (_launcher == null || _launcher.Bullet == null || _launcher.FireBones.Length == 0)
        {
            return;
        }
        var origin = _launcher.FireBones.First().position;
        var missileData = new GrenadeData(origin, player, launcher);
        SpawnGrenade(_launcher.Bullet, origin, missile =>
        {
            missile.transform.rotation = direction;
            missile.Init(
                origin, 
                target, 
                Id, 
                PlayerType,
                (Groups)GroupId, 
                missileData, 
                Grenade.TypeE.Missile, 
                false, 
                false);
        }, false);
        ShowLauncherEffect(game);
    }

    /// <summary>
    /// A null prefab means nothing is fired this time, for example when GetBulletPrefab threw a
    /// grenade instead.
    /// </summary>
    private void CreateBullet(IWeapon weapon, Vector3 position, int index, Vector3 direction, float timestamp)
    {
        var isSpecialShot = false;
        var prefab = weapon.GetBulletPrefab(this, position, ref isSpecialShot);
        if (prefab == null)
        {
            return;
        }
        SpawnBullet(weapon, prefab, false, timestamp, position, direction, index);
    }

    /// <summary>
    /// Copies weapon stats and the volley counter onto the bullet. On the server the client-only
    /// components are removed and the bullet is registered unless it opts out of sync.
    /// </summary>
    private void SpawnBullet(IWeapon weapon, GameObject prefab, bool isSpecialShot, float timestamp, Vector3 position, Vector3 direction, int index)
    {
        SpawnManager.Create(prefab, go =>
        {
            go.transform.position = position;
            go.layer = gameObject.layer;

            if (NetworkServer.active)
            {
                Server.RemoveClientComponents(go);
            }
            var bullet = go.GetComponent<Bullet>();
            bullet.Type = weapon.Type;
            bullet.IsSpecial = false;
            bullet.DamageType = weapon.DamageType;
            bullet.Counter = index;
            bullet.ProjectilesCount = weapon.Projectiles;
            bullet.ForcePosition = position;
            bullet.GroupId = GroupId;
            bullet.VelocityModifier = weapon.VelocityModifier;
            bullet.EnemiesCount = weapon.EnemiesCount;
            bullet.Init(position, direction, timestamp, Id, weapon.Id);

            if (NetworkServer.active && !bullet.IsDisabledSync())
            {
                Game.SpawnObject(gameObject.layer, bullet);
            }
        }, false);
    }

    /// <summary>
    /// Each call uses up one special bullet while any remain, even if the weapon has no special
    /// prefab. Non-explosive specials fall back to the normal bullet. An immediate explosive throws
    /// a grenade at the nearest ray target or default point and returns null.
    /// </summary>
    public GameObject GetBulletPrefab(Network.Weapon weapon, Vector3 position, ref bool isSpecialShot)
    {
        if (weapon.SpecialBulletCount > 0)
        {
            isSpecialShot = true;
            weapon.SpecialBulletCount--;
        }

        var specialBullet = CurrentWeapon.GetSpecialBullet();
        if (!isSpecialShot || specialBullet == null)
        {
            return CurrentWeapon.GetBullet();
        }

        var grenade = specialBullet.GetComponent<ExplosiveBullet>();
        if (grenade == null)
        {
            return CurrentWeapon.GetBullet();
        }

        if (grenade.SpawnGrenadeImmediatelly)
        {
            var nearTarget = TargetManager.GetNearestRayTarget(this);
            var target = nearTarget != null ?
                nearTarget.transform.position.RangeByXZ(grenade.Range) : grenade.GetDefaultTargetPosition(TargetRay);
            var data = grenade.GetGrenadeData(target, weapon.GetDamage(0, true, BodyParts.None).ShortDamage);
            data.FlightDuration = grenade.FlightDuration;
            data.MaxHeight = grenade.FlightHeight;
            data.WeaponId = weapon.Id;

            ThrowGrenade(position, target, data, true, grenade.GrenadePrefab, false, true);
            return null;
        }

        return specialBullet;
    }

    /// <summary>
    /// Server side: broadcasts a muzzle flash for this unit to clients.
    /// </summary>
    public void ShowMuzzle(Game game)
    {
        game.Broadcast(UnitShowMuzzleData.MsgType, UnitShowMuzzleData.Create(GetSpawnNetId()));
    }

    public void OnShowMuzzle(UnitShowMuzzleData data)
    {
        if (data.NetId == GetSpawnNetId())
        {
            ShowMuzzle();
        }
    }

    /// <summary>
    /// Plays the shot sound, detaches the weapon's existing muzzle, and queues the flash at the
    /// current fire bone. The effect may be created later, so it is hidden if the unit is unarmed
    /// or dead by then. Remote units on a client also schedule their bullets and advance the fire
    /// bone here.
    /// </summary>
    public void ShowMuzzle()
    {
        CurrentWeapon.PlayShootSound(false);

        var prefab = CurrentWeapon.GetMuzzlePrefab();
        if (prefab == null)
        {
            return;
        }

        if (CurrentWeapon.FireMuzzle != null)
        {
            CurrentWeapon.FireMuzzle.transform.SetParent(null, true);
        }

        var fireBone = CurrentWeapon.GetFireBone(_fireBoneIndex);
        EffectQueue.EnqueEffect(prefab, fireBone.position, (effect) =>
        {
            if (CurrentWeapon == null || !IsAlive)
            {
                effect.SetActive(false);
                return;
            }

            effect.transform.SetParent(fireBone, false);
            effect.transform.localScale = Vector3.one;
            effect.transform.localPosition = Vector3.zero;
            effect.transform.localRotation = Quaternion.identity;
        });

        if (NetworkClient.active && !IsPlayer)
        {
            BulletJitterBuffer.Schedule(this, CurrentWeapon);
            UpdateFireBoneIndex();
        }
    }

    /// <summary>
    /// Buffered bullets skip the fire trigger and leave the fire bone index as it is.
    /// </summary>
    public void CreateClientBullets(WeaponView weapon, bool isBuffer = true)
    {
        if (isBuffer)
        {
            CreateBullets(weapon, 0, TargetRay, GetFireBonePosition());
        }
        else
        {

            SetAnimatorTrigger("Fire");
            CreateBullets(weapon, 0, TargetRay, GetFireBonePosition());
            UpdateFireBoneIndex();
        }
    }

    /// <summary>
    /// Server side: broadcasts a weapon sound, which clients play on this unit's current weapon.
    /// </summary>
    public void PlayWeaponSound(Game game, WeaponSounds sound)
    {
        game.Broadcast(UnitPlayWeaponSoundData.MsgType, UnitPlayWeaponSoundData.Create(GetSpawnNetId(), sound));
    }

    private void OnPlayWeaponSound(UnitPlayWeaponSoundData data)
    {
        if (data.NetId == GetSpawnNetId())
        {
            CurrentWeapon.PlaySound(data.Sound, IsPlayer, false);
        }
    }

    /// <summary>
    /// Server side: broadcasts the launcher shot effect; clients skip it when the launcher, its
    /// effect or its fire bones are missing.
    /// </summary>
    public void ShowLauncherEffect(Game game)
    {
        game.Broadcast(UnitShowLauncherEffectData.MsgType, UnitShowLauncherEffectData.Create(GetSpawnNetId()));
    }

    private void OnShowLauncherEffect(UnitShowLauncherEffectData data)
    {
        if (_launcher == null || _launcher.ShotEffect == null || _launcher.FireBones.Length == 0 || data.NetId != GetSpawnNetId())
        {
            return;
        }

        var fireBone = _launcher.FireBones.First();
        EffectQueue.EnqueEffect(_launcher.ShotEffect, fireBone.position, effect =>
        {
            effect.transform.position = fireBone.transform.position;
            effect.transform.rotation = fireBone.transform.rotation;

            if (IsPlayer)
            {
                CommandsStreams.Main.OnNext(EVENT_LAUNCH_MISSILE);
            }
        });
    }

    /// <summary>
    /// Passes the same scale to every collider scaler.
    /// </summary>
    public void SetColliderSize(float value)
    {
        _colliderScalers.ForEach(scaler => scaler.UpdateScale(value));
    }

    /// <summary>
    /// Tears down what OnEnable set up and clears handlers, highlight, psi and detonate visuals.
    /// State stays subscribed while RestoreAnimator is cycling the object.
    /// </summary>
    private void OnDisable()
    {
        if (NetworkClient.active)
        {
            CommandsStreams.Main.OnNext<Unit>(EVENT_HIDE_AFK, this);
        }

        if (!_lockState)
        {
            State.Unsubscribe();
        }

        _playerMecanimEventReceiver = null;
        _deathHandler = null;
        Utils.DisposeAndSetNull(ref _subscriptions);

        if (HighlightController != null)
        {
            HighlightController.RemoveHighlight();
        }

        DisablePsiPotentialEffect();
        HideDetonateAiming();

        _wasVisibleInCamera = false;
    }

    public void MarkAsVisibleInCamera()
    {
        _wasVisibleInCamera = true;
    }

    /// <summary>
    /// Server side: broadcasts a medic effect path; clients load it from Resources and attach it to
    /// the unit.
    /// </summary>
    public void SpawnMedicFx(Game game, string effectPath)
    {
        game.Broadcast(UnitSpawnMedicFxData.MsgType, UnitSpawnMedicFxData.Create(GetSpawnNetId(), effectPath));
    }

    private void OnSpawnMedicFx(UnitSpawnMedicFxData data)
    {
        if (data.NetId != GetSpawnNetId())
        {
            return;
        }

        var path = data.Path;
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        path = Utils.GetResourcesPath(path);

        GameObject prefab = Resources.Load(path) as GameObject;
        if (prefab == null)
        {
            return;
        }

        EffectQueue.EnqueEffect(prefab, transform.position, effect =>
        {
            effect.transform.SetParent(transform, false);
            effect.transform.SetPositionAndRotation(transform.position, Quaternion.identity);
        });
    }

    private void OnShowPsiRay(UnitShowPsiRayData data)
    {
        if (data.NetId != GetSpawnNetId() || PsiRayController == null)
        {
            return;
        }
        PsiRayController.ShowRay(data.Duration, data.Radius);
    }

    /// <summary>
    /// Treats the blast as a vertical cylinder of the given height around its centre. Only the root
    /// or grenade targets inside that height band count, using horizontal distance alone. With
    /// centre y 1 and height 2 the band is 0 to 2. When nothing is inside, the result is
    /// Single.MaxValue.
    /// </summary>
    public float GetDistanceToCylindricExplosion(Vector3 explosionCenter, float explosionHeight)
    {
        float distance = Single.MaxValue;
        
        var minHeight = explosionCenter.y - explosionHeight / 2;
        var maxHeight = explosionCenter.y + explosionHeight / 2;

        if (transform.position.y.InRange(minHeight, maxHeight))
        {
            explosionCenter.y = transform.position.y;
            distance = Vector3.Distance(explosionCenter, transform.position);
        }

        foreach (var item in _grenadeTargets)
        {
            if(item.position.y.InRange(minHeight, maxHeight))
            {
                explosionCenter.y = item.position.y;
                distance = Mathf.Min(distance, Vector3.Distance(explosionCenter, item.position));
            }
        }

        return distance;
    }
        
    #region Freeze
    /// <summary>
    /// Stops the animator and laser and hides the psi ray once. SetFreezeState then stores the flag
    /// and notifies clients.
    /// </summary>
    public void Freeze()
    {
        if (_isFreezed)
        {
            return;
        }

        _isFreezed = true;

        Animator.enabled = false;

        if (_laser != null)
        {
            _laser.SetFreezeState(true);
        }

        if (PsiRayController != null)
        {
            PsiRayController.HideRay();
        }

        SetFreezeState(true);
    }

    /// <summary>
    /// Stores the detonate aiming in state everywhere; only non-servers draw it.
    /// </summary>
    public void ShowDetonateAiming(bool isAiming, Vector3 position, float radius = 0f, float detonateTime = 0f)
    {
        var aiming = new DetonateAiming(isAiming, position, radius, detonateTime);
        State.DetonateAiming.UpdateValue(aiming, false);

        if (!NetworkServer.active)
        {
            ShowOnClientDetonateAiming(aiming);
        }
    }

    /// <summary>
    /// Always hides the previous trajectory first, so at most one is shown per unit.
    /// </summary>
    public void ShowOnClientDetonateAiming(DetonateAiming aiming)
    {
        HideDetonateAiming();

        if (aiming.IsAiming)
        {
            _detonateTrajectoryInstance = Pool.Instance.Get<DetonateTrajectory>(_trajectoryPrefab);
            _detonateTrajectoryInstance.Show(transform, aiming.Position, aiming.Radius, aiming.Time);
        }
    }

    private void HideDetonateAiming()
    {
        if (_detonateTrajectoryInstance != null)
        {
            _detonateTrajectoryInstance.gameObject.SetActive(false);
            _detonateTrajectoryInstance = null;
        }
    }

    public void Unfreeze()
    {
        if (!_isFreezed)
        {
            return;
        }

        _isFreezed = false;

        Animator.enabled = true;
        
        if (_laser != null)
        {
            _laser.SetFreezeState(false);
        }

        SetFreezeState(false);
    }

    /// <summary>
    /// Clients announce freeze changes only for mortal units, then set the animator to match the
    /// freeze flag.
    /// </summary>
    public void SetFreezeState(bool freezed)
    {
        State.Freezed.UpdateValue(freezed, false);
        if (NetworkServer.active)
        {
            return;
        }

        if (!IsImmortal)
        {
            CommandsStreams.Main.OnNext(freezed ? EVENT_FREEZED : EVENT_UNFREEZED, gameObject);
        }
        Animator.enabled = !freezed;
    }
    #endregion
    #region Client movement and state
    private Network.Client.Movement.MovementController _movementController;
    private UnitEventController _eventController;

    /// <summary>
    /// Moves the unit on the client by the events the server sends for it.
    /// </summary>
    public Network.Client.Movement.MovementController MovementController
    {
        // Created on first use with a null argument and kept for the object's lifetime.
        get { return _movementController ?? (_movementController = new Network.Client.Movement.MovementController(null)); }
    }

    public UnitEventController EventController
    {
        get { return _eventController ?? (_eventController = new UnitEventController(this)); }
    }

    public MapPoint.SlotData CurrentSlot
    {
        get { return MovementController.Context.CurrentSlot; }
    }

    /// <summary>
    /// Health as the last hit on the unit reported it.
    /// </summary>
    public int Health { get; private set; }

    /// <summary>
    /// Max health taken from the last hit message.
    /// </summary>
    public int FullHealth { get; private set; }

    public bool IsAvailForAiming { get; set; }

    private HighlightManager _highlightManager;

    public HighlightManager HighlightManager
    {
        get { return _highlightManager ?? (_highlightManager = new HighlightManager(HighlightController)); }
    }

    /// <summary>
    /// The last grenade the unit threw.
    /// </summary>
    public GamePlay.Grenade Grenade { get; private set; }

    public Vector3 TransformPosition
    {
        get { return transform.position; }
    }

    public Quaternion TransformRotation
    {
        get { return transform.rotation; }
    }

    public void SetTransformPosition(Vector3 position)
    {
        transform.position = position;
    }

    public string GetFullName()
    {
        return name;
    }

    /// <summary>
    /// Lookup by spawn net id using the same broadcast as GetUnit.
    /// </summary>
    public static Unit GetUnitByNetId(uint netId)
    {
        return GetUnit(unit => unit.GetSpawnNetId() == netId);
    }
    #endregion
    #region IAimingTarget Interface

    /// <summary>
    /// OnUnspawnOnClient passes 0 here when the unit leaves.
    /// </summary>
    public void SetNetId(uint netId)
    {
        _animatorController.SetNetId(netId);
    }

    public Transform GetTarget()
    {
        return FirstChest;
    }

    public Transform GetRoot()
    {
        return RotationRoot;
    }

    public object GetOwner()
    {
        return this;
    }

    public Transform[] GetTargets()
    {
        return Chests;
    }

    public float GetRadius()
    {
        return _aimingRadius;
    }

    /// <summary>
    /// Shows or hides the client melee cone from synced melee aiming data.
    /// </summary>
    public void OnMeleeAiming(MeleeAiming value)
    {
        if (value.IsAiming)
        { 
            EnableMeleeAiming(value.Origin, value.Direction, value.Angle, value.AdditionalLenth);
        }
        else
        {
            DisableMeleeAimingClient();
        }
    }
    #endregion
    #region Destructable
    /// <summary>
    /// Only when a Destructable component exists: stores the id in state and on the component, then
    /// resets it; returns null otherwise.
    /// </summary>
    public Destructable InitDetructible(int id)
    {
        var destructable = GetComponent<Destructable>();
        if (destructable != null)
        {
            State.DesctuctibleId.UpdateValue(id, false);
            destructable.Id = id;
            destructable.ResetCommon();
        }
        return destructable;
    }
    #endregion
    #region Cone Zone

    /// <summary>
    /// Ignored when there is no melee cone prefab or aiming is already active. Otherwise it stores
    /// the cone in state and adds a damage zone through the server stream. Only clients draw it.
    /// </summary>
    public void SetMeleeAiming(Vector3 position, Vector3 target, float angle, float additionalLength)
    {
        if (MeleeAttackAimingCone == null || State.MeleeAiming.Value.IsAiming)
        {
            return;
        }

        var direction = (target - position).normalized;
        State.MeleeAiming.UpdateValue(new MeleeAiming(true, position, direction, angle, additionalLength), false);
        CommandsStreams.Server.OnNext("DamageZonesController.addConeZone", position, target, new Vector2(angle, additionalLength), gameObject);

        if (NetworkServer.active)
        {
            return;
        }

        EnableMeleeAiming(position, direction, angle, additionalLength);
    }

    /// <summary>
    /// Mirror of SetMeleeAiming: acts only while aiming is active, removes the damage zone, and
    /// hides the client cone.
    /// </summary>
    public void DisableMeleeAiming()
    {
        if (MeleeAttackAimingCone == null || !State.MeleeAiming.Value.IsAiming)
        {
            return;
        }
        State.MeleeAiming.UpdateValue(new MeleeAiming { IsAiming = false }, false);
        CommandsStreams.Server.OnNext("DamageZonesController.removeDamageZone", gameObject.layer, gameObject);

        if (NetworkServer.active)
        {
            return;
        }

        DisableMeleeAimingClient();
    }

    private void DisableMeleeAimingClient()
    {
        if (_meleeCone != null)
        {
            _meleeCone.SetAiming(false, 0, 0);
        }
    }

    private void EnableMeleeAiming(Vector3 position, Vector3 direction, float damageZoneAngle, float damageZoneAdditionalLength)
    {
        if (_meleeCone == null)
        {
            _meleeCone = AimingCone.Create(this, MeleeAttackAimingCone);
        }

        _meleeCone.SetAiming(position, direction, damageZoneAngle, damageZoneAdditionalLength);
    }
    #endregion
    #region Laser

    /// <summary>
    /// Only the player unit's laser is stored. Clients also toggle the weapon's laser, which
    /// expects a current weapon.
    /// </summary>
    public void SetActiveLaser(bool value)
    {
        if (!IsPlayer)
        {
            return;
        }

        State.IsLaserActive.UpdateValue(false, false);
        State.IsLaserActive.UpdateValue(value, false);

        if (!NetworkServer.active)
        {
            CurrentWeapon.SetActiveLaser(value);
        }
    }
    #endregion
    #region MecanimEventActivator

    public void OnClientAnimatorData(AnimatorControllerParameter parameter, string paramName, bool boolValue)
    {
        ProcessClientAnimatorData(parameter, paramName, boolValue);
    }
    public void OnClientAnimatorData(AnimatorControllerParameter parameter, string paramName, float floatValue)
    {
        ProcessClientAnimatorData(parameter, paramName, false, floatValue);
    }
    public void OnClientAnimatorData(AnimatorControllerParameter parameter, string paramName, int intValue)
    {
        ProcessClientAnimatorData(parameter, paramName, false, 0, intValue);
    }
    /// <summary>
    /// Client reactions to animator parameter changes. Fire shows the muzzle, unhides the weapon
    /// and clears its reload flag. isFiring starts the shot sound, Stun and SpecialAbility update
    /// their fields, and reload locks firing for the player.
    /// </summary>
    private void ProcessClientAnimatorData(AnimatorControllerParameter parameter, string paramName, bool boolValue = false, float floatValue = 0, int intValue = 0)
    {
        switch (paramName)
        {
            case "Fire":
                if (boolValue)
                {
                    ShowMuzzle();
                }
                CurrentWeapon.SetAnimatorBool("isHidden", false, false);
                CurrentWeapon.SetAnimatorBool("isReloading", false, false);
                break;
            case "isFiring":
                if (CurrentWeapon != null && boolValue)
                {
                    CurrentWeapon.PlayShootSound(true);
                }
                break;
            case "SpecialAbility":
                _specialAbilityState = intValue;
                break;
            case "Stun":
                _stunState = intValue;
                if (IsPlayer)
                {
                    CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
                    CommandsStreams.Main.OnNext(EVENT_STUN_STATE_CHANGE, intValue, this);
                }
                break;
            case "isReloading":
                if (IsPlayer)
                {
                    CommandsStreams.Main.OnNext("ClientFireController.LockFire", boolValue);
                }
                break;
            case "isRunning":
                CommandsStreams.Main.OnNext(EVENT_RUNNING_STATE_CHANGE, this, boolValue);
                break;
        }
    }
    #endregion
    #region ISpawnable Interface

    /// <summary>
    /// Records the spawn net id in state and registers the unit with the game under that id.
    /// </summary>
    public override void OnSpawnOnServer(Game game, SpawnData data, ISpawnable spawnable)
    {
        var unit = spawnable.GetGameObject().GetComponent<Unit>();
        unit.State.NetId = data.NetId;
        game.AddUnit(data.NetId, unit);
    }

    /// <summary>
    /// Applies the spawn rotation and initialises state with the net id and bot id, only when the
    /// spawn carries unit data.
    /// </summary>
    public override void OnSpawnOnClient(ISpawnable spawnable, SpawnData data)
    {
        var unit = spawnable.GetGameObject().GetComponent<Unit>();
        if (data.Data is SpawnUnitData)
        {
            var spawnData = (SpawnUnitData)data.Data;
            unit.transform.rotation = spawnData.Rotation;
            unit.State.Init(spawnable.GetSpawnNetId(), spawnData.BotId);
        }
    }

    /// <summary>
    /// Clears the animator's net id first. A player unit kept by the keepPlayer setting stays as it
    /// is; any other unit loses its weapons and is deactivated.
    /// </summary>
    public override void OnUnspawnOnClient(ISpawnable spawnable, UnspawnData data)
    {
        var unit = spawnable.GetGameObject().GetComponent<Unit>();
        unit.SetNetId(0);
        if (unit.IsPlayer && spawnable.GetSetting<bool>("keepPlayer"))
        {
            return;
        }

        if (unit.IsPlayer)
        {
            Debug.Log("Unspawn player unit");
        }
        unit.RemoveWeapons();
        unit.gameObject.SetActive(false);
    }

    public override void OnUnspawnOnServer(Game game, UnspawnData data)
    {
        game.RemoveUnit(data.NetId);
    }

    public override BaseData GetCustomData()
    {
        return SpawnUnitData.Create(this);
    }
    #endregion

    /// <summary>
    /// True only when sitting, not aiming a consumable, and rotation behind cover is enabled.
    /// </summary>
    public bool IsBehindCover()
    {
        return CurrentPose == Pose.Sit && !IsConsumableAiming && IsRotateBehindCover;
    }

    public void SetExhausted(bool isExhausted)
    {
        SetAnimatorBool(EXHAUSTED_ANIMATOR_PARAM, isExhausted);
    }

    /// <summary>
    /// Client missile: spawned as fake, so it is not registered with the game. The shot effect is
    /// queued directly instead of through a broadcast.
    /// </summary>
    public void LaunchClientMissile(Quaternion direction, Vector3 target, int id, float height, float radius)
    {
        if (_launcher == null || _launcher.Bullet == null || _launcher.FireBones.Length == 0)
        {
            return;
        }

        var origin = _launcher.FireBones.First().position;
        var missileData = new GrenadeData(id, origin, 0, 0, 0, 0, height, radius, false);
        SpawnGrenade(_launcher.Bullet, origin, missile =>
        {
            missile.transform.rotation = direction;
            missile.Init(
                origin, 
                target, 
                Id, 
                PlayerType,
                (Groups)GroupId, 
                missileData, 
                Grenade.TypeE.Missile, 
                true, 
                false);
        }, true);

        var fireBone = _launcher.FireBones.First();
        EffectQueue.EnqueEffect(_launcher.ShotEffect, fireBone.position, effect =>
        {
            effect.transform.position = fireBone.transform.position;
            effect.transform.rotation = fireBone.transform.rotation;

            if (IsPlayer)
            {
                CommandsStreams.Main.OnNext(EVENT_LAUNCH_MISSILE);
            }
        });
    }
}
