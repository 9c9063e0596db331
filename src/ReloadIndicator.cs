/*
 * Shows the reload bar for the selected one of two weapon slots. Reload start, weapon change and
 * ammo change events set per-slot countdowns. Update counts down both slots each frame, and only
 * the selected slot drives the bar and the object's visibility. Sniper aiming hides the bar image
 * while a reload runs.
 */
using ServerSide.Time;

using UnityEngine;
using UnityEngine.UI;

using Network;

using Yarx;

// Объект перезарядки.
public class ReloadIndicator : MonoBehaviour
{
    public Image ReloadBar;
    public Text Label;

    [SerializeField]
    private int _weaponIndex;
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// Indexed by weapon slot 0 or 1; a timer above zero means a reload is running, and -1 marks a
    /// reload ended by an ammo update.
    /// </summary>
    private float[] _reloadDurations = new float[2];
    private float[] _timers = new float[2];
    private bool _sniperAiming;
    public float FadeOutDuration = 0.5f;

    public enum ReloadResult
    {
        None,
        Fail,
        Fast,
        Buff,
    }
    void Start()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ReloadData>("Connector.startReload", OnStartReload));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<WeaponChangeData>("Connector.weaponChange", OnWeaponChange));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<AmmoCountData>("Connector.ammoCountChanged", OnAmmoCountChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>("Aim.changeStateSniperAim", OnChangeSniperAim));
        Label.gameObject.SetActive(false);
    }

    void OnChangeSniperAim(bool aiming)
    {
        _sniperAiming = aiming;
    }

    void OnDestroy()
    {
        if (_subscriptions != null)
        {
            _subscriptions.Dispose();
            _subscriptions = null;
        }
    }

    private void OnStartReload(ReloadData data)
    {
        _timers[data.WeaponIndex] = data.Time;
        _reloadDurations[data.WeaponIndex] = data.ReloadTime;
        if(_weaponIndex == data.WeaponIndex)
        {
            gameObject.SetActive(true);
            UpdateIndicator(data.Time / data.ReloadTime);
        }
    }

    private void OnWeaponChange(WeaponChangeData data)
    {
        _weaponIndex = data.WeaponIndex;
        bool hasTimer = _timers[_weaponIndex] > 0;
        // Stays active while the other slot still reloads, because Update only runs on an active
        // object, but the bar image is shown only for the selected slot.
        gameObject.SetActive(hasTimer || _timers[1 - _weaponIndex] > 0);
        ReloadBar.enabled = hasTimer;
        if(hasTimer)
        {
            UpdateIndicator(_timers[_weaponIndex] / _reloadDurations[_weaponIndex]);
        }
    }

    private void OnAmmoCountChanged(AmmoCountData data)
    {
        _timers[data.WeaponIndex] = -1;
        if(data.WeaponIndex == _weaponIndex)
        {
            gameObject.SetActive(false);
        }
    }

    void Update()
    {
        for(int i = 0; i < 2; i++)
        {
            if(_timers[i] <= 0)
            {
                continue;
            }
            _timers[i] -= GameTime.DeltaTime;
            if(_weaponIndex == i)
            {
                // When the countdown crosses zero it is pinned to 0 so later frames skip it, and
                // the indicator is hidden.
                if(_timers[i] < 0)
                {
                    _timers[i] = 0;
                    gameObject.SetActive(false);
                }
                else
                {
                    ReloadBar.enabled = !_sniperAiming;
                }
                UpdateIndicator(_timers[i] / _reloadDurations[i]);
            }
        }
    }

    private void UpdateIndicator(float value)
    {
        // Converts the remaining fraction to a filled fraction: 1.5 s left of a 2 s reload gives
        // 0.75, so the bar is 25% full.
        ReloadBar.fillAmount = 1f - Mathf.Clamp01(value);
    }
}
