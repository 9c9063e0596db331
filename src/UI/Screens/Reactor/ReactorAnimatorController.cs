/*
 * Maps reactor upgrade state to the animator's State integer: 3 at max level, which takes
 * priority, 1 when the user's level is too low to upgrade, and 0 otherwise.
 */
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.Reactor
{
	public class ReactorAnimatorController : MonoBehaviour
	{
		[SerializeField] private Animator _animator;
		
		public void UpdateState(ReactorController reactorController)
		{
			bool isMaxLevel = reactorController.IsMaxLevel();
			if (isMaxLevel)
			{
				_animator.SetInteger("State", 3);
				return;
			}
			bool isUserLevelEnough = reactorController.IsUserLevelEnoughToUpgrade();
			if (isUserLevelEnough == false)
			{
				_animator.SetInteger("State", 1);
				return;
			}
			_animator.SetInteger("State", 0);
		}
	}
}
