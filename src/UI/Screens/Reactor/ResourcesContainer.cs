/*
 * Shows a price as pooled ResourceItem views, one per money entry. It first sorts the passed list
 * in place by money type code, so the child order matches that sort; Hide returns every item to
 * the pool.
 */
using System;
using System.Collections.Generic;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens.Reactor
{
	public class ResourcesContainer : MonoBehaviour
	{
		[SerializeField] private ResourceItem _resourceItem;
		private MonoBehaviourPool<ResourceItem> _items;

		private void Awake()
		{
			_items = new MonoBehaviourPool<ResourceItem>(_resourceItem, transform, 4);
		}

		public void Hide()
		{
			_items.ReleaseAll();
		}

		private int CompareMoney(ServerData.Money a, ServerData.Money b)
		{
			return a.Data.MoneyType.Code.CompareTo(b.Data.MoneyType.Code);
		}

		public void Show(List<ServerData.Money> price)
		{
			_items.ReleaseAll();
			price.Sort(CompareMoney);
			for (var i = 0; i < price.Count; i++)
			{
				var money = price[i];
				var item = _items.Take();
				item.Initialize(money.Data.MoneyType.Code, money.Data.Money, true);
				item.RectTransform.SetSiblingIndex(i);
			}
		}
	}
}
