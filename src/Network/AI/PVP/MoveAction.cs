/*
 * Moves a PVP bot sideways by a random amount within a range of -1 to 1, which
 * PlayerMovementManager derives from the bot's angle. BeginInvoke picks the step and direction,
 * Invoke keeps moving until the target amount is reached, and LastInvoke stops the movement.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Network.AI.PVP
{
	[System.Serializable]
	public class MoveAction : ActionBase
	{
		[Range(0f, 1f)]
		public float MinAmount = 1f;

		[Range(0f, 1f)]
		public float MaxAmount;

		private float _target;

		private MoveData.Direction _direction;

		public override float BeginInvoke(Bot bot)
		{
			float currentAmount = GamePlay.PlayerMovementManager.Get().AmountByAngle(bot.CurrentAngle);
			// Example: at 0.8 with a step of 0.5, the right target is 0.3 and the left is 1.3.
			// Left exceeds 1, so the bot moves right.
			float min = Random.Range(MaxAmount, MinAmount);
			float rightTarget = currentAmount - min;
			float leftTarget = currentAmount + min;
			bool moveRight = rightTarget >= -1f;
			bool canMoveLeft = leftTarget <= 1f;
			// When both directions fit, a coin flip may pick left; if neither fits, the bot also
			// goes left.
			if (moveRight && canMoveLeft && Random.value > 0.5f)
			{
				moveRight = false;
			}
			if (moveRight)
			{
				_target = rightTarget;
				_direction = MoveData.Direction.Right;
			}
			else
			{
				_target = leftTarget;
				_direction = MoveData.Direction.Left;
			}
			return float.PositiveInfinity;
		}

		public override void Invoke(Bot bot)
		{
			bot.MoveByDirection(_direction);
			GamePlay.PlayerMovementManager playerMovementManager = GamePlay.PlayerMovementManager.Get();
			float currentAmount = playerMovementManager.AmountByAngle(bot.CurrentAngle);
			if ((_direction == MoveData.Direction.Left && currentAmount >= _target) || (_direction == MoveData.Direction.Right && currentAmount <= _target))
			{
				bot.StopAction();
			}
		}

		public override void LastInvoke(Bot bot)
		{
			bot.MoveByDirection(MoveData.Direction.None);
		}
	}

	[AddComponentMenu("AI/PVP Move Action")]
	public class MoveActionDescription : ActionDescription
	{
		public MoveAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
