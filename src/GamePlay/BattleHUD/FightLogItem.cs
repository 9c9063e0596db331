/*
 * Fills one kill-feed entry. Init sets animator flags for ally death, missing killer and headshot,
 * picks an icon from the hit data, and writes the victim and killer names. Each icon and name is
 * written twice, to a front element and a back element, so the two layers match.
 */
using System;
using System.Linq;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlay.BattleHUD
{
  public class FightLogItem : MonoBehaviour
  {
    [SerializeField]
    private WeaponIcons _icons;
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private Image _iconBack;
    [SerializeField]
    private Text _killerName;
    [SerializeField]
    private Text _killerNameBack;
    [SerializeField]
    private Text _victimName;
    [SerializeField]
    private Text _victimNameBack;

    private Animator _animator;
    private float _timer;
    private FightLog _root;

    public void Init(Network.HpData data, Network.AcceptData.Player target, bool targetInMyGroup, Network.AcceptData.Player owner = null)
    {
      // A null owner turns on the NoKiller state and leaves the killer name empty.
      var noKiller = owner == null;

      _animator = GetComponent<Animator>();
      _animator.SetBool("AllyDied", targetInMyGroup);
      _animator.SetBool("NoKiller", noKiller);
      _animator.SetBool("Headshot", data.HeadShot);
      _icon.sprite = GetIconSpriteByHpData(data);
      _iconBack.sprite = _icon.sprite;
      SetVictimName(Unit.GetUnit(target.Id).Name);
      var killerName = noKiller ? string.Empty : Unit.GetUnit(owner.Id).Name;
      SetKillerName(killerName);
    }

    /// <summary>
    /// Grenades are checked first, then PsiPower or a WeaponId of -1 by damage code, and otherwise
    /// the weapon type from storage. Any branch without a matching entry falls through to a null
    /// sprite.
    /// </summary>
    private Sprite GetIconSpriteByHpData(Network.HpData data)
    {
      if (data.DamageInfo.GrenadeType != GamePlay.Grenade.TypeE.None)
      {
        var iconItem = _icons.FightLogGrenadeIcons.FirstOrDefault(item => item.Type == data.DamageInfo.GrenadeType);
        if (iconItem != null)
        {
          return iconItem.Icon;
        }
      }
      else if (data.DamageInfo.Code == Network.DamageTypeCode.PsiPower || data.WeaponId == -1)
      {
        var icon = _icons.FightLogIcons.FirstOrDefault(item => item.Type == data.DamageInfo.Code);
        if (icon != null)
        {
          return icon.Icon;
        }
      }
      else
      {
        var storage = ServerData.Storage.GetStorage();
        var type = storage.GetWeaponType(data.WeaponId);
        var item = _icons.Icons.FirstOrDefault(i => i.Type == type);
        if (item != null)
        {
          // Weapon entries supply their Fill sprite, not an Icon field.
          return item.Fill;
        }
      }
      return null;
    }

    public void SetKillerName(string killerName)
    {
      _killerName.text = killerName;
      _killerNameBack.text = killerName;
    }

    public void SetVictimName(string victimName)
    {
      _victimName.text = victimName;
      _victimNameBack.text = victimName;
    }
  }
}
