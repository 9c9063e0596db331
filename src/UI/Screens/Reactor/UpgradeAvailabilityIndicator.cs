/*
 * Sets a boolean on a LegacyAnimator to show whether a reactor or storage building's next upgrade
 * can be bought. Start requests the user info through the main command stream; when it arrives,
 * the matching building controller is chosen and building changes, user level changes and the
 * upgrade-viewed event all lead to UpdateAnimator. Each building change re-subscribes to the
 * learning state of the technology the next upgrade requires. UpdateAnimator does nothing until
 * both the animator and the controller exist, so the OnEnable call before Start has no effect the
 * first time.
 */
using System;
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using Network;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using JetBrains.Annotations;

namespace UI.Screens.Reactor
{
  public class UpgradeAvailabilityIndicator : MonoBehaviour
  {
    /// <summary>
    /// Event name that can be published on the main stream to make the indicator re-check
    /// availability.
    /// </summary>
    public const string EVENT_UPGRADE_VIEWED = "UpgradeAvailabilityIndicator.EventUpgradeViewed";

    public enum BuildingType
    {
      Reactor,
      Storage,
      Collider
    }

    [SerializeField]
    [UsedImplicitly]
    BuildingType _buildingType;

    [SerializeField]
    string _availableAnimatorKey;

    LegacyAnimator _animator;
    CompositeDisposable _subscriptions;

    IBuildingController _buildingController;
    IDisposable _requiredTechnologyStateChanged;


    void Start()
    {
      _animator = GetComponent<LegacyAnimator>();
      CommandsStreams.Main.OnNext<Action<UserInfo>>("AuthServerBehaviour.getUserInfo", OnGetUserInfo);
    }

    void OnEnable()
    {
      UpdateAnimator();
    }

    void OnDestroy()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }

    void OnGetUserInfo(UserInfo userInfo)
    {
      switch (_buildingType)
      {
        case BuildingType.Reactor:
          _buildingController = userInfo.Buildings.ReactorController;
          break;
        case BuildingType.Storage:
          _buildingController = userInfo.Buildings.WarehouseController;
          break;
        // Collider has no case here and falls into this throw.
        default:
          throw new ArgumentOutOfRangeException();
      }
      _subscriptions = new CompositeDisposable
      {
        _buildingController.CurrentBuilding.Subscribe(OnUpgrade),
        userInfo.Level.Subscribe(OnChangeUserLevel),
        CommandsStreams.Main.Subscribe(EVENT_UPGRADE_VIEWED, OnEventUpgradeViewed),
      };
    }

    void OnEventUpgradeViewed()
    {
      UpdateAnimator();
    }

    void OnTechnologyLearned(Technology.LearningStateE newState)
    {
      UpdateAnimator();
    }

    void OnChangeUserLevel(int newLevel)
    {
      UpdateAnimator();
    }

    void OnUpgrade(Building newBuilding)
    {
      // A null building is ignored and the previous technology subscription stays in place.
      if (newBuilding == null)
      {
        return;
      }

      // The required technology depends on the building level, so the previous requirement's
      // subscription is replaced.
      Utils.DisposeAndSetNull(ref _requiredTechnologyStateChanged);
      var requiredTechnology = _buildingController.GetRequiredTechnology();
      if (requiredTechnology != null)
      {
        _requiredTechnologyStateChanged = requiredTechnology.LearningState.Subscribe(OnTechnologyLearned);
      }

      UpdateAnimator();
    }

    void UpdateAnimator()
    {
      if (_buildingController == null || _animator == null)
      {
        return;
      }

      // The result of CanBuyNext(false) becomes the parameter named by _availableAnimatorKey.
      _animator.SetBool(_availableAnimatorKey, _buildingController.CanBuyNext(false));
    }
  }
}
