/*
 * Shows popups for newly gained items. Once user info arrives it subscribes to the items,
 * companions, armors and weapons lists; an addition starts a coroutine that, when WasNewItemsShown
 * is set and the player is at base, turns the items into NewItemsStorage records and queues one
 * popup per record. ShowNewItemsFromPrefs shows stored records the same way. ProcessRecords
 * filters records, queues screens with UIManager.FlowScreens and waits until no new-item popup or
 * loader is on top.
 */
using Yarx;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServerData;
using UI.Screens;
using UI.Screens.Common;
using UI.Screens.NewItems;
using UI.Screens.PlayerProfile;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace UI
{
	public class NewItemsScreenController: System.IDisposable
	{
		private readonly HashSet<int> _showedIds = new HashSet<int>();

		/// <summary>
		/// Screens that count as part of the popup flow; ProcessRecords waits while any of them is
		/// on top.
		/// </summary>
		private readonly HashSet<ScreenType> _newItemScreenTypes = new HashSet<ScreenType>
		{ 
			ScreenType.NewCompanionPopup,
			ScreenType.NewHelicopterPopup,
			ScreenType.NewTechnologyPopup,
			ScreenType.NewQuestItemPopup,
			ScreenType.Loader
		};

		private CompositeDisposable _subscriptions;

		public bool WasNewItemsShown { get; set; }

		public void OnUserInfoReceived(bool userInfoReceived)
		{
			if (userInfoReceived)
			{
				ServerSide.UserInfo userInfo = ServerSide.UserInfo.GetUserInfo();
				_subscriptions = new CompositeDisposable
				{
					userInfo.Items.Subscribe(OnItemsUpdated),
					userInfo.Companions.Subscribe(OnItemsUpdated),
					userInfo.Armors.Subscribe(OnItemsUpdated),
					userInfo.AllWeapons.Subscribe(OnItemsUpdated)
				};
			}
		}

		/// <summary>
		/// The two overloads differ only in element type; additions of any kind start ShowNewItems,
		/// while removals and clears are ignored.
		/// </summary>
		private void OnItemsUpdated(Yarx.Subjects.ReactiveListCommand command, ServerSide.UserInfoComponents.WeaponInfo[] items)
		{
			switch (command)
			{
				case Yarx.Subjects.ReactiveListCommand.NewList:
				case Yarx.Subjects.ReactiveListCommand.Add:
				case Yarx.Subjects.ReactiveListCommand.AddRange:
				case Yarx.Subjects.ReactiveListCommand.NewElements:
					Singleton<Network.DoOnMainThread>.Instance.StartCoroutine(ShowNewItems(items));
					break;
				case Yarx.Subjects.ReactiveListCommand.Remove:
				case Yarx.Subjects.ReactiveListCommand.Clear:
					break;
			}
		}

		private void OnItemsUpdated(Yarx.Subjects.ReactiveListCommand command, ServerSide.UserInfoComponents.BaseComponentInfo[] items)
		{
			switch (command)
			{
				case Yarx.Subjects.ReactiveListCommand.NewList:
				case Yarx.Subjects.ReactiveListCommand.Add:
				case Yarx.Subjects.ReactiveListCommand.AddRange:
				case Yarx.Subjects.ReactiveListCommand.NewElements:
					Singleton<Network.DoOnMainThread>.Instance.StartCoroutine(ShowNewItems(items));
					break;
				case Yarx.Subjects.ReactiveListCommand.Remove:
				case Yarx.Subjects.ReactiveListCommand.Clear:
					break;
			}
		}

		public void TryShowNewLevelScreen()
		{
			// Replays stored records but leaves technologies out.
			if (WasNewItemsShown && Singleton<Common.ProxySceneLoader>.Instance.IsAtBase())
			{
				Singleton<Network.DoOnMainThread>.Instance.StartCoroutine(ShowNewItemsFromPrefs(true));
			}
		}

		public IEnumerator ShowNewItemsFromPrefs(bool shouldExcludeTechnologies = false, System.Action callback = null)
		{
			var storage = new NewItemsStorage();
			var records = storage.GetRecords().ToArray();
			// All is true on an empty array, so the Length check lets an empty store continue past
			// this exit.
			if (records.Length > 0 && records.All(item => _showedIds.Contains(item.Id)))
			{
				callback.SafeInvoke();
				yield break;
			}

			var screens = new List<ScreenType> {ScreenType.NewLevelScreen, ScreenType.Loader};
			// Checked at the end of each frame until neither the level screen nor the loader is on
			// top.
			while (screens.Contains(UIManager.GetTopScreen()))
			{
				yield return new WaitForEndOfFrame();
			}

			yield return Singleton<Network.DoOnMainThread>.Instance.StartCoroutine(ProcessRecords(records, shouldExcludeTechnologies));
			callback.SafeInvoke();
		}

		private IEnumerator ShowNewItems(IHasItem[] newItems)
		{
			// A batch whose ids are all in _showedIds is already being shown; an empty array also
			// exits here, since All holds for it.
			if (newItems != null && newItems.All(item => _showedIds.Contains(item.Id)))
			{
				yield break;
			}

			if (!WasNewItemsShown || !Singleton<Common.ProxySceneLoader>.Instance.IsAtBase())
			{
				yield break;
			}

			// Ids are marked before the popups are queued and cleared after they close, so
			// duplicates arriving meanwhile are dropped.
			foreach (IHasItem item in newItems)
			{
				_showedIds.Add(item.Id);
			}

			NewItemsStorage.Record[] records = Utils.ConvertAll(newItems, item =>
			{
				NewItemsStorage.Type type = NewItemsStorage.GetItemType(item.Item);
				return new NewItemsStorage.Record(type, item.Item.Id);
			});

			yield return Singleton<Network.DoOnMainThread>.Instance.StartCoroutine(ProcessRecords(records));

			_showedIds.Clear();
		}

		private IEnumerator ProcessRecords(IEnumerable<NewItemsStorage.Record> records, bool shouldExcludeTechnologies = false)
		{
			// With this PlayerPrefs key present only technology records pass; with
			// shouldExcludeTechnologies also set, none do.
			var allEquipmentGiven = PlayerPrefs.HasKey("NewItemsScreenController.IgnoreNewItemWindow");
			var screens = new List<UIManager.FlowScreenItem>();
			foreach (NewItemsStorage.Record itemType in records)
			{
				if (shouldExcludeTechnologies && itemType.ItemType == NewItemsStorage.Type.Technology)
				{
					continue;
				}

				if (allEquipmentGiven && itemType.ItemType != NewItemsStorage.Type.Technology)
				{
					continue;
				}

				UIManager.FlowScreenItem screen = ShowNewItemScreen(itemType);
				if (screen != null)
				{
					screens.Add(screen);
				}
			}

			if (screens.Count <= 0)
			{
				yield break;
			}

			UIManager.FlowScreens(screens);
			// Keeps the coroutine running until the queued popups and any loader have left the
			// top.
			while (_newItemScreenTypes.Contains(UIManager.GetTopScreen()))
			{
				yield return null;
			}
		}

		/// <summary>
		/// Maps a record type to its popup and storage entry; companions and the quest item, armor
		/// and weapon types read storage.Items, and other types give null, which ProcessRecords
		/// skips.
		/// </summary>
		private UIManager.FlowScreenItem ShowNewItemScreen(NewItemsStorage.Record record)
		{
			UIManager.FlowScreenItem screen = null;
			Storage storage = Storage.GetStorage();
			if (record.ItemType == NewItemsStorage.Type.Companion)
			{
				screen = new UIManager.FlowScreenItem(ScreenType.NewCompanionPopup,
					Utils.WrapToContext(storage.Items[record.Id]),
					false);
			}
			else if (record.ItemType == NewItemsStorage.Type.Helicopter)
			{
				screen = new UIManager.FlowScreenItem(ScreenType.NewHelicopterPopup,
					Utils.WrapToContext(storage.Helicopters[record.Id]),
					false);
			}
			else if (record.ItemType == NewItemsStorage.Type.Technology)
			{
				screen = new UIManager.FlowScreenItem(ScreenType.NewTechnologyPopup,
					Utils.WrapToContext(storage.Technologys[record.Id]),
					false);
			}
			else if (record.ItemType == NewItemsStorage.Type.QuestItem ||
					 record.ItemType == NewItemsStorage.Type.Armor || 
					 record.ItemType == NewItemsStorage.Type.Weapon)
			{
				screen = new UIManager.FlowScreenItem(ScreenType.NewQuestItemPopup,
					Utils.WrapToContext(storage.Items[record.Id]),
					false);
			}

			return screen;
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
