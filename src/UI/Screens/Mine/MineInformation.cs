/*
 * Fills a mine panel with the mine's speed, its level capacity and the space still free. It builds
 * on the base class's setup of the mine info, the skills and the subscription set. Speed and level
 * capacity are written once during initialization. The free-space label and its icon are rewritten
 * each time the mined count emits, and the base class releases that subscription when the panel is
 * disabled.
 */
using System;
using ServerData;
using ServerSide;
using UI.Screens.Mine;
using UI.Screens.Mine.Drones;
using Common.Scheduler;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using ServerSide.UserInfoComponents;
using Assets.Scripts.Common;

namespace UI.Screens.Mine
{
	public class MineInformation : MineScreenComponentBase
	{
		[SerializeField] protected Text _mineSpeed;
		[SerializeField] protected Text _mineLevelCapacity;
		[SerializeField] protected Image _mineLevelCapacityIcon;
		[SerializeField] protected Text _mineCapacity;
		[SerializeField] protected Image _mineCapacityIcon;

		public override void Intialize(
			Storage storage,
			UserInfo userInfo,
			GlobePoints globePoints,
			UnityBehavior<MineScreenState> mineState)
		{
			base.Intialize(storage, userInfo, globePoints, mineState);

			// Speed is rounded to a whole number before display, e.g. 4.6 shows as 5.
			var mineSpeed = Mathf.RoundToInt(_mineSkillsContainer.GetMineSpeed(_mineInfo.MoneyCode));
			var mineCapacity = _mineSkillsContainer.GetMineCapacity(_mineInfo.MoneyCode);

			_mineSpeed.text = mineSpeed.ToString();
			_mineLevelCapacity.text = mineCapacity.ToString();
			_mineLevelCapacityIcon.sprite = Money.GetMoneySprite(storage, _mineInfo.MoneyCode);

			_subscriptions.Add(_mineInfo.MinedCount.Subscribe(_ =>
			{
				// Free space is capacity minus mined minus reserved, e.g. 100 - 30 - 10 shows 60.
				// Reserved is read only when MinedCount emits, so a change to Reserved alone does
				// not refresh the label.
				var capacity = _mineInfo.Capacity - _mineInfo.MinedCount.CurrentValue - _mineInfo.Reserved.CurrentValue;
				_mineCapacity.text = capacity.ToString();
				_mineCapacityIcon.sprite = Money.GetMoneySprite(storage, _mineInfo.MoneyCode);
			}));
		}
	}
}
