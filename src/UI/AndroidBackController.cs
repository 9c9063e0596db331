/*
 * Handles the Android Back key, read as Escape, each frame. Nothing happens while an ignored
 * screen is on top. In a base scene, Back goes back when any non-background screen is open and
 * otherwise opens the exit popup. Elsewhere it fires the custom back event of an opened mapped
 * screen, falling back to toggling the options screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarx;

namespace UI
{
	/// <summary>
	///     Поведение при нажатии на кнопку Back в Android
	/// </summary>
	public class AndroidBackController : Singleton<AndroidBackController>
	{
		#pragma warning disable 0649
		//Экран - фон, который не считается открытым экраном, для EscapeMenu
		[Tooltip("При нажатии кнопки Эскейп палилась панелька - выход")]
		[UsedImplicitly]
		[SerializeField] private List<ScreenType> _backgroundScreen;
		
		#pragma warning restore 0649
		
		/// <summary>
		/// Maps a screen to the event that Back fires while that screen is open; the mapped screen
		/// latest in the opened list wins.
		/// </summary>
		private readonly Dictionary<ScreenType, string> _customScreenBacks = new Dictionary<ScreenType, string>
		{
			{ScreenType.Dialog, "DialogScreen.eventSkipDialog"},
			{ScreenType.GlobeScreen, "GlobeScreen.backToBase"},
			{ScreenType.CoopInvite, "CoopInviteScreen.eventCancel"},
			{ScreenType.LostConnection, "SocialController.EventApplicationQuit"},
			{ScreenType.ParallelSessionPopup, "SocialController.EventApplicationQuit"},
			{ScreenType.AssetsLoadingScreen, "SplashScreen.eventBack"},
			{ScreenType.HQMovie, "IntroMovieScreen.skip"},
			{ScreenType.BaseDefenceMenu, "PolygonManager.Close"},
		};

		private readonly List<ScreenType> _ignoreBackButtonScreens = new List<ScreenType>
		{
			ScreenType.AnotherAccount
		};

		/// <summary>
		/// While any of these screens is open, Back without an active close button does nothing
		/// rather than going back.
		/// </summary>
		private readonly List<ScreenType> _fightPrepareScreens = new List<ScreenType>
		{
			ScreenType.MissionPrepare,
			ScreenType.TerrorAssault,
			ScreenType.TerrorAssaultResult,
			ScreenType.MineAttackPrepare
		};

		public void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (IsIgnoredScreen())
				{
					return;
				}

				if (IsAtBase())
				{
					if (HasOpenedScreens())
					{
						TryBack();
					}
					else
					{
						OpenExitScreen();
					}
				}
				else if (!TryCallCustomBackEvent())
				{
					OpenOrCloseOptions();
				}
			}
		}

		private bool IsIgnoredScreen()
		{
			var topScreen = UIManager.GetTopScreen();
			return _ignoreBackButtonScreens.Contains(topScreen);
		}

		private void OpenExitScreen()
		{
			UIManager.OpenScreen(ScreenType.ExitPopup);
		}

		private bool HasOpenedScreens()
		{
			var anyOpened = UIManager.GetOpenedScreens()
				.Any(screen => !_backgroundScreen.Contains(screen));
			return anyOpened;
		}

		private void TryBack()
		{
			// An active close button takes priority, then a custom screen event, then a plain
			// UIManager back.
			if (HasBackButton())
			{
				CommandsStreams.Main.OnNext("CloseButton.EventClose");
			}
			else if (!TryCallCustomBackEvent())
			{
				if (IsFightPrepareOpened() && !HasBackButton())
				{
					return;
				}
				
				CommandsStreams.Main.OnNext("UIManager.back");
			}
		}

		private bool TryCallCustomBackEvent()
		{
			var openedScreens = UIManager.GetOpenedScreens();
			// Scans the opened list from the end backwards; a mapped screen returns true even if
			// its event string is empty, so no further fallback runs.
			for (var i = openedScreens.Count - 1; i >= 0; i--)
			{
				var openedScreen = openedScreens[i];
				if (_customScreenBacks.ContainsKey(openedScreen))
				{
					var customEvent = _customScreenBacks[openedScreen];
					if (customEvent.IsNonEmpty())
					{
						CommandsStreams.Main.OnNext(customEvent);
					}

					return true;
				}
			}

			return false;
		}

		private bool IsFightPrepareOpened()
		{
			var openedScreens = UIManager.GetOpenedScreens();
			return _fightPrepareScreens.Any(screen => openedScreens.Contains(screen));
		}

		private bool HasBackButton()
		{
			var hasBackButton = false;
			// The answer is read right after OnNext returns, so only a reply given during that
			// call counts; with no reply the result is false.
			CommandsStreams.Main.OnNext<Action<bool>>(
				"CloseButton.EventGetActiveState",
				(isBackActive) => { hasBackButton = isBackActive; });
			return hasBackButton;
		}

		private bool IsAtBase()
		{
			return Network.Server.IsBaseScene(SceneManager.GetActiveScene().name);
		}

		public void OpenOrCloseOptions()
		{
			CommandsStreams.Main.OnNext("PauseButtonController.switchScreenState");
		}
	}
}
