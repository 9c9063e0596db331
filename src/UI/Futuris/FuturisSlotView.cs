/*
 * Futuris hint button built on BaseHintView: it stays Hidden until the base scene loads and Init
 * runs, shows when Futuris becomes available, compacts on screen changes and on minimize, and
 * mirrors progress as a percentage. CanBeDisplayed reads availability, so the base setter hides
 * the view whenever Futuris is unavailable.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;

namespace UI.Futuris
{
	public class FuturisSlotView : BaseHintView
	{
		[SerializeField]
		private Text _text;

		private UserInfo _userInfo;

		/// <summary>
		/// Returns a new list on each read; FuturisScreen is the screen whose closing compacts this
		/// view.
		/// </summary>
		protected override List<ScreenType> RelatedScreens
		{
			get
			{
				return new List<ScreenType> {ScreenType.FuturisScreen};
			}
		}

		protected override bool CanBeDisplayed
		{
			get
			{
				return _userInfo.Futuris.IsAvailable.CurrentValue;
			}
		}

		private void Awake()
		{
			_userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());

			CommandsStreams.Main.Subscribe<bool>("ConnectionScreensController.BaseLoaded", OnBaseSceneLoaded).WhileAlive(this);
			CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", OnActiveScreenChanged).WhileAlive(this);
			CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnActiveScreenClosed).WhileAlive(this);

			_userInfo.Futuris.IsAvailable.Subscribe(OnFuturisAvailableChange)
			.WhileAlive(this);

			_userInfo.Futuris.Progress.Subscribe(value => _text.text = value + "%").WhileAlive(this);

			UpdateView();

			SlotState = SlotStateE.Hidden;
		}

		/// <summary>
		/// A repeat load initializes and compacts at once; the first load waits
		/// _delayBeforeFirstShowing before initializing and applying availability.
		/// </summary>
		private void OnBaseSceneLoaded(bool firstTime)
		{
			if (!firstTime)
			{
				Init();
				UpdateView();
			}
			else
			{
				Singleton<DoOnMainThread>.Instance.StartCoroutine(Utils.CreateDelayedEnumerator(() =>
				{
					Init();
					OnFuturisAvailableChange(_userInfo.Futuris.IsAvailable.CurrentValue);
				}, _delayBeforeFirstShowing));
			}
		}

		private void OnFuturisAvailableChange(bool avail)
		{
			if (avail)
			{
				// From Hidden it plays ShowAnimation; from any other state it asks for Shown,
				// which the setter may still turn into ShowAnimation.
				SlotState = SlotState == SlotStateE.Hidden ? SlotStateE.ShowAnimation : SlotStateE.Shown;
			}
			else
			{
				SlotState = SlotStateE.Hidden;
			}
		}

		public void OnButtonClick()
		{
			UIManager.OpenScreen(ScreenType.FuturisScreen, Utils.WrapToContext(false));
		}

		protected override void OnActiveScreenChanged(ScreenType screenType)
		{
			UpdateView();
			base.OnActiveScreenChanged(screenType);
		}

		private void UpdateView()
		{
			SlotState = _userInfo.Futuris.IsAvailable.CurrentValue ? SlotStateE.Compact : SlotStateE.Hidden;
		}

		protected override void Minimize()
		{
			base.Minimize();

			// Shown or ShowAnimation collapse with CompactAnimation; other available states go
			// straight to Compact.
			SlotState = _userInfo.Futuris.IsAvailable.CurrentValue ? (SlotState.IsOneOf(SlotStateE.Shown, SlotStateE.ShowAnimation) ? SlotStateE.CompactAnimation : SlotStateE.Compact) : SlotStateE.Hidden;
		}
	}
}
