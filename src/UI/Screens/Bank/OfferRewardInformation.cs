/*
 * Shows a bank item's money bonus as an icon and an amount, and hides both when the item has no
 * money bonus. For any currency other than gems, the amount is multiplied by the user's current
 * reward multiplier and rounded down.
 */
using ServerData;
using static ServerData.Money;
using ServerSide;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using UIExtension.Mono;

namespace UI.Screens.Bank
{
	public class OfferRewardInformation : MonoBehaviour
	{
		[SerializeField]
		private Image _resourcePicture;
		[SerializeField]
		private Text _amountLabel;

		public void Init(ServerData.BankItem bankItem)
		{
			var premiumMoney = bankItem.FindMoneyBonus();
			if (premiumMoney != null)
			{
				_resourcePicture.sprite = premiumMoney.MoneyType.LoadSmallIconSprite();
				_resourcePicture.gameObject.SetActive(true);
				_amountLabel.text = GetMoneyCount(premiumMoney).ToString();
				_amountLabel.gameObject.SetActive(true);
			}
			else
			{
				_resourcePicture.gameObject.SetActive(false);
				_amountLabel.gameObject.SetActive(false);
			}
		}

		private int GetMoneyCount(MoneyStruct moneyBonus)
		{
			var amount = moneyBonus.Money;
			// Gems keep their raw amount. Other money types are multiplied and then floored: 150
			// at a multiplier of 1.5 gives 225, and 150 at 1.25 gives 187.5, which is floored to
			// 187.
			if (moneyBonus.MoneyType.Code != AdminInfo.MONEY_CODE_GEM)
			{
				//Только вычисляем мультипликатор для монет
				var multiplier = ServerSide.UserInfo.GetUserInfo().GetCurrentRewardMultiplier();
				amount = Mathf.FloorToInt(amount * multiplier);
			}

			return amount;
		}


	}
}
