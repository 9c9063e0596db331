/*
 * Fills a row of weapon experience labels and a total experience text from ExperienceData.
 * Initialize hides every label and resets the write index. It then fills labels in dictionary
 * order for positive gains only, and finally sets the total text. hasAnyExp records whether any
 * positive value was seen, for subclasses to read after Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ServerData;
using ServerSide;
using UI.Screens.NewLeague;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common;
using GamePlay;
using Object = UnityEngine.Object;

namespace UI.Screens.MissionRewards {
  [Serializable]
  public class ExperienceBar {
    [SerializeField]
    public Text               _experience;

    [SerializeField]
    public WeaponExperience[] _weaponExerienceElements;

    [SerializeField]
    private WeaponIcons _weaponIcons;

    private int _nextWeaponExperienceIndex;

    /// <summary>
    /// Nothing here sets it back to false, so once set it stays true across repeated Initialize
    /// calls.
    /// </summary>
    protected bool hasAnyExp;

    public virtual void Initialize(ExperienceData experienceData) {
      DisableAllWeaponLabels();
      FillWeaponExpRow(experienceData.WeaponExperience);
      FillExperienceView(experienceData.UserExperience);
    }

    private void DisableAllWeaponLabels() {
      _nextWeaponExperienceIndex = 0;
      foreach (var weaponExperience in _weaponExerienceElements) {
        weaponExperience.Root.SetActive(false);
      }
    }

    private void FillWeaponExpRow(Dictionary<ServerSide.UserInfoComponents.WeaponInfo, int> weaponExpValues) {
      foreach (var weaponExpValue in weaponExpValues) {
        if (weaponExpValue.Value <= 0) {
          continue;
        }
        hasAnyExp = true;
        AddWeaponExpContainerItem(weaponExpValue.Value, weaponExpValue.Key);
      }
    }

    private void FillExperienceView(int experience) {
      if (_experience != null) {
        // A total of zero or less hides the text.
        _experience.gameObject.SetActive(experience > 0);
        _experience.text = experience.ToString();
      }
      if (experience > 0) {
        hasAnyExp = true;
      }
    }

    private void AddWeaponExpContainerItem(int value, ServerSide.UserInfoComponents.WeaponInfo weaponInfo) {
      if (weaponInfo == null) {
        return;
      }

      AdminInfo.WeaponExpMoneyCodes weaponKind = AdminInfo.GetWeaponExpMoneyCode(weaponInfo.ItemWeapon.Kind.Type);
      var expShouldBeShown = _weaponIcons.WeaponExpIcons.FirstOrDefault(item => item.Type == weaponKind);
      // A weapon is skipped without using a slot when no icon matches its kind; once all label
      // slots are filled, further weapons are dropped.
      if (expShouldBeShown == null || _weaponExerienceElements.Length <= _nextWeaponExperienceIndex) {
        return;
      }

      var weaponExperience = _weaponExerienceElements[_nextWeaponExperienceIndex];
      weaponExperience.Root.SetActive(true);
      weaponExperience.Experience.text = string.Format("{0}",value);
      weaponExperience.Icon.sprite = expShouldBeShown.Icon;

      var animator = weaponExperience.Root.GetComponent<Animator>();
      if (animator != null) {
        var weaponExpCap = weaponInfo.GetMaxRemainExperienceToEarnBonus();

        // A remaining cap of zero or less marks the label as maxed and replaces the number with a
        // localized phrase.
        animator.SetBool("isMaxed", weaponExpCap <= 0);
        if (weaponExpCap <= 0) {
          weaponExperience.Experience.text = Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(Storage.GetStorage(), "ExpRewardMax");
        }
      }
      _nextWeaponExperienceIndex++;
    }
  }
}
