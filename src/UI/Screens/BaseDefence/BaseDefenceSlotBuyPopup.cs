/*
 * Popup for buying a base defence slot. Its context supplies a title, the slot id as text and a
 * price, and the animator's HaveRes flag shows whether the user can pay. A click either sends the
 * purchase command and goes back, or opens the not-enough-resources screen or the bank.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.Commands;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Screens.BaseDefence
{
	[UiScreen(Type = ScreenType.BaseDefenceSlotBuyPopup)]
	public class BaseDefenceSlotBuyPopup : MonoBehaviour, IInitWithContext
	{
		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private Text _title;
		[SerializeField]
		private ResourceItem _item;
		private UserInfo.MoneyCount _price;
		private int _slotId;

		public void InitWithContext(object context)
		{
			// Expects at least two strings: the title first, then the slot id; int.Parse throws if
			// the id is not numeric.
			var texts = context.GetFromContext<string[]>();
			_title.text = texts[0];
			_slotId = int.Parse(texts[1]);
			_price = context.GetFromContext<UserInfo.MoneyCount>();
			_item.Initialize(_price.MoneyType.Code, _price.Count.CurrentValue, true);

			UpdateAnimator();
		}

		[UsedImplicitly]
		// ReSharper disable once UnusedMember.Global
		public void OnClick()
		{
			var haveMoney = UserInfo.GetUserInfo().IsEnoughMoney(_price.Code, _price.Count.CurrentValue);
			if(haveMoney)
			{
				// The command is given the slot id plus one, so slot 0 is sent as 1.
				GameCommandBase baseSlotCommand = new BuyBaseSlotCommand(_slotId + 1);
				CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", baseSlotCommand);
				CommandsStreams.Main.OnNext("UIManager.back");
			}
			else if(!_price.Code.Equals("2"))
			{
				// Any currency code other than "2" opens the shortage screen, which calls
				// UpdateAnimator back; code "2" opens the bank instead.
				var context = Utils.WrapToContext(new List<UserInfo.MoneyCount>
				                                  {
					                                  _price,
				                                  });
				UIManager.FlowScreen(ScreenType.NotEnoughResources, context, false, UpdateAnimator);
			}
			else
			{
				UIManager.OpenScreen(ScreenType.Bank, new object());
			}
		}

		public void UpdateAnimator()
		{
			var haveMoney = UserInfo.GetUserInfo().IsEnoughMoney(_price.Code, _price.Count.CurrentValue);
			_animator.SetBool("HaveRes", haveMoney);
		}
	}
}
