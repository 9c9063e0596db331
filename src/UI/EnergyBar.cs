/*
 * Money bar fixed to the currency chosen in the inspector, passed on as its numeric code.
 */
using ServerSide;
using UnityEngine;

namespace UI
{
	class EnergyBar: MoneyBarBase
	{
		[SerializeField]
		private AdminInfo.CommonMoneyCodes _moneyCode;
		protected override void Init()
		{
			base.Init();
			var code = ((int) _moneyCode).ToString();
			ChangeCode(code, true);
		}
	}
}
