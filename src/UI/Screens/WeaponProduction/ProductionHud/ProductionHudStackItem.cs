/*
 * One row of the production stack. It shows an item's title and, when more than one was produced,
 * a count such as x3.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using ProducedItem = ServerSide.UserInfoComponents.ProductionInfo.ProducedItem;

namespace UI.Screens.WeaponProduction.ProductionHud
{
	public class ProductionHudStackItem : MonoBehaviour
	{
		#pragma warning disable 0649
		[SerializeField] private Text _titleLabel;
		[SerializeField] private Text _countLabel;
		#pragma warning restore 0649

		public Item Item { get; private set; }
		private int _count;

		public void SetItemInfo(Item item, ProducedItem producedItem)
		{
			Item = item;
			SetCount(producedItem.Count);
		}

		public void SetCount(int count)
		{
			_count = count;
			// The title is re-read from Item on every count change, so SetItemInfo must run before
			// SetCount is called on its own.
			_titleLabel.text = Item.Title;
			_countLabel.text = _count > 1 ? "x" + _count.ToString() : string.Empty;
		}
	}
}
