/*
 * Fills a virtual list with the user's weapons of one kind. For each row, it passes on whether
 * that weapon is the recommended best of the kind and which weapon was last selected for the kind.
 * Initialize must set the kind before the component is enabled, because OnEnable filters weapons
 * by it and builds the adapter only then. While the list is enabled, a selected weapon icon of the
 * same kind has its id pushed into the user's last-selected stream for that kind.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Tools;
using UI.Screens.FightPrepare;
using UI.Screens.PlayerProfile.Weapons;
using UIExtension.Controllers;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

[DisallowMultipleComponent]
public class FightPrepareWeaponList : VirtualList {

    #region Constants and Fields

    [SerializeField]
    private int _slot;
    private CompositeDisposable _subscriptions;
    private ILocalGame _localGame;
    private List<WeaponInfo> _recommendations;
    private WeaponKinds _weaponKinds;

    #endregion

    public void Initialize(WeaponKinds weaponKind) {
        _weaponKinds = weaponKind;
    }

    #region Unity lifecycle

    private void OnEnable() {
        _subscriptions = new CompositeDisposable();
        _subscriptions
            .Add(CommandsStreams.Main.Subscribe<WeaponInfo>("WeaponIcon.EventSelectWeapon", OnSelectWeapon));

        var info = AuthServer.Get().UserInfo.CurrentValue;
        var adapterData = new List<WeaponAdapter.WeaponData>();
        // Only weapons whose kind matches _weaponKinds get a row; if the user owns none, the
        // adapter is built empty.
        foreach (var weapon in info.AllWeapons.Where(weapon => weapon.ItemWeapon.Kind.Type == _weaponKinds)) {
            adapterData.Add(new WeaponAdapter.WeaponData(weapon));
        }
        SetAdapter(new WeaponAdapter(adapterData));
        SetPosition(0);
    }

    protected override void OnDisable() {
        base.OnDisable();
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    /// <summary>
    /// The select event reaches every subscriber on the main stream, so selections of a different
    /// kind are dropped here.
    /// </summary>
    private void OnSelectWeapon(WeaponInfo info) {
        if (info.ItemWeapon.Kind.Type != _weaponKinds)
            return;

        var userInfo = UserInfo.GetUserInfo();
        userInfo.LastSelectedWeapons.GetLastWeapon(info.ItemWeapon.Kind.Type).OnNext(info.Item.Id);
    }

    #endregion
    
    #region Overrides of VirtualList

    protected override void UpdateItem(GameObject go, object data) {
        var view = go.GetComponent<WeaponIcon>();
        var weaponData = data as WeaponAdapter.WeaponData;
        var bestWeapon = WeaponRecommendation.GetBestWeapon(_weaponKinds);
        // Recommendation is decided by item id. With several copies sharing the best id, each one
        // is marked.
        var isRecommended = weaponData.Info.Item.Id == bestWeapon.Id;

        var info = UserInfo.GetUserInfo();
        var selectedWeaponId = info.LastSelectedWeapons.GetLastWeapon(_weaponKinds).CurrentValue;
        
        // Find yields null when no owned weapon has the stored id, and that null is passed to the
        // view unchanged.
        var selectedWeaponInfo = info.AllWeapons.Find(weapon => weapon.Item.Id == selectedWeaponId);
        
        view.UpdateView(weaponData, selectedWeaponInfo, isRecommended);
    }
    
    protected override void RepaintItem(GameObject item, float value) {
        // The list's value is used directly as the row's opacity, e.g. 0.5 draws it half
        // transparent.
        item.GetComponent<CanvasGroup>().alpha = value;
    }

    #endregion

}
