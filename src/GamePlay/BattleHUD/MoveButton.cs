/*
 * Near-range move button: it sets the Consumable animator flag when a sphere is exactly one move
 * away, and clears that flag on reset.
 */
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Assets.Scripts.Common;

namespace GamePlay.BattleHUD
{
	public class MoveButton : MoveButtonBase
	{
		protected override bool UpdateForCollectable(int movementsCount)
		{
			if (movementsCount == 1)
			{
				_animator.SetBool("Consumable", true);
				return true;
			}
			else
			{
				return false;
			}
		}

		protected override void Reset()
		{
			base.Reset();
			_animator.SetBool("Consumable", false);
		}
	}
}
