/*
 * Fills a price label, and optionally a currency icon, for an offer. The price comes either from a
 * store product's localized price or from an in-game currency amount. With isDiscount the discount
 * SKU or discount price is used, otherwise the regular SKU or price. In both cases a SKU wins over
 * a resource price. Both outputs are cleared at the start, so a missing product leaves the label
 * empty and the icon hidden.
 */
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.UserInfoComponents;
using Tools.MRGS;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
	public class SpecialOfferPrice : MonoBehaviour
	{
		[SerializeField]
		private Text _label;

		[SerializeField]
		private Image _icon;

		public void Init(ServerData.Offers offer, bool isDiscount)
		{
			ServerSide.UserInfo userInfo = ServerSide.UserInfo.GetUserInfo();
			_icon.gameObject.SetActive(value: false);
			_label.text = string.Empty;
			if (isDiscount)
			{
				if (Utils.IsNonEmpty(offer.DiscountSku))
				{
					// LastOrDefault: if several bank products share the SKU, the last one is used.
					// If none matches, nothing is set.
					SpecialOfferBankItem discountBankItem = userInfo.SpecialOffers.AvailableBankProducts.LastOrDefault((SpecialOfferBankItem item) => item.Sku == offer.DiscountSku);
					if (discountBankItem != null)
					{
						SetBankPayment(discountBankItem);
					}
				}
				else if (offer.DiscountPrice.Count > 0)
				{
					// Only the first discount price entry is shown.
					SetResourcePayment(offer.DiscountPrice[0].Data);
				}
				else
				{
					Debug.LogError(Utils.F("No discount price for offer {0}", offer.Id));
				}
			}
			else if (Utils.IsNonEmpty(offer.Sku))
			{
				// Find returns the first match or null, and SetBankPayment turns null into an
				// empty label.
				SpecialOfferBankItem bankItem = userInfo.SpecialOffers.AvailableBankProducts.Find((SpecialOfferBankItem item) => item.Sku == offer.Sku);
				SetBankPayment(bankItem);
			}
			else if (offer.Price.Count > 0)
			{
				// Only the first regular price entry is shown.
				SetResourcePayment(offer.Price[0].Data);
			}
			else
			{
				Debug.LogError(Utils.F("No price for offer {0}", offer.Id));
			}
		}

		private void SetBankPayment(SpecialOfferBankItem offerBankItem)
		{
			// Empty text when there is no product or the product has no StorageItem.
			_label.text = ((offerBankItem != null && offerBankItem.StorageItem != null) ? offerBankItem.LocalizedPrice : string.Empty);
		}

		private void SetResourcePayment(ServerData.Money.MoneyStruct money)
		{
			_label.text = money.Money.ToString();
			_icon.sprite = StorageAtlasExt.LoadSmallIconSprite(money.MoneyType);
			_icon.gameObject.SetActive(value: true);
		}
	}
}
