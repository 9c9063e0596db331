/*
 * Shows one weapon's sprite and forwards clicks to the callback given in Init. Init must run
 * before OnClick, and it also sets the Info that the toggle reads as its active weapon.
 */
using System;
using ServerData;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare {
public class FightPrepareWeaponSlot : MonoBehaviour {

    #region Fields

    [SerializeField]
    private Image _image;

    private Action _onClick;
    #endregion
    
    #region Implementation

    public WeaponInfo Info { get; private set; }

    public void OnClick() {
        _onClick.SafeInvoke();
    }

    public void Init(WeaponInfo info, Action onClick) {
        Info = info;
        _onClick = onClick;
        _image.sprite = Info.Item.LoadSprite();
    }
    #endregion
}
}
