/*
 * Builds a horizontal strip of companion choices and reports which one the user picks.
 * InitWithContext takes the companion list, the current companion and the user info from the
 * context, then lays the items out left to right and sizes Content to fit them. Item clicks arrive
 * as "CompanionItem.click" on the main command stream and are re-broadcast as
 * EVENT_COMPANION_SELECTED. The click subscription exists only while the component is enabled. The
 * storage and auth server are fetched in OnEnable by sending a callback over the stream.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay
{
	public class CompanionMenu : MonoBehaviour, IInitWithContext
	{
		public const string EVENT_COMPANION_SELECTED = "CompanionMenu.selected";

		public GameObject CompaninonPrefab;
		public GameObject Content;
		public Text Title;

		private CompositeDisposable _subscriptions;
		private Storage _storage;
		private AuthServer _authServer;
		private CompanionInfo _currentCompanion;
		private UserInfo _userInfo;

		public void InitWithContext(object context)
		{
			List<CompanionInfo> companions = Utils.GetFromContext<List<CompanionInfo>>(context);
			_currentCompanion = Utils.GetFromContext<CompanionInfo>(context);
			_userInfo = Utils.GetFromContext<UserInfo>(context);
			UpdateList(companions);
		}

		public void OnEnable()
		{
			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.Main.Subscribe<CompanionInfo>("CompanionItem.click", OnItemClick));
			// Asks the auth server behaviour for its storage and server by passing a callback,
			// which stores both in fields.
			CommandsStreams.Main.OnNext<Action<Storage, AuthServer>>("AuthServerBehaviour.getStorageAndServer", (storage, authServer) =>
			{
				_storage = storage;
				_authServer = authServer;
			});
		}

		public void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		/// <summary>
		/// Items go side by side starting at x = 0, and each returned offset becomes the next
		/// start; with three items 100 wide they sit at 0, 100 and 200, and Content ends up 300
		/// wide.
		/// </summary>
		private void UpdateList(List<CompanionInfo> list)
		{
			ClearList();
			int childCount = Content.transform.childCount;
			RectTransform currentRectTransform = Content.GetComponent<RectTransform>();
			Vector2 rect = currentRectTransform.sizeDelta;
			rect.x = 0f;
			foreach (CompanionInfo item in list)
				rect.x = AddItem(item, rect.x, _currentCompanion == item);

			// An extra entry with no companion is added only when user info is present, and it
			// starts selected when there is no current companion.
			if (_userInfo != null)
				rect.x = AddItem(null, rect.x, _currentCompanion == null);

			currentRectTransform.sizeDelta = rect;
		}

		/// <summary>
		/// Places one item at x = size and returns size plus the item's width, which is where the
		/// next item starts; a null info gives an empty title.
		/// </summary>
		private float AddItem(CompanionInfo info, float size, bool selected)
		{
			GameObject item = Instantiate(CompaninonPrefab);
			// Passing false keeps the prefab's local layout rather than its world position, so the
			// x set below is relative to Content.
			item.transform.SetParent(Content.transform, false);
			item.GetComponent<CompanionItem>().Init(info != null ? info.Item.Title : string.Empty, info, selected);
			RectTransform rectTransform = item.GetComponent<RectTransform>();
			rectTransform.localPosition = rectTransform.localPosition.ChangeX(size);
			return size + rectTransform.rect.width;
		}

		private void ClearList()
		{
			// Walks the children from last to first so the remaining indices stay valid however
			// Destroy treats them.
			for (int i = Content.transform.childCount - 1; i >= 0; --i)
			{
				Destroy(Content.transform.GetChild(i).gameObject);
			}
		}

		public void OnItemClick(CompanionInfo info)
		{
			// Clicks are ignored until user info has been supplied through InitWithContext.
			if (_userInfo != null)
			{
				_currentCompanion = info;
				CommandsStreams.Main.OnNext(CompanionMenu.EVENT_COMPANION_SELECTED, info);
			}
		}

		private void OnSelectSuccess(Dictionary<string, object> data)
		{
			Back();
		}

		private void Back()
		{
			CommandsStreams.Main.OnNext("UIManager.back");
		}
	}
}
