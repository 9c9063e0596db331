/*
 * Drives a HUD button for one consumable type. Awake subscribes to connector events on
 * CommandsStreams.Main for count and cooldown changes, death, respawn, hits, locks and connects,
 * and OnDestroy disposes those subscriptions. The handlers keep the button's count, item id, lock,
 * active and alive flags and its cooldown timer. Click sends a UseConsumable message only while
 * the player is alive, the timer has run out and nothing is locked. Update counts the timer down
 * each frame and feeds the Animator's Cooldown float.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay;
using Network;
using ServerData;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

[RequireComponent(typeof(Button))]
public class ConsumableButton : MonoBehaviour
{
    /// <summary>
    /// Every live button receives this event, but only a Grenade button reacts, by running Click as
    /// if tapped.
    /// </summary>
    public const string EVENT_USE_GRENADE = "ConsumableBuuton.useGrenade";
    /// <summary>
    /// Posted after a use message is sent, with the type and the player's unit id; a zero count
    /// returns before reaching it.
    /// </summary>
    public const string EVENT_USE_CONSUMABLE = "ConsumableButton.onUse";
    [SerializeField]
    private ConsumableType    _type;
    [SerializeField]
    protected Text            _countLabel;
    [SerializeField]
    private GameObject        _infinityIcon;
    [SerializeField]
    private Image             _activeImage;
    [SerializeField]
    private Image             _backgroundImage;
    [SerializeField]
    private Image             _invertBackgroundImage;
    [SerializeField]
    private WeaponIcons       _weaponIcons;

    /// <summary>
    /// After activation, a type in this list also opens the aiming view; it holds only PsiPower.
    /// </summary>
    public static readonly List<ConsumableType> _ableForAimingConsumableTypes = new List<ConsumableType> { ConsumableType.PsiPower };

    /// <summary>
    /// Set to Raycast on every connect and passed along with the item id when the aiming view is
    /// requested.
    /// </summary>
    protected GrenadeAiming.AimingModes GrenadeAimingMode { get; private set; }

    //init
    protected CompositeDisposable _subscription;

    /// <summary>
    /// Seconds of cooldown left; Click ignores input until this reaches zero.
    /// </summary>
    protected float _timer;
    /// <summary>
    /// Full cooldown length from the server, used as the denominator of the animator fill.
    /// </summary>
    private float _cooldown;
    /// <summary>
    /// Item id from the last matching consumable change; it is sent with use and aiming messages.
    /// </summary>
    private int _itemId;

    protected bool _playerAlive = true;
    private Animator _animator;
    protected bool _isLocked;
    protected bool _isActive;

    public ConsumableType Type { get { return _type; } set { _type = value; } }

    protected virtual int Count { get; private set; }
    
    /// <summary>
    /// Unity calls OnValidate in the editor when inspector values change, so the sprites follow the
    /// chosen type.
    /// </summary>
    public void OnValidate()
    {
        UpdateIconsWithType();
    }

    private void UpdateIconsWithType()
    {
        if (_weaponIcons == null) return;
        // The first icon entry with a matching type wins; with no match, the sprites stay as they
        // are.
        var icon = _weaponIcons.ConsumableIcons.FirstOrDefault(item => item.Type == _type);
        if (icon == null) return;
        _activeImage.sprite = icon.ActiveIcon;
        _backgroundImage.sprite = icon.Icon;
        _invertBackgroundImage.sprite = icon.Icon;
    }

    //public
    public void Click()
    {
        if (!_playerAlive)
            return;

        // UpdateTimer clamps the timer to 0, so Approximately only has to absorb float residue
        // near zero.
        if (!Mathf.Approximately(_timer, 0) || _isLocked)
            return;

        ActivateConsumable();
    }

    //protected and private
    protected virtual void ActivateConsumable()
    {
        // Fetched before the count check because both the Stasis position and the later event need
        // the player's unit.
        var unit = Unit.GetPlayerUnit();

        if (Count == 0)
        {
            return;
        }
        else
        {
            BaseData data;

            if (Type == ConsumableType.Stasis)
            {
                // Stasis targets the player's own position.
                data = UseConsumableData.Create(_itemId, Type, unit.transform.position, string.Empty);
            }
            else if (Type == ConsumableType.Launcher)
            {
                // Launcher aims at the screen centre, e.g. (960, 540) on a 1920x1080 screen, and
                // projects it onto terrain.
                var position = 0.5f * new Vector2(Screen.width, Screen.height);
                var target = GetTarget(position);
                data = UseConsumableData.Create(_itemId, Type, target, string.Empty);
            }
            else
            {
                data = UseConsumableData.Create(_itemId, Type);
            }

            CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", (short)Codes.ClientCodes.UseConsumable, data);
        }

        CommandsStreams.Main.OnNext(EVENT_USE_CONSUMABLE, Type, unit.Id);
        if (_ableForAimingConsumableTypes.Contains(Type))
            ShowGrenadeAiming(unit);
    }

    protected Vector3 GetTarget(Vector2 screenPosition)
    {
        var ray = Camera.main.ScreenPointToRay(screenPosition);
        // Terrain is probed up to 50 units along the camera ray; a miss yields Vector3.zero as the
        // target.
        return TerrainContainer.RayCastInTerrain(ray, 50f)?.point ?? default(Vector3);
    }

    protected virtual void CancelAiming(Unit unit)
    {
        var data = CancelGrenadeAimingData.Create();
        CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", (short)Codes.ClientCodes.CancelGrenadeAiming,
            data);
    }
    /// <summary>
    /// Cancel is sent first so the server drops the current aim before the new use arrives.
    /// </summary>
    protected void ReplaceConsumable(Unit unit)
    {
        CancelAiming(unit);
        ActivateConsumable();
    }

    protected virtual void ShowGrenadeAiming(Unit unit)
    {
        CommandsStreams.Main.OnNext("GrenadeAiming.ShowGrenadeAiming", _itemId, GrenadeAimingMode);
    }

    private void OnEnable()
    {
        // Re-applied on every enable, and the panel is asked to relayout since the set of visible
        // buttons changed.
        GetAnimator().SetInteger("Kind", (int) Type);
        CommandsStreams.Main.OnNext(ConsumablePanel.EVENT_UPDATE_GRID_LAYOUT);
    }

    //Unity
    protected virtual void Awake()
    {
        GetAnimator().SetInteger("Kind", (int) Type);
        // Count is still 0 here, so the label starts red until the first consumable change.
        UpdateCountAndActiveState(Count, false);
        _subscription = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged),
            CommandsStreams.Main.Subscribe<DeathData>("Connector.dead", OnDead),
            CommandsStreams.Main.Subscribe<RespawnData>("Connector.respawn", OnRespawn),
            CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged),
            CommandsStreams.Main.Subscribe<LockConsumablesData>("Connector.lockConsumable", OnLockConsumablesData),
            CommandsStreams.Main.Subscribe<GameMode>("Connector.connect", OnConnect),
            CommandsStreams.Main.Subscribe(EVENT_USE_GRENADE, OnThrowGrenade)
        };
    }

    private void OnThrowGrenade()
    {
        if (_type == ConsumableType.Grenade)
            Click();
    }

    public void OnConnect(GameMode mode)
    {
        // Sets Raycast whatever mode is passed.
        GrenadeAimingMode = GrenadeAiming.AimingModes.Raycast;
    }

    private void OnLockConsumablesData(LockConsumablesData lockConsumablesData)
    {
        _isLocked = lockConsumablesData.ShouldLock;

        // Aiming is cancelled only when this consumable is active and the lock message asks for
        // cancellation.
        if (_isActive && lockConsumablesData.CancelConsumables)
        {
            CancelAiming(Unit.GetPlayerUnit());
        }
    }

    private void  OnDestroy()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    private void Update()
    {
        // The fill is 1 - remaining / cooldown, e.g. 4 s left of 10 gives 0.6.
        if (UpdateTimer(ref _timer))
        {
            UpdateAnimator(1 - _timer / _cooldown);
        }
    }

    bool UpdateTimer(ref float timer)
    {
        // Returns false once the timer is at or below zero, so the animator stops being written
        // to.
        if (timer <= 0)
            return false;
        // Clamping at 0 stops overshoot, e.g. 0.01 left minus a 0.016 frame gives 0; that frame
        // still returns true, so the fill ends at exactly 1.
        timer = Mathf.Clamp(timer - GameTime.DeltaTime, 0, timer);
        return true;
    }

    public virtual void OnConsumableChanged(ConsumableData data)
    {
        // Every button gets every change, so each one keeps only its own type.
        if (data.Type != Type) return;

        UpdateIconsWithType();

        _itemId = data.ItemId;
        var item = Storage.GetStorage().Items[_itemId];
        if (_infinityIcon != null)
        {
            // Shows the infinity icon only when the storage entry exists and is flagged infinite.
            var infinite = item != null && item.Infinite;
            _infinityIcon.SetActive(infinite);
            _infinityIcon.SetVisible(infinite);
        }

        UpdateCountAndActiveState(data.Count, data.IsActive);

        // An active consumable has no cooldown running, so the timer is cleared and the fill shown
        // as full.
        if (data.IsActive)
        {
            _timer = 0;
            UpdateAnimator(1);
        }
        else
        {
            // Otherwise the server's remaining time and cooldown restart the countdown, e.g. 3 of
            // 12 gives a fill of 0.75.
            _timer = data.Time;
            _cooldown = data.Cooldown;
            UpdateAnimator(1 - _timer / _cooldown);
        }

        // A server-side auto use plays the activation animation without any click.
        if (data.AutoUsing)
            GetAnimator().SetTrigger("Activation");
    }

    private void UpdateCountAndActiveState(int count, bool isActive)
    {

        Count = count;
        UpdateCountLabel();
        _isActive = isActive;
        // The cancel state shows while active, except for Launcher.
        GetAnimator().SetBool("isCancel", isActive && _type != ConsumableType.Launcher);
        if (Type == ConsumableType.FirstAidKit)
        {
            // Only the first aid kit has an empty animation state.
            GetAnimator().SetBool("isEmpty", count == 0);
        }
    }

    void OnDead(DeathData data)
    {
        OnPlayerState(data.PlayerId, false);
    }

    void OnRespawn(RespawnData data)
    {
        OnPlayerState(data.PlayerId, true);
    }

    void OnHpChanged(HpData data)
    {
        // A hit that leaves health at zero or below is handled like a death.
        if (data.Health > 0) return;

        OnPlayerState(data.TargetId, false);
    }

    void OnPlayerState(string id, bool value)
    {
        var unit = Unit.GetPlayerUnit();
        // Events about other units, or arriving while there is no player unit, leave the alive
        // flag alone.
        if (unit == null || unit.Id != id)
            return;

        _playerAlive = value;
    }

    void UpdateAnimator(float value)
    {
        GetAnimator().SetFloat("Cooldown", value);
    }

    protected Animator GetAnimator()
    {
        // The animator is looked up once and cached; OnEnable and Awake both go through here.
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }
        return _animator;
    }

    protected virtual void UpdateCountLabel()
    {
        _countLabel.text = Count.ToString();
        _countLabel.color = Count == 0 ? Color.red : Color.white;
    }
}
