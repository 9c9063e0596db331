/*
 * Sets an ammo bar's fill to ammo over capacity, capped at 1, so 12 of 30 gives 0.4; grenades are
 * ignored.
 */
using ServerSide.Time;

using UnityEngine;
using UnityEngine.UI;

using ServerData;

using Yarx;

// Отображение боезапаса оружия.
public class WeaponAmmoFill : MonoBehaviour
{
    public Image AmmoBarImage;
    public bool IsPrimary;

    private CompositeDisposable _subscriptions;

    void Start()
    {
        _subscriptions = new CompositeDisposable();
    }

    void OnDestroy()
    {
        _subscriptions.Dispose();
    }

    void OnAmmoCountChanged(WeaponKinds weaponType, int ammo, int capacity)
    {
        if (weaponType == WeaponKinds.Grenade) return;
        var fillAmount = (float)ammo / capacity;
        AmmoBarImage.fillAmount = Mathf.Min(fillAmount, 1f);
    }
}
