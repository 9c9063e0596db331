/*
 * Extends the mine information panel by also setting the stolen-resource icon to the mine's money
 * sprite, once the base setup has resolved the mine.
 */
using ServerData;
using ServerSide;
using UI.Screens.Mine;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Mine
{
	public class MineUnderAttackInfo : MineInformation
	{
		[SerializeField] protected Image _mineStolenIcon;

		public override void Intialize(
			Storage storage,
			UserInfo userInfo,
			GlobePoints globePoints,
			UnityBehavior<MineScreenState> mineState)
		{
			base.Intialize(storage, userInfo, globePoints, mineState);

			_mineStolenIcon.sprite = Money.GetMoneySprite(storage, _mineInfo.MoneyCode);
		}
	}
}
