/*
 * List-row version of the offer icon. It shows the offer's big picture instead of its icon, and a
 * quality panel for an item bonus.
 */
using UI.Screens.PlayerProfile;
using UnityEngine;

namespace UI.Screens.SpecialOffers
{
	public class SpecialOfferListItemIcon : SpecialOfferIcon
	{
		[SerializeField]
		private ItemQualityPanel _qualityPanel;

		protected override void LoadImage(ServerData.Offers offer)
		{
			_image.gameObject.SetActive(value: false);
			// The image is shown whenever the offer has any bonus. The BigPicture path itself is
			// not checked for emptiness.
			if (offer.Bonus.Count != 0)
			{
				_image.gameObject.SetActive(value: true);
				_image.sprite = Tools.AtlasManager.Load(offer.BigPicture);
			}
		}

		protected override void SetItem(IItemInfo profileListItem)
		{
			_qualityPanel.Init(profileListItem);
			_qualityPanel.SetVisible(true);
		}
	}
}
