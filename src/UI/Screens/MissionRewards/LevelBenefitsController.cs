/*
 * Sets the animator flag for new technologies. From an animation event, it publishes
 * SHOW_NEXT_TECHNOLOGY on the main stream with itself as the payload.
 */
using System;
using Common;
using UnityEngine;
using Yarx;

namespace UI.Screens.MissionRewards {
  public class LevelBenefitsController : MonoBehaviour {
    public const string SHOW_NEXT_TECHNOLOGY = "LevelBenefitsController.showNextTechnology";
    private const string ANIMATOR_NEW_TECHNOLOGIES_BOOL = "isNewTech";

    private Animator _animator;

    private void Awake() {
      _animator = GetComponent<Animator>();
    }

    public void Activate() {
      _animator.SetBool(ANIMATOR_NEW_TECHNOLOGIES_BOOL, true);
    }

    /// <summary>
    /// The parameter is ignored, so every call publishes the same event.
    /// </summary>
    public void EventHandler(string mecanimParameter) {
      CommandsStreams.Main.OnNext(SHOW_NEXT_TECHNOLOGY, this);
    }
  }
}
