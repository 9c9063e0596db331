/*
 * Decides when to show the base defence history popup: it opens it with history entries that are
 * neither viewed nor the first mission, and otherwise waits on the history update command until
 * such entries appear. Closing the popup marks those entries viewed and resumes waiting. Closing
 * the full history screen also closes the popup, and closing a player profile while the popup is
 * open opens the full history. A non-base active scene drops the wait, and Dispose releases every
 * subscription and the scene hook.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Common;
using Network;
using ServerSide;
using static ServerSide.BaseDefenceHistory;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarx;
using Yarx.Subjects;
namespace UI.Screens.BaseDefence
{
	public class BaseDefenceHistoryPopupController : IDisposable
	{
		/// <summary>
		/// Entries handed to the popup on the latest show; OnScreenClosed marks exactly these as
		/// viewed, so it relies on this holding the most recent list.
		/// </summary>
		private List<BaseDefenceHistoryItem> _unviewedBaseDefenceHistoryItems;
		private CompositeDisposable _subscriptions;
		/// <summary>
		/// Pending wait on history updates; null means not waiting, which ItemsSubscribe checks so
		/// it never subscribes twice.
		/// </summary>
		private IDisposable _itemsSubscription;

		public BaseDefenceHistoryPopupController()
		{
			_subscriptions = new CompositeDisposable
			                 {
				                 CommandsStreams.Main.Subscribe("UIManager.screenClosed",
				                                                (Callback<ScreenType>)OnScreenClosed),
			                 };
			SceneManager.activeSceneChanged += OnActiveSceneChanged;
		}

		private void OnActiveSceneChanged(Scene oldScene, Scene newScene)
		{
			if(!Server.IsBaseScene(newScene.name) && _itemsSubscription != null)
			{
				Utils.DisposeAndSetNull(ref _itemsSubscription);
			}
		}

		public void TryShowBaseDefenceHistoryPopup()
		{
			if(!ShowBaseDefenceHistoryPopup())
			{
				ItemsSubscribe();
			}
		}

		private bool ShowBaseDefenceHistoryPopup()
		{
			var userInfo = UserInfo.GetUserInfo();
			var historyItems = userInfo.BaseDefenceHistory.BaseDefenceHistoryItems;
			_unviewedBaseDefenceHistoryItems = historyItems.FindAll(item => !item.IsViewed.CurrentValue && !item.IsFirstMission);
			if(_unviewedBaseDefenceHistoryItems != null && _unviewedBaseDefenceHistoryItems.Count > 0)
			{
				UIManager.FlowScreen(ScreenType.BaseDefenceHistoryPopup, _unviewedBaseDefenceHistoryItems);
				return true;
			}
			return false;
		}

		private void OnScreenClosed(ScreenType screenType)
		{
			switch(screenType)
			{
				case ScreenType.BaseDefenceHistoryPopup:
					foreach(var item in _unviewedBaseDefenceHistoryItems)
					{
						item.IsViewed.OnNext(true);
					}
					ItemsSubscribe();
					break;
				case ScreenType.BaseDefenceHistory:
					if(UIManager.GetOpenedScreens().Contains(ScreenType.BaseDefenceHistoryPopup))
					{
						UIManager.CloseScreen(ScreenType.BaseDefenceHistoryPopup);
					}
					break;
				case ScreenType.AnotherPlayerProfile:
					if(UIManager.GetOpenedScreens().Contains(ScreenType.BaseDefenceHistoryPopup))
					{
						UIManager.OpenScreen(ScreenType.BaseDefenceHistory);
					}

					break;
			}
		}

		private void ItemsSubscribe()
		{
			if(_itemsSubscription != null)
			{
				return;
			}
			_itemsSubscription = CommandsStreams.Main.Subscribe("BaseDefenceHistory.Update", OnBaseDefenceHistoryItems);
		}

		/// <summary>
		/// Stops waiting only once a popup has actually been opened; an update with no unviewed
		/// entries keeps the subscription alive.
		/// </summary>
		private void OnBaseDefenceHistoryItems()
		{
			if(ShowBaseDefenceHistoryPopup())
			{
				Utils.DisposeAndSetNull(ref _itemsSubscription);
			}
		}

		public void Dispose()
		{
			SceneManager.activeSceneChanged -= OnActiveSceneChanged;
			Utils.DisposeAndSetNull(ref _subscriptions);
			Utils.DisposeAndSetNull(ref _itemsSubscription);
		}
	}
}
