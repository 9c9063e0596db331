/*
 * Drives the Animator's integer "State" to show whether a building's next level can be bought: max
 * level, blocked by an unlearned technology, short of money, or unlocked. UpdateAnimator records
 * the controller, drops the old tech-state subscription and money observer, then picks one state.
 * The Technologies subscription opened in OnEnable and the per-technology state subscription both
 * re-run UpdateAnimator with the controller from the last explicit call. OnDisable disposes all
 * three subscriptions.
 */
using System;
using JetBrains.Annotations;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Subjects;

namespace UI.Screens.Reactor
{
  public class TechDependentScreenAnimator : MonoBehaviour
  {
    /// <summary>
    /// Name of the Animator parameter; its value is an AnimatorState member cast to int.
    /// </summary>
    const string ANIMATOR_STATE_KEY = "State";

    [SerializeField]
    Text _requiredTechLabel;

    IDisposable _technologiesSubscription;
    IDisposable _techStateSubscription;
    IBuildingController _buildingController;
    Animator _animator;
    UserMoneyObserver _moneyObserver;

    /// <summary>
    /// Looks up the Animator on this GameObject on first use and caches it.
    /// </summary>
    Animator Animator {
      get {
        if (_animator == null) {
          _animator = GetComponent<Animator>();
        }
        return _animator;
      }
    }

    void OnEnable()
    {
      _technologiesSubscription = UserInfo.GetUserInfo().Technologies.Subscribe(OnTechnologiesChanged);
    }


    void OnDisable()
    {
      Utils.DisposeAndSetNull(ref _technologiesSubscription);
      Utils.DisposeAndSetNull(ref _techStateSubscription);
      Utils.DisposeAndSetNull(ref _moneyObserver);
    }

    public void UpdateAnimator(IBuildingController buildingController)
    {
      _buildingController = buildingController;
      // Old subscriptions go first so a previous building's technology or price cannot keep
      // writing State after the controller changes.
      Utils.DisposeAndSetNull(ref _techStateSubscription);
      Utils.DisposeAndSetNull(ref _moneyObserver);
      if (_buildingController.IsMaxLevel())
      {
        Animator.SetInteger(ANIMATOR_STATE_KEY, (int)AnimatorState.Max);
        return;
      }

      var userInfo = UserInfo.GetUserInfo();
      var storage = Storage.GetStorage();
      var currentLevel = _buildingController.GetCurrentLevel();
      // The checks concern the next level: at level 3, the technology and price of level 4 decide
      // the state.
      var upgradedBuilding = _buildingController.GetBuilding(currentLevel + 1);
      if (upgradedBuilding.TechnologyId != null && !userInfo.IsTechnologyLearned(upgradedBuilding.TechnologyId.Id))
      {
        var technology = userInfo.Technologies.Find(tech => tech.Id == upgradedBuilding.TechnologyId.Id);
        // If the technology is not in the user's list, no subscription is made and State stays
        // TechError until a list change re-runs this.
        if (technology != null)
        {
          _techStateSubscription = technology.State.Subscribe(OnRequiredTechStateChanged);
        }

        Animator.SetInteger(ANIMATOR_STATE_KEY, (int)AnimatorState.TechError);
        _requiredTechLabel.text = Utils.F(storage.GetPhrase("StorageReqTechtext"), upgradedBuilding.TechnologyId.Title);
        return;
      }

      var price = _buildingController.GetPrice(currentLevel + 1);
      Utils.DisposeAndSetNull(ref _moneyObserver);
      // The callback maps enough money to Unlocked and too little to MoneyError.
      _moneyObserver = new UserMoneyObserver(price, isEnoughMoney =>
        {
          Animator.SetInteger(ANIMATOR_STATE_KEY, isEnoughMoney ? (int)AnimatorState.Unlocked : (int)AnimatorState.MoneyError);
        });
      _moneyObserver.Update();
    }

    void OnTechnologiesChanged(ReactiveListCommand listCommand, UserInfo.Technology[] technologies)
    {
      // Every list command except NewList triggers a full re-evaluation.
      if (listCommand != ReactiveListCommand.NewList)
      {
        UpdateAnimator(_buildingController);
      }
    }

    void OnRequiredTechStateChanged(UserInfo.Technology.StateE techState)
    {
      // Only the change to Learned matters; re-evaluation then moves on to the money check or Max.
      if (techState == UserInfo.Technology.StateE.Learned)
      {
        UpdateAnimator(_buildingController);
      }
    }
  }
}
