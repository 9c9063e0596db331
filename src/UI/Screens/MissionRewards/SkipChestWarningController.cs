/*
 * Decides whether to warn the player before they leave a reward screen with an unopened chest, and
 * opens the warning popup. The constructor listens for reward-item selections for as long as the
 * holder component lives. Init must then be called for each screen to reset the per-screen flag
 * and to read how many warnings have been shown. That count is saved in the user's key-value
 * store, so once it reaches the configured maximum, later Init calls turn warnings off.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Assets.Scripts.ServerSide.Commands;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx.Extentions;

using Utils = Assets.Scripts.Common.Utils;


namespace UI.Screens.MissionRewards
{
	public class SkipChestWarningController
	{
		private const string CHEST_WARNINGS_KEY = "ChestWarnings";

		private bool _chestOpened;
		private bool _hasChest;
		private bool _warningShown;
		private bool _isWarningsEnabled;
		private int _shownWarningsCount;

		public SkipChestWarningController(Component holder)
		{
			CommandsStreams.Main
				.Subscribe<RewardItemBase>("RewardItemBase.eventSelect", OnClickReward)
				.WhileAlive(holder);
		}

		public void Init(ServerData.Chests chest)
		{
			_hasChest = chest != null;
			// A missing key counts as zero warnings shown.
			_shownWarningsCount = UserInfo.GetUserInfo().KeyValue.GetValueAlways(CHEST_WARNINGS_KEY, "0").ToInt();
			int maxWarningCount = Storage.GetStorage().Settings.MaxWarningCount;
			_isWarningsEnabled = _shownWarningsCount < maxWarningCount;
			_warningShown = false;
		}

		private void OnClickReward(RewardItemBase rewardItemBase)
		{
			if (rewardItemBase is TerrorChestRewardItem)
			{
				_chestOpened = true;
			}
		}

		public bool ShouldShowPopup()
		{
			// All four must hold: warnings are still allowed, a chest is present, the chest item
			// has not been clicked and no warning has been shown on this screen yet.
			return _isWarningsEnabled && _hasChest && !_chestOpened && !_warningShown;
		}

		public void ShowWarning(ServerData.Chests chest, Action callback)
		{
			_shownWarningsCount++;
			// The count is saved before the popup opens, so the warning counts toward the limit
			// even if the popup is dismissed.
			SetValueCommand.Exec(CHEST_WARNINGS_KEY, _shownWarningsCount.ToString());
			object context = Utils.WrapToContext(chest, callback);
			UIManager.OpenScreen(ScreenType.SkipChestWarningPopup, context);
			_warningShown = true;
		}
	}
}
