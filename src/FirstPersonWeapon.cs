/*
 * Keeps one first-person model per weapon kind. It hides every model on Start, then lets callers
 * show or hide the model for a kind and get that kind's fire bone.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using Yarx;
using Network.Client;
using UnityEngine;
using UnityEngine.Assertions;


public class FirstPersonWeapon : MonoBehaviour
{
    [Serializable]
    public class WeaponEntry
    {
        public GameObject Root;
        public Transform FireBone;
        public WeaponKinds Type;
    }

    CompositeDisposable _subscription;

    public WeaponEntry[] Entries;

    /// <summary>
    /// Every model starts hidden, so the model in use appears only after a SetVisibility(true,
    /// kind) call.
    /// </summary>
    void Start()
    {
        _subscription = new CompositeDisposable();
        foreach (var entry in Entries)
            entry.Root.SetActive(false);
    }

    void OnDestroy()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    public void SetVisibility(bool isVisible, WeaponKinds weaponType)
    {
        var entry = GetCurrentEntry(weaponType);
        if (entry != null)
            entry.Root.SetActive(isVisible);
    }

    /// <summary>
    /// Linear search where the first entry of a matching kind wins. An unlisted kind yields null,
    /// which the callers turn into a no-op or a null bone.
    /// </summary>
    private WeaponEntry GetCurrentEntry(WeaponKinds weaponType)
    {
        return Entries.FirstOrDefault(entry => entry.Type == weaponType);
    }

    public Transform GetFireBone(WeaponKinds weaponType)
    {
        var entry = GetCurrentEntry(weaponType);
        return entry != null ? entry.FireBone : null;
    }
}
