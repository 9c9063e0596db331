/*
 * Plays an upgrade effect when the watched companion's "LEVEL" skill level rises. It watches the
 * user's current companion on enable and switches to whichever companion is broadcast through
 * EVENT_SELECTED. Disabling drops both subscriptions and clears any effects.
 */
using System;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.CompanionsProfile
{
	public class CompanionUpgradeEffectController : MonoBehaviour
	{
		[SerializeField] private ContainerManager _effectContainer;

		private IDisposable _companionSubscription;
		private IDisposable _companionUpgradeSubscription;

		private void OnEnable()
		{
			this._companionSubscription = CommandsStreams.Main.Subscribe<CompanionInfo>(CompanionItemInList.EVENT_SELECTED, this.OnCompanionSelected);
			// Seeds the watch with the user's companion so upgrades show even before any selection
			// event arrives; a null companion leaves nothing watched.
			OnCompanionSelected(UserInfo.GetUserInfo().Companion);
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref this._companionSubscription);
			Utils.DisposeAndSetNull(ref this._companionUpgradeSubscription);
			this._effectContainer.Clear();
		}

		private void OnCompanionSelected(CompanionInfo companionInfo)
		{
			// The old upgrade subscription is always released first, so only one companion is
			// watched at a time.
			Utils.DisposeAndSetNull(ref this._companionUpgradeSubscription);
			if (companionInfo != null)
			{
				this._companionUpgradeSubscription = companionInfo.SkillsUpgradesData
					.Subscribe(this.OnCompanionUpgraded);
			}
		}

		private void OnCompanionUpgraded(SkillsUpgradesData newSkillsData, SkillsUpgradesData oldSkillsData)
		{
			// Only a higher "LEVEL" value adds an effect: going from 2 to 3 plays it, while
			// changes to other skills with the same LEVEL do not.
			if (newSkillsData.GetSkillLevel("LEVEL") > oldSkillsData.GetSkillLevel("LEVEL"))
			{
				this._effectContainer.AddPrefabItem();
			}
		}
	}
}
