/*
 * Fills the fight exit splash with the user's balances for the money types flagged for this
 * screen. The types are ordered with two fixed codes first and the rest by their Ord. Slots left
 * over are hidden, and the animator Type is set to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide;
using UI.Screens.SplashScreen;
using UnityEngine;

namespace UI.Screens.FightExit
{
	[UiScreen(Type = ScreenType.FightExit)]
	public class FightExitScreen : AbstractSplashScreen
	{
		[SerializeField]
		private GameObject _itemsRoot;

		[SerializeField]
		private Animator _animator;

		protected override ScreenType ScreenType
		{
			get
			{
				return ScreenType.FightExit;
			}
		}

		protected override void Initialize(object context)
		{
			IEnumerable<MoneyType> intersect = from moneyType in Storage.GetStorage().MoneyTypes.Values
				where moneyType.ShowInFightExitScreen
				select moneyType;
			// ToDictionary throws if two entries share a money type, so the user's money list must
			// hold one entry per type.
			Dictionary<MoneyType, UserInfo.MoneyCount> moneyByType = UserInfo.GetUserInfo().Money.ToDictionary((UserInfo.MoneyCount money) => money.MoneyType);
			List<MoneyType> rewards = intersect.Intersect(moneyByType.Keys).OrderBy(GetMoneyOrder).ToList();
			// Slots are collected including inactive ones.
			FightExitScreenItem[] items = _itemsRoot.GetComponentsInChildren<FightExitScreenItem>(true);
			int i = 0;
			// Only as many rewards as there are slots are shown, and extra rewards are dropped.
			// Example: 5 rewards and 3 slots fill all 3; 2 rewards and 3 slots fill 2 and hide the
			// third.
			int filledCount = Math.Min(rewards.Count, items.Length);
			for (; i < filledCount; i++)
			{
				MoneyType type = rewards[i];
				UserInfo.MoneyCount value = moneyByType[type];
				items[i].Initialize(value);
			}
			for (int j = rewards.Count; j < items.Length; j++)
			{
				items[j].gameObject.SetActive(false);
			}
			_animator.SetInteger("Type", 1);
		}

		private int GetMoneyOrder(MoneyType moneyType)
		{
			switch (moneyType.Code)
			{
			case AdminInfo.MONEY_CODE_BIO:
				return 0;
			case AdminInfo.MONEY_CODE_GEM:
				return 1;
			default:
				// Adding 2 places other types after the two fixed codes as long as their Ord is
				// not negative.
				return moneyType.Ord + 2;
			}
		}
	}
}
