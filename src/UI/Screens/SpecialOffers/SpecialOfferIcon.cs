/*
 * Base offer icon. It loads the offer's icon sprite, then passes the offer's first bonus to a
 * SetBonus overload chosen by the bonus kind. An item bonus is turned into item info and passed on
 * to SetItem. Here the technology overload and SetItem do nothing, so subclasses override them,
 * and LoadImage, to decide what is displayed.
 */
using ServerData;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
	public class SpecialOfferIcon : MonoBehaviour
	{
		[SerializeField]
		protected Image _image;

		public virtual void Init(SpecialOfferInfo offerInfo)
		{
			LoadImage(offerInfo.StorageOffer);
			// Precondition: the offer has at least one bonus. Only the first bonus is considered,
			// and a bonus that is neither an item nor a technology is ignored.
			ServerData.Bonus bonus = offerInfo.StorageOffer.Bonus[0];
			if (bonus.DataIsItem())
			{
				SetBonus(bonus.DataAsItem());
			}
			else if (bonus.DataIsTechnology())
			{
				SetBonus(bonus.DataAsTechnology());
			}
		}

		protected virtual void LoadImage(Offers offer)
		{
			LoadImage(offer.Icon);
		}

		protected void LoadImage(string iconPath)
		{
			// The image is hidden first, so an empty or null path leaves it off instead of showing
			// a stale sprite.
			_image.gameObject.SetActive(value: false);
			if (!string.IsNullOrEmpty(iconPath))
			{
				_image.gameObject.SetActive(value: true);
				_image.sprite = Tools.AtlasManager.Load(iconPath);
			}
		}

		protected virtual void SetBonus(ServerData.Bonus.BonusItem bonusItem)
		{
			SetItem(bonusItem.Id.CreateItemInfo());
		}

		protected virtual void SetBonus(ServerData.Bonus.BonusTechnology bonusTechnology)
		{
		}

		protected virtual void SetItem(IItemInfo profileListItem)
		{
		}
	}
}
