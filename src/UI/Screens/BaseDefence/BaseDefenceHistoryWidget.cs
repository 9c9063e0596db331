/*
 * Compact history widget showing the two newest defence entries and a badge with the number of
 * unviewed entries. While enabled it subscribes to the reactive history list. Each change recounts
 * unviewed entries, toggles the badge, clears the container and refills it. OnItemAdded
 * initializes each created row.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Subjects;

namespace UI.Screens.BaseDefence
{
    public class BaseDefenceHistoryWidget : MonoBehaviour
    {
        private const int ITEMS_SHOWING_LIMIT = 2;

        [SerializeField] private ContainerManager _containerManager;

        [SerializeField] private GameObject _dotObject;
        [SerializeField] private Text _unviewedLogsAmount;

		private Storage _storage;
		private ReactiveList<BaseDefenceHistory.BaseDefenceHistoryItem> _items;
		private IDisposable _subscription;

		private void OnEnable()
        {			
			_storage = Storage.GetStorage();
			_items = UserInfo.GetUserInfo().BaseDefenceHistory.BaseDefenceHistoryItems;
			_subscription = _items.Subscribe(OnItemsChanged);
		}

		private void OnItemsChanged(ReactiveListCommand command, BaseDefenceHistory.BaseDefenceHistoryItem[] items)
		{
			// The count covers the whole list, not just the shown rows: 5 entries with 3 unviewed
			// show 3.
			var unviewedItemsCount = _items.Count(i => !i.IsViewed.CurrentValue);

			var isUnviewedItems = unviewedItemsCount > 0;
			_dotObject.SetActive(isUnviewedItems);
			// With no unviewed entries the badge is hidden and its old text is left as is.
			if (isUnviewedItems)
				_unviewedLogsAmount.text = unviewedItemsCount.ToString();

			_containerManager.Clear();
            // Rows are rebuilt from scratch on each change, newest first, and at most
            // ITEMS_SHOWING_LIMIT of them.
            _containerManager.FillWithItems(_items.OrderByDescending(i => i.AttackTime).Take(ITEMS_SHOWING_LIMIT), OnItemAdded);
		}

		private void OnItemAdded(BaseDefenceHistory.BaseDefenceHistoryItem item, GameObject itemGO)
		{
			itemGO.GetComponentAlways<BaseDefenceHistoryWidgetItem>().Init(_storage, item);
		}

        private void OnDisable()
        {
			Utils.DisposeAndSetNull(ref _subscription);
			// The list reference is re-read from UserInfo on the next enable.
			_items = null;
		}
    }
}
