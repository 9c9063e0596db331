/*
 * Hides the whole experience root when neither weapon nor total experience was positive.
 */
using System;
using UnityEngine;

namespace UI.Screens.MissionRewards {
  [Serializable]
  public class ExperienceBarEnemyBase : ExperienceBar {
    [SerializeField]
    public GameObject _experienceRoot;

    public override void Initialize(ExperienceData experienceData) {
      base.Initialize(experienceData);
      if (!hasAnyExp) {
        _experienceRoot.SetActive(false);
      }
    }
  }
}
