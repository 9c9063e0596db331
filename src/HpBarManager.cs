/*
 * Keeps one HpBar per unit id, plus BotTimers keyed by unit id, all under a shared parent. Network
 * and HUD events on CommandsStreams drive them. Handlers look up a bar by id and forward health,
 * damage-over-time, immortality, sticker, death and respawn changes; events for unknown ids are
 * ignored. The owner must call Update each frame, which ticks every bar and then destroys bars
 * that asked to be removed. Dispose releases only the event subscriptions.
 */
using System.Collections.Generic;
using Network;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

public class HpBarManager : System.IDisposable
{
	private Dictionary<string, HpBar> _unitBars = new Dictionary<string, HpBar>();
	private List<string> _barsToDelete = new List<string>();
	private Dictionary<string, BotTimer> _unitTimers = new Dictionary<string, BotTimer>();
	private GameObject _hpBarPefab;
	private GameObject _timerPefab;
	private Transform _parent;
	private Camera _mainCamera;
	private Camera _uiCamera;
	private CompositeDisposable _subscriptions;
	private float _dotDurationVal;
	private string _playerId;
	public bool IsDisposed { private set; get; }
	public const string EVENT_SET_STATE = "HpBar.setState";
	private const float ALPHA_LERP_DURATION = 0.3f;

	public HpBarManager(
		GameObject hpBarPefab, 
		GameObject timerPefab,
		Transform parent
		)
	{
		IsDisposed = false;
		_hpBarPefab = hpBarPefab;
		_timerPefab = timerPefab;
		_parent = parent;
		_subscriptions = new CompositeDisposable
		{
			CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged),
			CommandsStreams.Main.Subscribe<HpData>("HpData.HpChange", OnHpChanged),
			CommandsStreams.Main.Subscribe<HealthData>("Connector.setHealth", OnSetHealth),
			CommandsStreams.Main.Subscribe("Connector.closeGame", OnCloseGame),
			CommandsStreams.Main.Subscribe<DeathData>("Connector.dead", OnDead),
			CommandsStreams.Main.Subscribe<RespawnData>("Connector.respawn", OnRespawn),
			CommandsStreams.Main.Subscribe<DotDamageData>("Connector.gotDamage", OnDotDamage),
			CommandsStreams.Main.Subscribe<ChatStickerData>("Connector.chatSticker", OnChatSticker),
			CommandsStreams.Main.Subscribe<string, bool>(EVENT_SET_STATE, OnSetHpNonImmortal),
			UI.ConsoleManager.VideoModeEnabled.Subscribe(OnVideoModeChanged)
		};
		_mainCamera = Camera.main;
		// The UI camera comes from the nearest parent Canvas and stays null when there is none.
		var canvas = parent.GetComponentInParent<Canvas>();
		if (canvas != null)
		{
			_uiCamera = canvas.worldCamera;
		}
		_dotDurationVal = ServerData.Storage.GetStorage().WeaponSettings.DotsDuration;
		_playerId = null;
	}
	
	private string GetPlayerId()
	{
		// The player id is resolved on first use rather than in the constructor, then cached.
		if (string.IsNullOrEmpty(_playerId))
		{
			_playerId = Unit.GetPlayerUnit().Id;
		}
		return _playerId;
	}

	public void Dispose()
	{
		// Repeated Dispose calls do nothing after the first.
		if (this.IsDisposed)
		{
			return;
		}
		this.IsDisposed = true;
		this._subscriptions.Dispose();
		this._subscriptions = null;
	}

	public void Update(float dt)
	{
		foreach (var kv in _unitBars)
		{
			kv.Value.OnUpdate(dt);
		}
		// Removals are applied after the ticking loop. Removing a bar inside that loop would
		// modify _unitBars while it is being enumerated, which throws.
		foreach (var unitId in _barsToDelete)
		{
			HpBar hpBar = null;
			if (_unitBars.TryGetValue(unitId, out hpBar))
			{
				_unitBars.Remove(unitId);
				Object.DestroyImmediate(hpBar.gameObject);
			}
		}
		_barsToDelete.Clear();
	}
	
	private void OnVideoModeChanged(bool isEnable)
	{
		foreach (var kv in _unitBars)
		{
			kv.Value.OnVideoModeChanged(isEnable);
		}
	}

	public void CreateHpBar(Unit owner)
	{
		// Units that are null or have GroupId 0 get no bar.
		if (owner == null || owner.GroupId == 0)
		{
			return;
		}
		var unitId = owner.Id;
		var hpBar = GetHpBar();
		hpBar.Init(
			owner,
			_mainCamera, 
			_uiCamera, 
			() => RemoveHpBar(unitId)
		);
		_unitBars[unitId] = hpBar;
	}

	private HpBar GetHpBar()
	{
		var go = Object.Instantiate(_hpBarPefab);
		go.transform.SetParent(_parent, false);
		go.SetActive(true);
		return go.GetComponent<HpBar>();
	}

	private void RemoveHpBar(string unitId)
	{
		_barsToDelete.Add(unitId);
	}

	public void StartTimer(StartBotTimerData startBotData)
	{
		HpBar owner;
		Unit safeUnit = null;
		var unitId = startBotData.UnitId;
		if (_unitBars.TryGetValue(unitId, out owner))
		{
			safeUnit = owner.Unit;
		}
		// A timer is created only for a living, non-player unit that already has a bar.
		if (safeUnit != null && !safeUnit.IsPlayer && safeUnit.IsAlive)
		{
			BotTimer botTimer;
			// An existing timer is reused and re-initialized with the new duration and binding.
			if (!_unitTimers.TryGetValue(unitId, out botTimer))
			{
				var go = Object.Instantiate(_timerPefab);
				go.transform.SetParent(_parent, false);
				botTimer = go.GetComponent<BotTimer>();
				_unitTimers.Add(unitId, botTimer);
			}
			botTimer.Initialize(
				safeUnit,
				GetPlayerId(),
				startBotData.Timer,
				_mainCamera,
				_uiCamera,
				owner.BindTransform,
				owner.BindOffset,
				() => RemoveTimer(unitId)
			);
		}
	}

	private void RemoveTimer(string unitId)
	{
		_unitTimers.Remove(unitId);
	}

	private void OnCloseGame()
	{
		// All entries are forgotten here; no objects are destroyed in this handler.
		_barsToDelete.Clear();
		_unitBars.Clear();
		_unitTimers.Clear();
	}

	private void OnHpChanged(HpData data)
	{
		HpBar hpBar;
		if (_unitBars.TryGetValue(data.TargetId, out hpBar))
		{
			hpBar.OnHpChanged(data.Health);
		}
		// At zero or negative health the unit's bot timer is hidden, while the bar itself was
		// already updated above.
		if (data.Health > 0)
		{
			return;
		}
		BotTimer botTimer;
		if (_unitTimers.TryGetValue(data.TargetId, out botTimer))
		{
			botTimer.Hide();
		}
	}

	private void OnSetHealth(HealthData data)
	{
		HpBar hpBar;
		if (_unitBars.TryGetValue(data.PlayerId, out hpBar))
		{
			hpBar.SetHealth(data.Percent);
		}
	}

	private void OnDotDamage(DotDamageData data)
	{
		HpBar hpBar;
		if (_unitBars.TryGetValue(data.TargetId, out hpBar))
		{
			hpBar.OnDotDamage(data);
		}
	}

	private void OnSetHpNonImmortal(string unitId, bool nonImmortal)
	{
		HpBar owner;
		if (_unitBars.TryGetValue(unitId, out owner))
		{
			// The event carries "non-immortal", so the value is inverted before it reaches the
			// bar.
			owner.SetImmortal(!nonImmortal);
		}
	}

	private void OnChatSticker(ChatStickerData data)
	{
		HpBar owner;
		if (_unitBars.TryGetValue(data.PlayerId, out owner))
		{
			owner.SetStickerIcon(data.SticherType);
		}
	}

	private void OnDead(DeathData data)
	{
		var unitId = data.PlayerId;
		HpBar owner;
		if (_unitBars.TryGetValue(unitId, out owner))
		{
			// The player's own bar stays active on death.
			if (owner.Unit.IsPlayer)
			{
				return;
			}
			owner.Deactivate();
		}
	}

	private void OnRespawn(RespawnData respawnData)
	{
		var playerId = respawnData.PlayerId;
		HpBar owner;
		// A respawn creates a bar only when the unit has none. An existing bar is left untouched.
		if (!_unitBars.TryGetValue(playerId, out owner))
		{
			var safeUnit = Unit.GetUnit(playerId);
			if (safeUnit == null || safeUnit.IsPlayer)
			{
				return;
			}
			CreateHpBar(safeUnit);
		}
	}
}
