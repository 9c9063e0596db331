/*
 * Moves a networked projectile along a straight line, raycasting each step for hits, and pushes
 * its progress, hit point, freeze state, finish and fade-out to clients through synced values. On
 * the server (or with no client running), UpdateLogic calls UpdatePosition, which runs
 * CalculatePosition directly or through the StateManager.changeState command. CalculatePosition
 * picks targets, spends the pierce budget, spawns effects and reports the step length through
 * SetDistance. Synced clients rebuild the motion from the distance steps that SyncUpdateLogic
 * routes to SyncDistance, and draw the bullet INTERPOLATION_BACK_TIME behind. After a hit or the
 * end of range, a cooling timer runs, then Finish announces BULLET_FINISH and fades the bullet out
 * before it is unspawned. Init resets all per-flight state, so it must run before each flight.
 */
using Assets.Scripts.Common;
using GamePlay;
using GamePlay.Audio;
using Network;
using Network.AI;
using ServerData;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;
using AudioSourceExt = GamePlay.Audio.AudioSourceExt;
using Utils = Assets.Scripts.Common.Utils;

public partial class Bullet : AbstractSyncState<BulletSpawnData>, IFreezable, IUpdatable, IHasUpdate
{
	/// <summary>
	/// Set in Init and used as given for raycasts and position offsets; it is normalized only when
	/// building the effect normal for unit hits.
	/// </summary>
	private Vector3 _direction;

	/// <summary>
	/// Default range, and also the length of the downward ground probe in CalculatePosition.
	/// </summary>
	public const float MAX_DISTANCE = 64f;

	public const float SAFE_DISTANCE = 2f;

	/// <summary>
	/// Size of the reusable hit buffer, so a single step reports at most six raycast hits.
	/// </summary>
	public const int MAX_HITS = 6;

	/// <summary>
	/// Capacity of _enemies; AddEnemy refuses once the count plus one reaches it, so at most 15
	/// distinct units are recorded per flight.
	/// </summary>
	public const int MAX_ENEMIES = 16;

	/// <summary>
	/// Command published on the server stream with this bullet when it finishes and each time it
	/// passes through a unit.
	/// </summary>
	public const string BULLET_FINISH = "Bullet.Finish";

	public const float SCALE = 1000f;

	/// <summary>
	/// Synced clients show the bullet this many seconds behind. The server also adds it to the
	/// post-hit wait when positions are synced.
	/// </summary>
	public const float INTERPOLATION_BACK_TIME = .1f;

	/// <summary>
	/// Message type used when the server broadcasts an effect spawn for this bullet.
	/// </summary>
	private const short SPAWN_FX_MSG_TYPE = 2019;

	[Tooltip("Stun != 0 => Means that this bullet will stun units.\nINT is animator parametr")]
	[SerializeField]
	private int _stun;

	[SerializeField]
	public float _speed;

	[SerializeField]
	private float _maxDistance = MAX_DISTANCE;

	[SerializeField]
	[Tooltip("Отключаемые после остановки пули компоненты")]
	private List<Renderer> _disableRenderers;

	[SerializeField]
	private GameObject _hitEffect;

	/// <summary>
	/// Wait after a hit or the end of range before Finish runs, and again before the bullet is
	/// removed.
	/// </summary>
	[SerializeField]
	private float _coolingTime = INTERPOLATION_BACK_TIME;

	/// <summary>
	/// FadeOut evaluates this curve each frame and writes the result to the _Disolve shader
	/// property.
	/// </summary>
	[SerializeField]
	private AnimationCurve _time;

	/// <summary>
	/// When set, a bullet that runs out of range without a hit probes downward and spawns an effect
	/// on the ground below.
	/// </summary>
	[SerializeField]
	private bool _fallDown;

	/// <summary>
	/// When true, the server skips distance sync and the finish, fade and effect messages. Clients
	/// then simulate the flight themselves through UpdatePosition.
	/// </summary>
	[SerializeField]
	public bool _disableSyncPosition;

	[SerializeField]
	private GameObject _mainBulletBody;
	
	[SerializeField]
	private GameObject _alternativeBulletBody;

	/// <summary>
	/// Set by CalculatePosition on the step that reaches _maxDistance.
	/// </summary>
	private bool _isFinished;

	/// <summary>
	/// Zero while flying. After a hit or finish it counts down the cooling time. A value of -1
	/// marks the flight as done, and UpdatePosition then does nothing.
	/// </summary>
	private float _timer;

	private LayerMask _raycastMask;

	private RaycastHit[] _hits = new RaycastHit[MAX_HITS];

	private Renderer[] _renderers;

	private List<Material> _materials = new List<Material>();

	private float _velocityModifier = 1f;

	private FreezeController _freezeController;

	private float _startTime;

	/// <summary>
	/// Units already counted this flight. A unit struck again in a later step is skipped, so it
	/// costs only one pierce and gets no second effect.
	/// </summary>
	private Unit[] _enemies = new Unit[MAX_ENEMIES];

	private int _enemiesCount;

	/// <summary>
	/// Length of the latest step. The server stores it in SetDistance, and clients receive it
	/// through SyncDistance. SetDistanceClientImpl consumes it.
	/// </summary>
	private float _cachedDistance = 0f;

	private List<FxSettings.Entry> _fxMask;

	/// <summary>
	/// Each synced value carries a SyncField id. The server writes it, and the client handlers are
	/// bound in SyncUpdateLogic.
	/// </summary>
	protected SyncUFloatValue _distance = new SyncUFloatValue(0f, (int)SyncField.Distance, SCALE);
	protected SyncPositionValue _hitPosition = new SyncPositionValue(Vector3.zero, (int)SyncField.Position);
	protected SyncBooleanValue _freeze = new SyncBooleanValue(false, (int)SyncField.Freeze);
	protected SyncAction _isFinishAction = new SyncAction((int)SyncField.IsFinish);
	protected SyncAction _fadeOutAction = new SyncAction((int)SyncField.FadeOut);

	public Vector3 Direction { get { return _direction; } }

	public string OwnerId { get; private set; }

	public WeaponKinds Type { get; set; }

	public bool IsSpecial { get; set; }

	public DamageTypes DamageType { get; set; }

	public bool IsHitted { get; private set; }

	public Collider HitCollider { get; private set; }

	public float Distance { get; private set; }

	public float MaxDistance { get { return _maxDistance; } }

	public float VelocityModifier
	{
		get { return _velocityModifier; }
		set { _velocityModifier = value; }
	}

	public int WeaponId { get; set; }

	public int Counter { get; set; }

	public int BulletSyncId { get; set; }

	public bool ByAbility { get; set; }

	/// <summary>
	/// Remaining pierce budget. Each new enemy unit lowers it by one, and once it drops below zero
	/// the bullet stops at that hit. Hits on non-units or immortal units set it to -1 directly.
	/// </summary>
	public int EnemiesCount { get; set; }

	public int ProjectilesCount { get; set; }

	public int GroupId { get; set; }

	public float Timestamp { get; private set; }

	private CompositeDisposable _subs;

	/// <summary>
	/// On the server this advances each step. On synced clients it stays at the spawn point and
	/// serves as the origin for interpolation.
	/// </summary>
	public Vector3 PhysicsPosition { get; private set; }

	public Vector3 ForcePosition { get; set; }

	public GameObject MainBulletBody
	{
		// Lazily falls back to the first child when nothing is assigned.
		get { return _mainBulletBody ?? (_mainBulletBody = FindMainBulletBody()); }
	}

	public int GameLayer
	{
		get { return gameObject.layer; }
	}

	public int StunParameter
	{
		get { return _stun; }
	}

	/// <summary>
	/// Reading renderer.material gives each bullet its own material instances, so the dissolve
	/// value does not leak to other objects. Clients also reserve the hit effect in the shared
	/// pool.
	/// </summary>
	public void Awake()
	{
		base.Awake();
		_renderers = GetComponentsInChildren<Renderer>();
		foreach (var renderer in _renderers)
		{
			_materials.Add(renderer.material);
		}
		if (!NetworkServer.active && _hitEffect != null)
		{
			SharedPool.Instance.Reserve(_hitEffect);
		}
		_fxMask = Storage.GetStorage().FxSettings.FxMask;
	}

	public const short MsgType = 2018;

	public override short GetMsgType()
	{
		return MsgType;
	}

	/// <summary>
	/// On clients these run the non-server branches: distance steps accumulate, the hit point
	/// becomes the trail end, and freeze, fade and finish are applied locally.
	/// </summary>
	public override void SyncUpdateLogic()
	{
		_distance.SetUpdateAction(SyncDistance);
		_hitPosition.SetUpdateAction(UpdateTrail);
		_freeze.SetUpdateAction(Freeze);
		_fadeOutAction.SetUpdateAction(StartFadeOut);
		_isFinishAction.SetUpdateAction(OnFinish);
	}

	/// <summary>
	/// The received value is one step's length, not a total; SetDistanceClientImpl adds it to
	/// Distance.
	/// </summary>
	private void SyncDistance(float distance)
	{
		_cachedDistance = distance;
		SetDistanceClientImpl();
	}

	/// <summary>
	/// Renderers stay hidden until Init shows them on a client. The FreezeController is created on
	/// every enable and disposed in OnDisable.
	/// </summary>
	private void OnEnable()
	{
		base.OnEnable();
		_subs = new CompositeDisposable
		{
			CommandsStreams.Main.Subscribe<BulletSpawnFxData>("Bullet.SpawnFx", OnSpawnFx)
		};
		EnableRenderers(false);
		_freezeController = new FreezeController(this);
	}

	/// <summary>
	/// Every bullet receives each effect command, so only the one whose spawn net id matches acts
	/// on it.
	/// </summary>
	private void OnSpawnFx(BulletSpawnFxData data)
	{
		if (GetSpawnNetId() != data.NetId) return;
		SpawnFx(data.EffectPath, data.Position, data.UnitId, data.Hit, data.IsShotEffect, (FxSettings.Entry.SurfaceTypesE)data.Surface);
	}

	private void OnValidate()
	{
		if (_mainBulletBody != null) return;
		_mainBulletBody = FindMainBulletBody();
	}
	
	private GameObject FindMainBulletBody()
	{
		var transform = this.transform;
		return transform.childCount > 0 ? transform.GetChild(0).gameObject : null;
	}

	/// <summary>
	/// The server returns before any visual setup. With an alternative body, the local player's own
	/// bullets show the main body and everyone else's show the alternative. If there is no main
	/// body, the alternative is hidden. If no player unit exists, neither body is changed.
	/// </summary>
	public virtual void Init(Vector3 position, Vector3 direction, float timestamp, string ownerId, int weaponId)
	{
		var localTransform = transform;
		localTransform.position = position;
		localTransform.LookAt(position + direction);
		PhysicsPosition = position;
		Distance = 0;
		IsHitted = false;
		Timestamp = timestamp;
		OwnerId = ownerId;
		WeaponId = weaponId;
		_timer = 0;
		_isFinished = false;
		_direction = direction;
		_raycastMask = Server.GetLayerMask(gameObject.layer);
		_enemiesCount = 0;

		if (NetworkServer.active) return;
		InitTrail();
		SetDisolve(1);
		if (_alternativeBulletBody != null)
		{
			if (MainBulletBody != null)
			{
				var playerUnit = Unit.GetPlayerUnit();
				if (playerUnit != null)
				{
					var isMainPlayer = playerUnit.Id == ownerId;
					MainBulletBody.SetActive(isMainPlayer);
					_alternativeBulletBody.SetActive(!isMainPlayer);
				}
			}
			else
			{
				_alternativeBulletBody.SetActive(false);
			}
		}
		EnableRenderers(true);
	}

	private void SetDisableRenderersState(bool state)
	{
		if (_disableRenderers == null) return;
		foreach (var t in _disableRenderers.Where(t => t != null))
		{
			t.enabled = state;
		}
	}

	private void EnableRenderers(bool state)
	{
		foreach (var renderer in _renderers)
		{
			renderer.enabled = state;
		}
	}

	private void OnDisable()
	{
		base.OnDisable();
		Utils.DisposeAndSetNull(ref _subs);
		_freezeController.Dispose();
	}

	protected void Update()
	{
		UpdateLogic();
	}

	/// <summary>
	/// Synced clients interpolate and return early. Everyone else steps through UpdatePosition.
	/// Only the non-client path updates the freeze controller, and only the server pushes dirty
	/// sync values afterwards.
	/// </summary>
	public void UpdateLogic()
	{
        if (NetworkClient.active == true)
        {
            if (_disableSyncPosition == false)
            {
                // Example: speed 20, modifier 1.5, 0.5 s since _startTime gives t = 0.4 and 12
                // units, but never more than the Distance received so far.
                var t = Mathf.Max(0f, GameTime.RealTime - _startTime - INTERPOLATION_BACK_TIME);
                var distanceForFrame = (_velocityModifier * _speed) * t;
                transform.position = PhysicsPosition + Direction * Mathf.Min(distanceForFrame, Distance);
                UpdateTrail(transform.position);
                return;
            }
        }
        else
        {
            _freezeController.UpdateLogic();
        }
		UpdatePosition();
		if (NetworkServer.active)
		{
			Sync();
		}
	}

	/// <summary>
	/// On the first frame after a hit or finish, _timer is 0, so Finish runs and the timer is set.
	/// Example: cooling 0.1 on a synced server waits 0.2 s. Later frames count down, and at zero
	/// the bullet is unspawned (non-client) or deactivated (unsynced client). A cooling time of
	/// zero on a non-synced-server path removes the bullet in the same frame.
	/// </summary>
	private void UpdatePosition()
	{
		if (_freezeController.IsFreezed) return;
		if (_timer < 0) return;
		if (IsHitted || _isFinished)
		{
			if (_timer > 0)
			{
				_timer -= GameTime.DeltaTime;
			}
			else
			{
				_timer = _coolingTime;
				if (NetworkServer.active && _disableSyncPosition == false)
				{
					_timer += INTERPOLATION_BACK_TIME;
				}
				Finish();
			}
			if (_timer > 0) return;

			_timer = -1;
			if (!NetworkClient.active)
			{
				Game.UnspawnObject(gameObject.layer, this);
			}
            if (NetworkClient.active && _disableSyncPosition)
            {
                gameObject.SetActive(false);
            }
		}
        else
        {
            if (NetworkServer.active && Timestamp > 0f)
            {
                // The StateManager.changeState command is handed CalculatePosition together with
                // the layer and Timestamp. While the bullet is still flying, Timestamp then
                // advances by the frame delta for the next request.
                CommandsStreams.Server.OnNext("StateManager.changeState", gameObject.layer, Timestamp, (System.Action)CalculatePosition);
                var differenceBetweenPositions = IsHitted || _isFinished;
                if (differenceBetweenPositions == false)
                {
                    Timestamp += GameTime.DeltaTime;
                }
            }
            else
            {
                CalculatePosition();
            }
        }
    }

	/// <summary>
	/// The server only records the step for sync, and skips even that when sync is disabled. Other
	/// peers apply the step immediately.
	/// </summary>
	public void SetDistance(float distance)
	{
		_cachedDistance = distance;
		if (NetworkServer.active)
		{
			if (_disableSyncPosition == false)
			{
				_distance.UpdateValue(distance);
			}
		}
		else
		{
			SetDistanceClientImpl();
		}
	}

	/// <summary>
	/// Synced clients only grow Distance, which caps how far interpolation may go. Otherwise the
	/// transform itself is moved by the step.
	/// </summary>
	private void SetDistanceClientImpl()
	{
		if (NetworkClient.active && _disableSyncPosition == false)
		{
			Distance += _cachedDistance;
		}
		else
		{
			var direction = (_direction * _cachedDistance);
			transform.position += direction;
			UpdateTrail(transform.position);
		}
	}

	/// <summary>
	/// Virtual so that subclasses can replace the physics query.
	/// </summary>
	protected virtual int RaycastNonAlloc(Ray ray, RaycastHit[] hits, float castDistance, LayerMask mask)
	{
		return Physics.RaycastNonAlloc(ray, hits, castDistance, mask);
	}

    /// <summary>
    /// Example: speed 40, modifier 1, delta 0.05 gives a 2-unit step. With Distance 63 and a range
    /// of 64, the step is cut to 1 and the bullet is marked finished. Hits are ordered with
    /// Utils.Less before they are walked. Owner and same-group units are allowed targets only if
    /// neither check fails; disallowed targets are passed silently.
    /// </summary>
    private void CalculatePosition()
    {
        var velocity = _speed * _velocityModifier;
        var distanceForFrame = velocity * GameTime.DeltaTime;
        var previousPosition = PhysicsPosition;

        if (Distance + distanceForFrame > _maxDistance)
        {
            _isFinished = true;
            distanceForFrame = _maxDistance - Distance;
        }

        var raycastDistance = distanceForFrame;
        var ray = new Ray(previousPosition, _direction);
        var hitsCount = RaycastNonAlloc(ray, _hits, raycastDistance, _raycastMask);

        Utils.InsertionSort(_hits, hitsCount, Utils.Less);

        for (int i = 0; i < hitsCount; i++)
        {
            var hit = _hits[i];

            var unit = hit.collider.GetComponentInParent<Unit>();
			var isAllowTarget = unit == null || (unit.Id != OwnerId && IsDifferentGroup(unit));
			// Level geometry and immortal units always stop the bullet, whatever budget is left.
			if (isAllowTarget && (unit == null || unit.IsImmortal))
			{
				EnemiesCount = -1;//for indestructible
			} else if (isAllowTarget)
			{
				if (AddEnemy(unit))
				{
					EnemiesCount--;
				}
				else
				{
					continue;
				}
			}

            if (isAllowTarget)
            {
                var hitUnit = unit;
                SpawnFx(hitUnit, hit);

                if (EnemiesCount < 0)
                {
                    // Shortens the step so that the bullet stops at the hit point rather than past
                    // it.
                    distanceForFrame = hit.distance;
                    IsHitted = true;
                    HitCollider = hit.collider;

                    OnFinishWithHit(hit.point);

                    break;
                }
                // IsHitted is raised only for the duration of the finish event, so listeners see
                // this collider, and is then cleared so the flight continues. Example: with a
                // budget of 1, the first unit drops it to 0 and is passed, and the second drops it
                // to -1 and stops the bullet.
                IsHitted = true;
                HitCollider = hit.collider;
                SendFinishEvent();
                IsHitted = false;
            }
        }

        var offset = _direction * distanceForFrame;
        PhysicsPosition += offset;
        Distance += distanceForFrame;
        SetDistance(distanceForFrame);
        RaycastHit groundCollision;
        // Only a bullet that ran out of range without a hit, with _fallDown set, probes the
        // ground.
        if (_isFinished && !IsHitted && _fallDown && Physics.Raycast(PhysicsPosition, Vector3.down, out groundCollision, MAX_DISTANCE, _raycastMask))
        {
            SpawnFx(null, groundCollision);
        }

        if (_isFinished)
        {
            OnFinish();
        }
    }

	/// <summary>
	/// Returns false for a unit already recorded or when the buffer is full. Either way the caller
	/// skips the hit without spending budget or spawning effects.
	/// </summary>
	private bool AddEnemy(Unit unit)
	{
		for (int i = 0; i < _enemiesCount; i++)
		{
			if (_enemies[i] == unit) return false;
		}
		if (_enemiesCount + 1 >= _enemies.Length) return false;
		_enemies[_enemiesCount] = unit;
		++_enemiesCount;
		return true;
	}
	
	/// <summary>
	/// The server marks the finish action for sync; everyone else refreshes the trail end at the
	/// current position.
	/// </summary>
	public void OnFinish()
	{
		if (NetworkServer.active && _disableSyncPosition)
		{
			return;
		}
		if (NetworkServer.active)
		{
			_isFinishAction.SetDirty();
		}
		else
		{
		   UpdateTrail(transform.position);
		}
	}

	/// <summary>
	/// The server syncs the hit point; everyone else ends the trail there directly.
	/// </summary>
	public void OnFinishWithHit(Vector3 position)
	{
		if (NetworkServer.active && _disableSyncPosition)
		{
			return;
		}
		if (NetworkServer.active)
		{
			_hitPosition.UpdateValue(position, false);
		}
		else
		{
			UpdateTrail(position);
		}
	}

	private bool IsDifferentGroup(Unit targetUnit)
	{
		if (targetUnit == null) return true;
		return targetUnit.GroupId != GroupId;
	}

	/// <summary>
	/// Reached once per flight from UpdatePosition, when the cooling timer starts.
	/// </summary>
	protected virtual void Finish()
	{
		SendFinishEvent();
		StartFadeOut();
	}

	/// <summary>
	/// Only peers without a running client publish the finish command.
	/// </summary>
	private void SendFinishEvent()
	{
		if (!NetworkClient.active)
		{
			CommandsStreams.Server.OnNext(BULLET_FINISH, this);	
		}
	}

	public void StartFadeOut()
	{
		if (NetworkServer.active && _disableSyncPosition)
		{
			return;
		}
		if (NetworkServer.active)
		{
			_fadeOutAction.SetDirty();
		}
		else
		{
			StartFadeOutLocal();
		}
	}

	/// <summary>
	/// Starts the dissolve and switches off the renderers listed in _disableRenderers.
	/// </summary>
	private void StartFadeOutLocal()
	{
		StartCoroutine(FadeOut());
		SetDisableRenderersState(false);
	}

	/// <summary>
	/// Time advances by the frame delta and is clamped to _time.length, so the last value written
	/// is the curve at that point.
	/// </summary>
	private IEnumerator FadeOut()
	{
		float time = 0;
		while (time < _time.length)
		{
			time = Mathf.Min(time + GameTime.DeltaTime, _time.length);
			SetDisolve(_time.Evaluate(time));
			yield return null;
		}
	}

	/// <summary>
	/// Init sets this to 1 before each flight on clients.
	/// </summary>
	protected virtual void SetDisolve(float value)
	{
		var id = Shader.PropertyToID("_Disolve");
		foreach (var material in _materials)
		{
			material.SetFloat(id, value);
		}
	}

	/// <summary>
	/// The collider tag picks the surface: armor, critical as crit, or common otherwise. A matching
	/// FxMask entry for this damage type and surface shows either the surface effect or the weapon
	/// effect, and no entry shows both. Unit hits face back along the flight direction, and other
	/// hits use the surface normal. A ShotEffect with CanSpawn false suppresses everything.
	/// </summary>
	private void SpawnFx(Unit unit, RaycastHit hit)
	{
		if (NetworkServer.active && _disableSyncPosition)
		{
			return;
		}
		if (DamageType == null)
			return;

		var point = hit.point;
		var unitId = string.Empty;
		if (unit != null)
		{
			unitId = unit.Id;
		}

		var shotEffect = hit.collider.GetComponentInParent<ShotEffect>();

		if (shotEffect != null && !shotEffect.CanSpawn)
		{
			return;
		}

		var surface = FxSettings.Entry.SurfaceTypesE.common;
		if (hit.collider.CompareTag("armor"))
		{
			surface = FxSettings.Entry.SurfaceTypesE.armor;
		}
		else if (hit.collider.CompareTag("critical"))
		{
			surface = FxSettings.Entry.SurfaceTypesE.crit;
		}

		var settings =
			_fxMask.Find(x => x.DamageType == DamageType && x.SurfaceType == surface);

		var surfaceNormal = unit != null ? (-_direction.normalized) : hit.normal;
		if (settings != null)
		{
			//fx
			if (settings.Show == FxSettings.Entry.ShowE.surface)
			{
				SpawnShotEffect(shotEffect, point, unitId, surface, surfaceNormal);
			}
			//HitFx
			if (settings.Show == FxSettings.Entry.ShowE.weapon)
			{
				SpawnDamageFx(point, unitId, surfaceNormal);
			}
		}
		else
		{
			//HitFx
			SpawnDamageFx(point, unitId, surfaceNormal);
			//fx
			SpawnShotEffect(shotEffect, point, unitId, surface, surfaceNormal);
		}
	}

	/// <summary>
	/// Does nothing when the hit collider has no ShotEffect, and reports Counter back to the
	/// ShotEffect after spawning.
	/// </summary>
	public void SpawnShotEffect(ShotEffect shotEffect, Vector3 position, string unitId, FxSettings.Entry.SurfaceTypesE surface, Vector3 surfaceNormal)
	{
		if (shotEffect != null)
		{
			var effectPath = shotEffect.GetEffectPrefab(surface);
			SpawnFx(effectPath, position, unitId, surfaceNormal, true, surface);
			shotEffect.OnEffectShown(Counter);
		}
	}

	/// <summary>
	/// When _hitEffect is set, the path is left empty and LocalSpawnFx falls back to _hitEffect if
	/// loading the path yields nothing.
	/// </summary>
	public void SpawnDamageFx(Vector3 position, string unitId, Vector3 hit)
	{
		SpawnFx(_hitEffect != null ? string.Empty : DamageType.FxPath, position, unitId, hit, false);
	}

	/// <summary>
	/// The server broadcasts the request with this bullet's spawn net id to the game on this layer;
	/// other peers spawn the effect locally.
	/// </summary>
	public void SpawnFx(string effectPath, Vector3 position, string unitId, Vector3 surfaceNormal, bool isShotEffect, FxSettings.Entry.SurfaceTypesE surface = FxSettings.Entry.SurfaceTypesE.None)
	{
		if (NetworkServer.active)
		{
			Game.GetGameByLayer(gameObject.layer).Broadcast(SPAWN_FX_MSG_TYPE,
				BulletSpawnFxData.Create(GetSpawnNetId(), effectPath, position, unitId, surfaceNormal, isShotEffect, surface));
		}
		else
		{
			LocalSpawnFx(effectPath, position, surfaceNormal, isShotEffect, surface);
		}
	}

	/// <summary>
	/// Positioning and rotation are deferred to the EffectQueue callback that receives the spawned
	/// instance.
	/// </summary>
	private void LocalSpawnFx(string effectPath, Vector3 position, Vector3 surfaceNormal, bool isShotEffect, FxSettings.Entry.SurfaceTypesE surface)
	{
		var effect = Resources.Load<GameObject>(effectPath) ?? _hitEffect;
		if (effect != null)
		{
			var forward = Quaternion.LookRotation(Vector3.Normalize(surfaceNormal));
			EffectQueue.EnqueEffect(effect, position, delegate(GameObject effect1)
			{
				SetupFx(effect1, position, forward, isShotEffect, surface);
			});
		}
	}

	/// <summary>
	/// Beyond placement, only armor shot effects from bullets owned by a player unit start a sound
	/// player that requires a manual start.
	/// </summary>
	protected virtual void SetupFx(GameObject effect, Vector3 position, Quaternion forward, bool isShotEffect, FxSettings.Entry.SurfaceTypesE surface)
	{
		effect.transform.SetPositionAndRotation(position, forward);
		if (!isShotEffect || surface != FxSettings.Entry.SurfaceTypesE.armor) return;
			
		var unit = Unit.GetUnit(OwnerId);
		if (unit == null || !unit.IsPlayer) return;
			
		var playerSoundPlayer = effect.GetComponentInChildren<RandomSoundPlayerBase>(true);
		if (playerSoundPlayer != null && playerSoundPlayer.RequiresManualStart)
		{
			playerSoundPlayer.Play(true);
		}
	}

	protected virtual void InitTrail()
	{
	}

	public virtual void UpdateTrail(Vector3 endPosition)
	{
	}

	/// <summary>
	/// The server writes the synced flag without triggering its local handler; other peers freeze
	/// directly.
	/// </summary>
	public void Freeze()
	{
		if (NetworkServer.active)
		{
			_freeze.UpdateValue(true, false);
		}
		else
		{
			Freeze(true);
		}
	}

	public void UnFreeze()
	{
		if (NetworkServer.active)
		{
			_freeze.UpdateValue(false, false);
		}
		else
		{
			Freeze(false);
		}
	}

	/// <summary>
	/// While the controller flag is set, UpdatePosition does nothing. Child audio sources stop on
	/// freeze and replay through PlayRestricted on release.
	/// </summary>
	public void Freeze(bool isFreezed)
	{
		_freezeController.IsFreezed = isFreezed;
		var sources = GetComponentsInChildren<AudioSource>();
		if (sources == null) return;
		foreach (var source in sources)
		{
			if (isFreezed)
			{
				source.Stop();
			}
			else
			{
				AudioSourceExt.PlayRestricted(source);
			}
		}
	}

	/// <summary>
	/// The bullet is frozen whenever the stasis group differs from the bullet's own group.
	/// </summary>
	public bool ShouldBeFreezed(Groups stasisGroup, string attackerId)
	{
		return stasisGroup != (Groups)GroupId;
	}

	/// <summary>
	/// Copies the spawn payload, resolves DamageType by id from storage, and then calls Init from
	/// the current transform with timestamp 0 and weapon id 0.
	/// </summary>
	public override void OnSpawnOnClient(ISpawnable spawnable, SpawnData data)
	{
		var initData = data.Data as BulletSpawnData;
		if (initData == null)
			return;

		Type = (WeaponKinds)initData.Type;
		IsSpecial = initData.IsSpecial == 1;
		ProjectilesCount = (int)initData.ProjectilesCount;
		GroupId = (int)initData.GroupId;
		ForcePosition = transform.position;
		VelocityModifier = initData.Modifier;
		DamageType = Storage.GetStorage().DamageTypes[(int)initData.DamageTypeId];
		EnemiesCount = (int)initData.EnemiesCount;
		Counter = (int)initData.Counter;

		var position = transform.position;
		var direction = initData.Direction;
		Init(position, direction, 0, initData.OwnerId, 0);
	}

	public override BaseData GetCustomData()
	{
		return BulletSpawnData.Create(this);
	}

	public bool IsDisabledSync()
	{
		return _disableSyncPosition;
	}

	/// <summary>
	/// Each id is a distinct power of two.
	/// </summary>
	public enum SyncField
	{
		Distance = 1,
		Position = 2,
		Freeze = 4,
		IsFinish = 8,
		FadeOut = 16,
	}
}
