/*
 * Lists technologies with pooled TechnologyItem views. Show returns all items to the pool, sorts
 * the passed list in place by open time and id, places one item per entry starting at a configured
 * sibling index, and then forces a vertical layout pass.
 */
using System.Collections.Generic;
using ServerData;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Reactor
{
	public class NewReactorTechnologyContainer : MonoBehaviour
	{
		[SerializeField] private TechnologyItem _technologyItem;
		[SerializeField] private LayoutGroup _layoutGroup;
		[SerializeField] private int _firstElementsiblingIndex;
		private MonoBehaviourPool<TechnologyItem> _itemsPool;

		private void Awake()
		{
			_itemsPool = new MonoBehaviourPool<TechnologyItem>(_technologyItem, transform, 4);
		}

		public void Show(List<Technology> technologies)
		{
			_itemsPool.ReleaseAll();
			technologies.Sort(Technology.CompareTechnologyByOpenTimeAndId);
			for (var i = 0; i < technologies.Count; i++)
			{
				var technologyInfo = technologies[i];
				var item = _itemsPool.Take();
				item.Initialize(technologyInfo);
				// With a first index of 2, three items land at sibling indexes 2, 3 and 4, after
				// any children placed before them.
				item.transform.SetSiblingIndex(_firstElementsiblingIndex + i);
			}
			_layoutGroup.SetLayoutVertical();
		}
	}
}
