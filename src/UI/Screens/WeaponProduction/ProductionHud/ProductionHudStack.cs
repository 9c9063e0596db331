/*
 * Shows up to four rows of produced items the player has not yet seen, grouped by item id with a
 * count. Rows are rebuilt from user info whenever produced items change or the weapon production
 * screen closes. Existing row objects are reused, and surplus ones are destroyed. The object's own
 * children, recorded in Awake, are visible only while at least one row exists. Subscriptions live
 * from enable until disable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;
using Yarx;

namespace UI.Screens.WeaponProduction.ProductionHud
{
	public class ProductionHudStack : MonoBehaviour
	{
		#pragma warning disable 0649
		[SerializeField] private ProductionHudStackItem _productionHudStackItemPrefab;
		#pragma warning restore 0649

		private GameObject[] _nonItemsChilds;
		private CompositeDisposable _subscriptions;
		private readonly List<ProductionHudStackItem> _stackItems = new List<ProductionHudStackItem>();

		private void Awake()
		{
			// Captured before any rows are instantiated, so the array holds only the pre-existing
			// children; rows added later are never toggled by SetVisible.
			_nonItemsChilds = new GameObject[transform.childCount];
			int i = 0;
			foreach (Transform trans in transform)
			{
				_nonItemsChilds[i] = trans.gameObject;
				i++;
			}
		}

		private void OnEnable()
		{
			CommandsStreams.Main.OnNext("AuthServerBehaviour.getUserInfo", (Action<UserInfo>)OnGetUserInfo);
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnGetUserInfo(UserInfo userInfo)
		{
			// Disposes any previous set so repeated callbacks do not stack subscriptions.
			Utils.Dispose(_subscriptions);

			_subscriptions = new CompositeDisposable
			{
				userInfo.ProductionInfo.ProducedItems.Subscribe(OnProducedItemsChanged),
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed)
			};

			UpdateStack();
		}

		private void OnScreenClosed(ScreenType screenType)
		{
			if (screenType == ScreenType.WeaponProduction)
			{
				UpdateStack();
			}
		}

		private void SetVisible(bool visible)
		{
			foreach (var child in _nonItemsChilds)
				child.SetActive(visible);
		}

		private void OnProducedItemsChanged(Yarx.Subjects.ReactiveListCommand listCommand, ServerSide.UserInfoComponents.ProductionInfo.ProducedItem[] changedItems)
		{
			UpdateStack();
		}

		private void UpdateStack()
		{
			ServerData.Storage storage = ServerData.Storage.GetStorage();

			List<ServerSide.UserInfoComponents.ProductionInfo.ProducedItem> notSeenItems = GetGroupedNotSeenItems();

			// At most four rows are kept; extra rows are destroyed from the end.
			int visibleItemsCount = Mathf.Min(4, notSeenItems.Count);
			while (_stackItems.Count > visibleItemsCount)
			{
				Destroy(_stackItems[_stackItems.Count - 1].gameObject);
				_stackItems.RemoveAt(_stackItems.Count - 1);
			}

			// Shows the last four groups. For example, 6 groups start at index 2 and fill rows 0
			// to 3, while 3 groups start at 0.
			int firstNotSeenItem = Mathf.Max(0, notSeenItems.Count - 4);
			for (int i = firstNotSeenItem; i < notSeenItems.Count; i++)
			{
				var producedItem = notSeenItems[i];
				// Looks up the item definition, falling back to null when storage has no entry.
				var item = storage.Items.GetValueAlways(producedItem.ItemId, null);
				int productionHudIndex = i - firstNotSeenItem;
				if (productionHudIndex >= _stackItems.Count)
				{
					var itemUi = Instantiate(_productionHudStackItemPrefab, transform, false);
					itemUi.SetItemInfo(item, producedItem);
					_stackItems.Add(itemUi);
				}
				else
				{
					_stackItems[productionHudIndex].SetItemInfo(item, producedItem);
				}
			}

			// The static children stay hidden while no rows exist.
			SetVisible(_stackItems.Count > 0);
		}

		private static List<ServerSide.UserInfoComponents.ProductionInfo.ProducedItem> GetGroupedNotSeenItems()
		{
			var producedItems = UserInfo.GetUserInfo().ProductionInfo.ProducedItems.ToList();
			// An item counts as seen when its EndTime is not after the saved LAST_PRODUCTION_TIME
			// preference. With nothing saved, GetInt returns 0.
			int lastProductionTime = PlayerPrefs.GetInt("LAST_PRODUCTION_TIME");
			var notSeenItems = producedItems.Where(producedItem => lastProductionTime < producedItem.EndTime).ToList();

			var groupedItems = new List<ServerSide.UserInfoComponents.ProductionInfo.ProducedItem>();
			// Groups items by ItemId in order of first appearance. For example, unseen ids A, B, A
			// yield A with Count 2, then B with Count 1.
			for(int i = 0; i < notSeenItems.Count; i++)
			{
				var currentNotSeenItem = notSeenItems[i];
				if (groupedItems.Any(item => item.ItemId == currentNotSeenItem.ItemId))
				{
					continue;
				}

				var newItem = new ServerSide.UserInfoComponents.ProductionInfo.ProducedItem
					{ ItemId = currentNotSeenItem.ItemId, Count = notSeenItems.Count(item => item.ItemId == currentNotSeenItem.ItemId) };
				groupedItems.Add(newItem);
			}

			return groupedItems;
		}
	}
}
