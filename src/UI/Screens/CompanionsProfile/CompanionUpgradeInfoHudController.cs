/*
 * Drives a HUD animator that signals the research state of the user's current companion. On enable
 * it subscribes to the user's companion id, maps each id to the matching entry in the user's
 * companion list, and hands that entry to OnCompanionChanged. OnCompanionChanged picks one of
 * three animator states. In the upgrade state it also opens a second subscription that tracks
 * whether the user holds every resource in the upgrade price. That second subscription is replaced
 * on each companion change and released on disable, together with the first.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.Serialization;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI.Screens.CompanionsProfile
{
	public sealed class CompanionUpgradeInfoHudController : MonoBehaviour
	{
		[SerializeField]
		private ResourcePriceItemsController _resourcePriceItemsController;

		private const string ANIMATOR_STATE_PARAMETER_NAME = "ResearchState";

		private const string ANIMATOR_HAS_RESOURCES_PARAMETER_NAME = "haveRes";

		private LegacyAnimator _animator;

		private UserInfo _userInfo;

		private CompositeDisposable _subscriptions;

		private IDisposable _resourcesSubscription;

		private void OnEnable()
		{
			_animator = GetComponent<LegacyAnimator>();
			_userInfo = UserInfo.GetUserInfo();
			// Find returns null when no companion has the id, and OnCompanionChanged accepts null:
			// it then sets state 0 unless some companion is unvisited.
			_subscriptions = new CompositeDisposable
			{
				_userInfo.CompanionId.Select((int cId) => _userInfo.Companions.Find((CompanionInfo c) => c.Id == cId)).Subscribe(OnCompanionChanged)
			};
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
			ClearResourcesSubscription();
		}

		private bool HasNewCompanion()
		{
			return UserInfo.GetUserInfo().Companions.Any((CompanionInfo companion) => !companion.Item.IsVisited());
		}

		private void OnCompanionChanged(CompanionInfo currentCompanion)
		{
			// Drops the previous companion's resource stream first, so an old price never keeps
			// setting haveRes after the companion changes.
			ClearResourcesSubscription();
			// States take precedence in this order: any unvisited companion gives 2 even when the
			// current one could be upgraded; a current companion that is not fully upgraded gives
			// 1; anything else gives 0.
			if (HasNewCompanion())
			{
				_animator.SetInteger("ResearchState", 2);
			}
			else if (currentCompanion != null && !currentCompanion.IsFullyUpgraded())
			{
				_animator.SetInteger("ResearchState", 1);
				IUnityObservable<bool> unityObservable = ResourcePriceItemsController.HasAllResources(UserInfo.GetUserInfo(), currentCompanion.UpgradePrice);
				_resourcesSubscription = unityObservable.Subscribe(OnHasAllResourcesChanged);
				// The same observable feeds both the haveRes flag and the price list, so both
				// follow one resource check.
				_resourcePriceItemsController.Initialize(currentCompanion.UpgradePrice, unityObservable);
			}
			else
			{
				_animator.SetInteger("ResearchState", 0);
			}
		}

		private void OnHasAllResourcesChanged(bool hasAllResources)
		{
			_animator.SetBool("haveRes", hasAllResources);
		}

		private void ClearResourcesSubscription()
		{
			Utils.DisposeAndSetNull(ref _resourcesSubscription);
		}
	}
}
