/*
 * Turns HUD button presses into command-stream events and network messages, and keeps the player's
 * fire input in step with the active aiming mode. Movement and fire buttons publish local events;
 * fire, weapon change, respawn and hide requests go out through "Connector.sendMessage", while a
 * ClientFireController tracks fire and psi-lock state and is ticked each frame on a network
 * client. Sniper, grenade and psi aiming events decide whether fire input stays active, and game,
 * death and respawn events show or hide the HUD through its animator. The fire-enable switch is
 * subscribed in Awake, the rest only while enabled.
 */
using System.Linq;
using Network;
using Network.Client;
using ServerData;
using UI;
using UnityEngine.EventSystems;
using Yarx;

public class PlayerController : UnityEngine.MonoBehaviour
{
    public const string EVENT_ZOOM_IN = "PlayerController.ZoomIn";
    public const string EVENT_ZOOM_OUT = "PlayerController.ZoomOut";
    public const string EVENT_FIRE_BUTTON_STATE_CHANGE = "PlayerController.fireButtonStateChange";
    public const string EVENT_MOVE_BUTTON_STATE_CHANGE = "PlayerController.moveButtonStateChange";
    public const string EVENT_CHANGE_WEAPON = "PlayerController.ChangeWeapon";
    public const string EVENT_FIRE_BUTTON_LOCAL = "PlayerController.fireButtonLocal";
    public const string EVENT_MOVE_LEFT_DOWN = "PlayerController.moveLeftDown";
    public const string EVENT_MOVE_RIGHT_DOWN = "PlayerController.moveRightDown";
    public const string EVEN_FIRE = "PlayerController.fire";
    public const string EVENT_RESET_FIRE = "PlayerController.resetFire";
    public const string EVENT_SET_FIRE_ENABLED = "PlayerController.EventSetFireEnabled";
    
    public UnityEngine.Animator HudAnimator;
    CompositeDisposable _subscriptions;
    /// <summary>
    /// Null until OnContentLoaded; death and respawn events are ignored while it is null.
    /// </summary>
    private Unit _playerUnit;
    /// <summary>
    /// Armed when an active ball psi is equipped; consumed by the next primary press, which sends
    /// the nearest target once.
    /// </summary>
    bool _sendBallTarget;
    private bool _isSniperAim;
    private ServerData.Storage _storage;
    private bool _isPsiWhirpoolAiming;

    private bool _isGrenadeAim;

    private ServerData.Item.Psi.PsiPropertiesE? _psiAiming;

    /// <summary>
    /// Weapon used by the main fire button, 0 or 1; toggled locally and overridden by the server's
    /// weapon change.
    /// </summary>
    private int _weaponIndex;
    private bool _disabled;

    private bool _isFireEnabled = true;
    private CompositeDisposable _awakeSubscription;

    ClientFireController _fireController;
    /// <summary>
    /// True between FireDown and FireUp; lets a smooth-rotation change re-send the fire state.
    /// </summary>
    private bool _pressed;
    /// <summary>
    /// Weapon of the last fire state sent, replayed when smooth rotation toggles.
    /// </summary>
    private int _lastWeaponIndex;

    public void MoveLeftDown()
    {
        CommandsStreams.Main.OnNext(EVENT_MOVE_LEFT_DOWN);
        // Down always reports a count of zero; only Up carries the press count.
        SendMoveButtonState(MoveData.Direction.Left, MoveData.StateE.Down, 0);
    }

    public void MoveRightDown()
    {
        CommandsStreams.Main.OnNext(EVENT_MOVE_RIGHT_DOWN);
        SendMoveButtonState(MoveData.Direction.Right, MoveData.StateE.Down, 0);
    }

    /// <summary>
    /// count is how many times the button was pressed before it went up.
    /// </summary>
    public void MoveLeftUp(int count)
    {
        SendMoveButtonState(MoveData.Direction.Left, MoveData.StateE.Up, count);
    }

    public void MoveRightUp(int count)
    {
        SendMoveButtonState(MoveData.Direction.Right, MoveData.StateE.Up, count);
    }

    private void SendMoveButtonState(MoveData.Direction direction, MoveData.StateE state, int count)
    {
        CommandsStreams.Main.OnNext(EVENT_MOVE_BUTTON_STATE_CHANGE, direction, state, count);
    }

    void Awake()
    {
        _fireController = new ClientFireController();
        _storage = ServerData.Storage.GetStorage();
        _awakeSubscription = new CompositeDisposable();
        // Subscribed in Awake rather than OnEnable, so fire can be enabled or disabled while this
        // component is inactive.
        _awakeSubscription.Add(CommandsStreams.Main.Subscribe<bool>(EVENT_SET_FIRE_ENABLED, OnEventSetFireEnabled));
    }

    void OnDestroy()
    {
        Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _awakeSubscription);
    }

    void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_RESET_FIRE, ResetFire));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged",
            OnConsumableChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GameEventData>("Connector.gameEvent", OnGameEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe("BattleManager.ContentLoaded", OnContentLoaded));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<DeathData>("Connector.dead", OnDead));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<RespawnData>("Connector.respawn", OnRespawn));
        _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_CHANGE_WEAPON, OnChangeWeaponClick));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>("Aim.changeStateSniperAim", OnChangeSniperAim));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>("Aim.EventChangeStateGrenadeAim", OnChangeGrenadeAim));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ServerData.Item.Psi.PsiPropertiesE>(GamePlay.PsiAimingConeController.EVENT_START_PSI_AIMING, OnEventStartPsiAiming));
        _subscriptions.Add(CommandsStreams.Main.Subscribe(GamePlay.PsiAimingConeController.EVENT_END_PSI_AIMING, OnEventEndPsiAiming));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<bool, int>(PlayerController.EVEN_FIRE, Fire));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<PointerEventData>("battleEventTrigger.tap", OnTap));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<WeaponChangeData>("Connector.weaponChange",
            OnChangeWeapon));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>("PlayerAimingManager.EventSmoothRotationStateChanged", OnEventSmoothRotationStateChanged));
        // The controller created in Awake is reused across enable cycles, so each OnEnable
        // reinitialises it after OnDisable disposed it.
        _fireController.OnEnabled();
    }

    private void OnEventSmoothRotationStateChanged(bool value)
    {
        if (_pressed)
        {
           // While the button is held, smooth rotation starting sends a release and stopping sends
           // a press again on the same weapon.
           Fire(!value, _lastWeaponIndex);
        }   
    }

    public static void SetFireEnabled(bool value)
    {
        // Static entry point; it reaches every live PlayerController through its Awake
        // subscription.
        CommandsStreams.Main.OnNext(PlayerController.EVENT_SET_FIRE_ENABLED, value);
    }

    private void OnEventSetFireEnabled(bool value)
    {
        _isFireEnabled = value;
    }

    private void ResetFire()
    {
        FireUp();
    }

    public void OnRespawnClick()
    {
        CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", RespawnData.MsgType, RespawnData.Create());
    }

    public void OnChangeWeaponClick()
    {
        // Flips between 0 and 1: 0 becomes 1, and 1 becomes 2 % 2 = 0; the server's reply can
        // still override it in OnChangeWeapon.
        _weaponIndex = ++_weaponIndex % 2;
        CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", WeaponChangeData.MsgType, WeaponChangeData.Create());
    }

    void OnChangeSniperAim(bool value)
    {
        _isSniperAim = value;
        UpdateFireInputState();
    }

    void OnChangeGrenadeAim(bool value)
    {
        _isGrenadeAim = value;
        UpdateFireInputState();
    }

    void OnEventEndPsiAiming()
    {
        _psiAiming = null;
        _isPsiWhirpoolAiming = false;
        UpdateFireInputState();
    }

    void OnEventStartPsiAiming(ServerData.Item.Psi.PsiPropertiesE properties)
    {
        _psiAiming = properties;
        _isPsiWhirpoolAiming = properties == ServerData.Item.Psi.PsiPropertiesE.Whirlpool;
        UpdateFireInputState();
    }

    void UpdateFireInputState()
    {
        // Fire input is off during grenade, sniper, whirlpool or ball psi aiming; a psi type other
        // than Whirlpool or Ball, with no other aim active, gives true.
        var canFire = !_isGrenadeAim && !_isSniperAim && !_isPsiWhirpoolAiming &&
                      !(_psiAiming != null && _psiAiming == ServerData.Item.Psi.PsiPropertiesE.Ball);
        CommandsStreams.Main.OnNext("MovementContainer.EventSetFireInputActive", canFire);
    }

    void OnGameEvent(GameEventData data)
    {
        // Reaching the exit point hides the HUD and the end of the intro shows it again.
        if (data.Event.Equals(GameEvents.FinishRunToExitPoint))
        {
            HudAnimator.SetBool("isHidden", true);
        }

        if (data.Event.Equals(GameEvents.IntroFinished))
        {
            HudAnimator.SetBool("isHidden", false);
        }
    }

    void OnContentLoaded()
    {
        _playerUnit = Unit.GetPlayerUnit();
        _fireController.SetUnit(_playerUnit);
    }

    void OnDisable()
    {
        _subscriptions.Dispose();
        _fireController.Dispose();
    }

    private void Update()
    {
        // Fire logic only runs while a network client is active.
        if (UnityEngine.Networking.NetworkClient.active)
        {
            _fireController.UpdateLogic();
        }
    }

    void SendButtonState(MoveData.Direction direction)
    {
        CommandsStreams.Main.OnNext("MovementStickController.Move", direction);
    }

    void OnConsumableChanged(ConsumableData data)
    {
        // Any consumable change recomputes the flag, so deactivating the ball psi or activating
        // another item clears it.
        bool isPsi = _storage.Items[data.ItemId].TypeIsPsi() && data.IsActive;
        _sendBallTarget = isPsi && _storage.Items[data.ItemId].TypeAsPsi().PropertiesIsBall();
    }

    void OnDead(DeathData data)
    {
        // Only the local player's own death hides the HUD.
        if (_playerUnit != null && data.PlayerId.Equals(_playerUnit.Id))
        {
            HudAnimator.SetBool("isHidden", true);
        }
    }

    void OnRespawn(RespawnData data)
    {
        if (_playerUnit != null && data.PlayerId.Equals(_playerUnit.Id))
        {
            HudAnimator.SetBool("isHidden", false);
        }
    }

    [JetBrains.Annotations.UsedImplicitly]
    public void FireDown()
    {
        // Pressing fire during grenade aiming cancels the aim before the fire request.
        if (_isGrenadeAim)
        {
            CommandsStreams.Main.OnNext("MovementContainer.cancelAiming");
        }

        // Whirlpool psi aiming makes this button do nothing, leaving _pressed unchanged.
        if (_psiAiming == ServerData.Item.Psi.PsiPropertiesE.Whirlpool)
        {
            return;
        }
        Fire(true, _weaponIndex);
        _pressed = true;
    }

    [JetBrains.Annotations.UsedImplicitly]
    public void FireUp()
    {
        Fire(false, _weaponIndex);
        // Release is always sent, so ResetFire can use this path to clear a held button.
        _pressed = false;
    }

    [JetBrains.Annotations.UsedImplicitly]
    public void SecondFireDown()
    {
        // Secondary fire is fixed to weapon 1, which also sets the psi lock, and does not touch
        // _pressed.
        Fire(true, 1);
    }

    [JetBrains.Annotations.UsedImplicitly]
    public void SecondFireUp()
    {
        Fire(false, 1);
    }

    public void OnChangeWeapon(WeaponChangeData data)
    {
        // A unit carrying a sniper rifle always stays on weapon 0, whatever index the server
        // sends; this needs _playerUnit set by OnContentLoaded.
        if (this._playerUnit.Weapons.Any(view => view.Type == WeaponKinds.sniper_rifle))
        {
            _weaponIndex = 0;
        }
        else
        {
            _weaponIndex = data.WeaponIndex;
        }
    }

    public void OnTap(PointerEventData pointer)
    {
    }

    private void Fire(bool pressed, int weaponIndex)
    {
        // While story aiming is disabled or fire is switched off, nothing is recorded or sent.
        if (StoryController.IsAimingDisabled || !_isFireEnabled)
            return;
        if (weaponIndex == 1)
        {
            _fireController.SetPsiLock(pressed);
        }

        _lastWeaponIndex = weaponIndex;
        CommandsStreams.Main.OnNext<bool, int>(EVENT_FIRE_BUTTON_LOCAL, pressed, weaponIndex);
        // The ball target is sent on the first primary press after the ball psi activates; the
        // flag is cleared even when no target is found.
        if (_sendBallTarget && pressed && weaponIndex == 0)
        {
            _sendBallTarget = false;
            Unit target = GamePlay.Aiming.TargetManager.GetNearestRayTarget(Unit.GetPlayerUnit());
            if (target != null)
            {
                BaseData data = SetPsiBallTargetData.Create(target.Id);
                CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", SetPsiBallTargetData.MsgType, data);
            } 
        }

        // The local fire controller ignores presses during sniper or grenade aiming, yet the
        // FireData message below is still sent.
        if (!_isSniperAim && !_isGrenadeAim)
        {
            _fireController.SetFireState(pressed, _isSniperAim);
        }
        CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", FireData.MsgType,
            FireData.Create(pressed, weaponIndex));
    }

    public void Hide()
    {
        CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", HideData.MsgType, HideData.Create());
    }
}
