/*
 * Sets an animator bool to show whether any psi capsule is ready to upgrade. It rechecks on enable
 * and whenever "PsiCapsuleUnitScreen.EventUpdateContext" is published on CommandsStreams.Main
 * while it is enabled.
 */
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using UI.Screens.PsiCapsule;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.WeaponUpgrade
{
  [RequireComponent(typeof(LegacyAnimator))]
  public class PsiCapsuleUpgradeIndicator : MonoBehaviour
  {
    private LegacyAnimator _animator;
    private CompositeDisposable _subscriptions;

    /// <summary>
    /// Name of the animator bool, editable in the inspector.
    /// </summary>
    [SerializeField] private string _newStateAnimatorKey = "isNew";

    private void Awake()
    {
      _animator = GetComponent<LegacyAnimator>();
    }

    private void OnEnable()
    {
      _subscriptions = new CompositeDisposable
      {
       CommandsStreams.Main.Subscribe<object>("PsiCapsuleUnitScreen.EventUpdateContext", UpdateNewIndicatorState)
      };
      
      // Checks once right away, so the indicator is correct before any event arrives.
      UpdateNewIndicatorState();
    }

    private void OnDisable()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void UpdateNewIndicatorState(object context)
    {
      UpdateNewIndicatorState();
    }

    private void UpdateNewIndicatorState()
    {
      _animator.SetBool(_newStateAnimatorKey, PsiCapsuleHelper.HasReadyToUpgradePsiCapsule());
    }
  }
}
