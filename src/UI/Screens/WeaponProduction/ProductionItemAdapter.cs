/*
 * Lays production items out in rows of three for a list view. It reports at least four rows, so
 * the grid stays filled with few items, and indices past the real rows return null.
 */
using System.Linq;
using UIExtension.Controllers;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Screens.WeaponProduction
{
	public class ProductionItemAdapter : IAdapter
	{
		private const int COLUMNS_COUNT = 3;
		private const int MIN_ROWS_COUNT = 4;
		private readonly List<IGrouping<int, ProductionItem>> _list;

		public ProductionItemAdapter(List<ProductionItem> list)
		{
			_list =
				list.GroupBy(item => list.IndexOf(item) / COLUMNS_COUNT)
					.ToList();
		}

		public int GetCount()
		{
			return Mathf.Max(_list.Count, MIN_ROWS_COUNT);
		}

		public object GetItem(int index)
		{
			return (index < 0 || index >= _list.Count) ? null : _list[index];
		}

		public int GetIndexByItemId(int id)
		{
			var itemGroup = _list.Find(group => group.Any(item => item.Id == id));
			// Returns the row key, which equals the row index, or -1 when no row matches.
			return itemGroup != null ? itemGroup.Key : -1;
		}

		public int GetIndex(object item)
		{
			var itemGroup = _list.Find(group => group == item);
			return itemGroup != null ? itemGroup.Key : -1;
		}
	}
}
