/*
 * Drives the battle crosshair from command-stream events: zoom, weapon change, death, respawn,
 * game over, reload end, shots, target-ray hits and consumable aiming each update a few shared
 * flags (_enable, _reloaded, _zoomed, _enemyUnderAim, _consumbaleType). Most handlers then funnel
 * into UpdateCrosshair(WeaponView). It recomputes crosshair visibility and the red tint for a
 * living unit under aim. It sizes the crosshair from the weapon's scatter and the distance to
 * _point, and creates and toggles the sniper scope. Awake must snapshot the paint images before
 * the first update, and handlers only fire between OnEnable and OnDisable. The component also
 * answers sniper-aiming queries sent through the stream.
 */
using System.Collections;
using Assets.Scripts.Common;
using GamePlay;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

public partial class Aim : MonoBehaviour
{
    /// <summary>
    /// World point under the aim, written by UpdateTargetState and used as the distance reference
    /// when sizing the crosshair; it stays Vector3.zero until the first target update.
    /// </summary>
    private Vector3 _point;

    public const string EVENT_GET_IS_SNIPER_AIMING = "Aim.EventGetIsSniperAiming";
    public const string EVENT_CHANGE_STATE_SNIPER_AIM = "Aim.changeStateSniperAim";
    public const string EVENT_CHANGE_STATE_GRENADE_AIM = "Aim.EventChangeStateGrenadeAim";
    public const string EVENT_CONSUMABLE_AIMING = "Aim.consumableAiming";

    public GameObject CrosshairSquare;
    public GameObject CrosshairCross;
    public GameObject Crosshair;
    public GameObject SniperScopeContainer;
    public Animator CrosshairAnimator;
    public Canvas Canvas;

    /// <summary>
    /// Images tinted red while a living unit is under aim; their scene state is captured in Awake
    /// and restored when the tint ends.
    /// </summary>
    [SerializeField] private Image[] _paintObjects;
    private Yarx.CompositeDisposable _subscription;
    private WeaponKinds _weaponKind;
    /// <summary>
    /// Parallel to _paintObjects: index i holds the original active flag and colour of
    /// _paintObjects[i].
    /// </summary>
    private PaintObjectOriginalData[] _paintObjectsOriginalData;
    private bool _zoomed;
    /// <summary>
    /// True hides the crosshair; UpdateReload sets it together with the animator's isReloading
    /// flag.
    /// </summary>
    private bool _reloaded;
    private bool _enemyUnderAim;
    /// <summary>
    /// Caches the current tint state so the paint loop in UpdateCrosshair runs only when the tint
    /// actually changes.
    /// </summary>
    private bool _painted;
    /// <summary>
    /// Only Launcher and PsiPower values hide the crosshair; any other type leaves it visible.
    /// </summary>
    private ConsumableType _consumbaleType;

    private Camera _gameCamera;
    /// <summary>
    /// Story id requested while scoped in with the crosshair shown; nothing is requested while this
    /// equals string.Empty.
    /// </summary>
    public string StartStoryWithSniperAim = string.Empty;

    private Camera GameCamera
    {
        // Looks up Camera.main on first access and reuses the cached camera afterwards.
        get { return _gameCamera ?? (_gameCamera = Camera.main); }
    }

    private GamePlay.BattleSettings _battleSettings;
    private GameObject _sniperScope;
    private bool _isSniperAiming;
    private bool _enable = true;

    void Awake()
    {
        // Captures the scene values before any tint is applied, so un-painting can restore them
        // exactly; UpdateCrosshair indexes this array, so it must exist first.
        _paintObjectsOriginalData = new PaintObjectOriginalData[_paintObjects.Length];
        for (var i = 0; i < _paintObjects.Length; i++)
        {
            var paintObject = _paintObjects[i];
            _paintObjectsOriginalData[i] = new PaintObjectOriginalData
            {
                IsEnabled = paintObject.gameObject.activeSelf,
                Color = paintObject.color
            };
        }
    }

    void OnEnable()
    {
        // A fresh container on every enable; OnDisable disposes it, so none of these handlers run
        // while the component is disabled.
        _subscription = new Yarx.CompositeDisposable();
        _subscription.Add(CommandsStreams.Main.Subscribe<float, WeaponKinds>("PlayerController.ZoomIn", OnZoomIn));
        _subscription.Add(CommandsStreams.Main.Subscribe("PlayerController.ZoomOut", OnZoomOut));
        _subscription.Add(CommandsStreams.Main.Subscribe("BattleManager.ContentLoaded", OnContentLoaded));
        _subscription.Add(CommandsStreams.Main.Subscribe<Network.WeaponChangeData>("Connector.weaponChange", OnWeaponChange));
        _subscription.Add(CommandsStreams.Main.Subscribe<Network.DeathData>("Connector.dead", OnDead));
        _subscription.Add(CommandsStreams.Main.Subscribe<Network.GameOverData>("Connector.gameOver", OnGameOver));
        _subscription.Add(
            CommandsStreams.Main.Subscribe<Network.CameraZoomTargetData>("lastBotData.lastBot", OnLastBot));
        _subscription.Add(CommandsStreams.Main.Subscribe<Network.RespawnData>("Connector.respawn", OnRespawn));
        _subscription.Add(CommandsStreams.Main.Subscribe<Network.ReloadData>("Connector.startReload", OnStartReload));
        _subscription.Add(CommandsStreams.Main.Subscribe<Network.ReloadedData>("Connector.stopReload", OnStopReload));
        _subscription.Add(CommandsStreams.Main.Subscribe<Network.ShootData>("Connector.shoot", OnShoot));
        _subscription.Add(CommandsStreams.Main.Subscribe<bool, ConsumableType>(EVENT_CONSUMABLE_AIMING, OnConsumableAiming));
        // Answers the query by invoking the caller's callback with the current flag; no reply
        // comes while disabled, because this subscription lives in _subscription.
        _subscription.Add(CommandsStreams.Main.Subscribe<System.Action<bool>>(EVENT_GET_IS_SNIPER_AIMING, callback => 
        {
            callback(_isSniperAiming);
        }));
    }

    /// <summary>
    /// Reads the flag through the EVENT_GET_IS_SNIPER_AIMING query answered in OnEnable.
    /// </summary>
    public static bool IsSniperAiming()
    {
        return Utils.GetFromStream<bool>(Aim.EVENT_GET_IS_SNIPER_AIMING);
    }

    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    /// <summary>
    /// Death events for other players are ignored, as is every death event when no player unit
    /// exists.
    /// </summary>
    void OnDead(Network.DeathData data)
    {
        var play = Unit.GetPlayerUnit();
        if (play != null && play.Id == data.PlayerId)
        {
            SetEnable(false);
        }
    }

    void OnGameOver(Network.GameOverData data)
    {
        SetEnable(false);
    }

    void OnLastBot(Network.CameraZoomTargetData data)
    {
        SetEnable(false);
    }

    /// <summary>
    /// Mirrors OnDead: only the local player's respawn re-enables the crosshair.
    /// </summary>
    void OnRespawn(Network.RespawnData data)
    {
        var play = Unit.GetPlayerUnit();
        if (play != null && play.Id == data.PlayerId)
        {
            SetEnable(true);
        }
    }

    /// <summary>
    /// The animator's isDead flag is the inverse of _enable, so disabling for game over or last bot
    /// also plays the dead state.
    /// </summary>
    void SetEnable(bool value)
    {
        _enable = value;
        CrosshairAnimator.SetBool("isDead", !value);
        UpdateCrosshair();
    }

    void OnStartReload(Network.ReloadData data)
    {
    }

    void OnStopReload(Network.ReloadedData data)
    {
        UpdateReload(false);
    }

    /// <summary>
    /// Fires for any shoot event typed as a sniper rifle; before the first scoped zoom _sniperScope
    /// is null, so nothing plays.
    /// </summary>
    void OnShoot(Network.ShootData data)
    {
        if (data.Type == WeaponKinds.sniper_rifle && _sniperScope != null)
            _sniperScope.GetComponent<Animator>().SetTrigger("Shoot");
    }

    void UpdateReload(bool value)
    {
        CrosshairAnimator.SetBool("isReloading", value);
        _reloaded = value;
        UpdateCrosshair();
    }

    /// <summary>
    /// Re-enables the crosshair only once a player unit exists; otherwise _enable keeps its current
    /// value.
    /// </summary>
    void OnContentLoaded()
    {
        if (Unit.GetPlayerUnit() != null)
        {
            _enable = true;
            UpdateCrosshair();
        }
    }

    /// <summary>
    /// The new type takes effect on the next UpdateCrosshair call, since none is made here.
    /// </summary>
    void OnConsumableAiming(bool isGrenadeAiming, ConsumableType type)
    {
        _consumbaleType = type;
    }

    /// <summary>
    /// The hit is processed a frame later in a coroutine rather than immediately.
    /// </summary>
    void OnTargetRayChanged(Ray ray, Quaternion quaternion, RaycastHit hit)
    {
        StartCoroutine(UpdateTargetState(hit));
    }

    /// <summary>
    /// With no collider hit, _point falls back to a spot straight ahead at far minus near clip
    /// distance, for example 1000 - 0.3 = 999.7 units. A hit on any collider whose parents hold a
    /// living Unit counts as under aim.
    /// </summary>
    IEnumerator UpdateTargetState(RaycastHit hit)
    {
        var camera = GameCamera;
        if (camera == null)
            yield break;

        // Resumes after the frame has rendered, so the camera transform used for the fallback
        // point reflects this frame.
        yield return new WaitForEndOfFrame();
        var enemyUnderAim = false;
        var distance = camera.farClipPlane - camera.nearClipPlane;
        var point = camera.transform.position + camera.transform.forward * distance;

        if (hit.collider != null)
        {
            point = hit.point;
            var collider = hit.collider;
            var unit = collider.GetComponentInParent<Unit>();
            enemyUnderAim = unit != null && unit.IsAlive;
        }

        _enemyUnderAim = enemyUnderAim;
        _point = point;

        UpdateCrosshair();
    }

    void OnWeaponChange(Network.WeaponChangeData data)
    {
        // Requires a player unit; WeaponIndex indexes its Weapons collection directly.
        UpdateCrosshair(Unit.GetPlayerUnit().Weapons[data.WeaponIndex]);
    }

    void OnZoomIn(float fov, WeaponKinds type)
    {
        UpdateZoom(true);
    }

    void OnZoomOut()
    {
        UpdateZoom(false);
    }

    void UpdateZoom(bool value)
    {
        _zoomed = value;
        UpdateCrosshair();
    }

    /// <summary>
    /// Passes null when there is no player unit, in which case only the tint is updated.
    /// </summary>
    private void UpdateCrosshair()
    {
        var unit = Unit.GetPlayerUnit();
        UpdateCrosshair(unit != null ? unit.CurrentWeapon : null);
    }
    
    class PaintObjectOriginalData
    {
        public bool IsEnabled;
        public Color Color;
    }

    void UpdateCrosshair(WeaponView weapon)
    {
        // The crosshair shows only when enabled, not reloading and not aiming a launcher or psi
        // power; the tint additionally needs a living unit under aim.
        var isGrenadeAiming = _consumbaleType == ConsumableType.Launcher || _consumbaleType == ConsumableType.PsiPower;
        var showCrosshair = _enable && !_reloaded && !isGrenadeAiming;
        var paintCrosshair = _enemyUnderAim && showCrosshair;

        if (_painted != paintCrosshair)
        {
            _painted = paintCrosshair;

            for (var i = 0; i < _paintObjects.Length; i++)
            {
                var paintObject = _paintObjects[i];
                var data = _paintObjectsOriginalData[i];
                paintObject.gameObject.SetActive(_painted || data.IsEnabled);
                // The tint keeps the original alpha, for example (1,1,1,0.5) becomes (1,0,0,0.5);
                // images inactive in the scene are shown while painted and hidden again
                // afterwards.
                paintObject.color = _painted ? new Color(1, 0, 0, data.Color.a) : data.Color;
            }
        }

        if (weapon != null)
        {
            var wantToShowSniperScope = weapon.Type == WeaponKinds.sniper_rifle && _zoomed;
            var isShotGun = weapon.Type == WeaponKinds.shot_gun;
            // Shotguns use the square crosshair and all other weapons the cross; both are hidden
            // while the sniper scope is wanted.
            CrosshairSquare.SetActive(isShotGun && showCrosshair && !wantToShowSniperScope);
            CrosshairCross.SetActive(!isShotGun && showCrosshair && !wantToShowSniperScope);
            // The crosshair width is the world offset tan(halfAngle) * distance converted to
            // canvas units. For example, a 2 degree scatter at 10 units gives 0.349 units to the
            // camera's right before GetAimSize projects it.
            var halfAngle = weapon.DynamicScatter.GetValue();
            var distance = Vector3.Distance(GameCamera.transform.position, _point);
            var size = Mathf.Tan(Mathf.Deg2Rad * halfAngle) * distance;
            var secondPoint = _point + GameCamera.transform.right * size;
            var pixelSize = GetAimSize(_point, secondPoint, Canvas, GameCamera);
            Crosshair.GetComponent<RectTransform>().sizeDelta = new Vector2(pixelSize, pixelSize);

            if (wantToShowSniperScope)
            {
                // The scope is created once, under SniperScopeContainer with local placement, and
                // later calls reuse that instance whatever weapon.Id is.
                _battleSettings = _battleSettings ?? GamePlay.BattleSettings.Get();
                _sniperScope = _sniperScope ??
                               (_sniperScope =
                                   Instantiate(_battleSettings.GetSniperScope(weapon.Id), SniperScopeContainer.transform,
                                       false));
            }

            // The interface-map refresh is sent only when the sniper-aiming state flips.
            var wasSniperAiming = _isSniperAiming;
            _isSniperAiming = wantToShowSniperScope && showCrosshair;
            if (wasSniperAiming != _isSniperAiming)
                CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");

            if (_sniperScope != null)
            {
                // This request is sent on every update while scoped in with the crosshair shown,
                // not only on the transition into scope.
                if (StartStoryWithSniperAim != string.Empty && wantToShowSniperScope && showCrosshair)
                {
                    UI.StoryController.Log($"Start story {StartStoryWithSniperAim} with sniper aim");
                    CommandsStreams.Main.OnNext<string>("StoryController.EventStoryStart", StartStoryWithSniperAim);
                }

                _sniperScope.SetActive(_isSniperAiming);
            }

            // Broadcast on every update that has a weapon, whether or not the state changed.
            CommandsStreams.Main.OnNext(Aim.EVENT_CHANGE_STATE_SNIPER_AIM, _isSniperAiming);
        }
    }

    /// <summary>
    /// Projects both world points to viewport space, scales them by the camera's pixel size divided
    /// by the canvas scale factor, and returns their 2D distance in canvas units. For example, a
    /// 1920x1080 camera at scale 2 gives a 960x540 area, so viewport x 0.5 and 0.52 at equal y are
    /// 19.2 units apart.
    /// </summary>
    public static float GetAimSize(Vector3 point, Vector3 bias, Canvas canvas, Camera gameCamera)
    {
        // Мир фиксированного размера экрана
        var mainPoint = gameCamera.WorldToViewportPoint(point);
        // Сдвиг точки в мире на размер прицела (3D мир)
        var pixelPoint = gameCamera.WorldToViewportPoint(bias);
        // Определение размеров pixel area (2D мир)
        var pixelWidth = gameCamera.pixelWidth / canvas.scaleFactor;
        var pixelHeight = gameCamera.pixelHeight / canvas.scaleFactor;
        // Viewport depth (z) is dropped; only screen-plane offset contributes to the size.
        var mainPixels = new Vector2(mainPoint.x * pixelWidth, mainPoint.y * pixelHeight);
        var biasPixels = new Vector2(pixelPoint.x * pixelWidth, pixelPoint.y * pixelHeight);
        return Vector2.Distance(mainPixels, biasPixels);
    }
}
