/*
 * Fills a localized bonus label, passing the amount and the money type code as phrase parameters,
 * in that order.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare.Assault
{
	public class CoopDominationBonusInfo : MonoBehaviour
	{
		public SetPhrase _bonusValue;

		public void Init(ServerData.MoneyType moneyType, int value)
		{
			object[] localizationParams =
			{
				value.ToString(),
				moneyType.Code.ToString()
			};
			_bonusValue.UpdatePhrase(localizationParams);
		}
	}
}
