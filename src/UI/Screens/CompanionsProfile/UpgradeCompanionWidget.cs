/*
 * Companion version of the upgrade widget: it plays a tap animation after a successful upgrade and
 * maps the money and max-level flags onto animator parameters. After each upgrade click it also
 * sends an ally upgrade sound command that carries the current companion id.
 */
using ServerSide;
using UI.Screens.WeaponUpgrade;
using UnityEngine;
using UnityEngine.Serialization;
using Yarx;

namespace UI.Screens.CompanionsProfile
{
	public class UpgradeCompanionWidget : UpgradeItemWidget
	{
		[SerializeField]
		private Animator _animator;

		protected override void OnUpgradeSuccess()
		{
			_animator.SetTrigger("OnTap");
		}

		protected override void UpdateAnimatorState(bool hasEnoughMoney, bool isMaxLevel)
		{
			_animator.SetBool("isMaxed", isMaxLevel);
			// A maxed companion ends at state 1. Otherwise the next line overwrites the state with
			// 3 when money is short or 0 when the upgrade is affordable; for example, not maxed
			// and short of money ends at 3.
			_animator.SetInteger("ProfileAllieState", (!isMaxLevel) ? 0 : 1);
			if (!isMaxLevel)
			{
				_animator.SetInteger("ProfileAllieState", (!hasEnoughMoney) ? 3 : 0);
			}
		}

		public override void OnUpgradeClick()
		{
			base.OnUpgradeClick();
			CommandsStreams.Main.OnNext("SoundManager.EventAllyUpgradeClickSound", UserInfo.GetUserInfo().CompanionId.CurrentValue);
		}
	}
}
