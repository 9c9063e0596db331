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
			float num = GamePlay.PlayerMovementManager.Get().AmountByAngle(bot.CurrentAngle);
			// Random.Range accepts the bounds in either order, so MaxAmount below MinAmount still
			// works.
			float min = Random.Range(MaxAmount, MinAmount);
			float num2 = num - min;
			float num3 = num + min;
			// A side is allowed only if the target stays in [-1, 1]; when both are, a coin flip
			// decides, and when neither is, it goes left.
			bool flag = num2 >= -1f;
			bool flag2 = num3 <= 1f;
			if (flag && flag2 && Random.value > 0.5f)
			{
				flag = false;
			}
			if (flag)
			{
				_target = num2;
				_direction = MoveData.Direction.Right;
			}
			else
			{
				_target = num3;
				_direction = MoveData.Direction.Left;
			}
			return float.PositiveInfinity;
		}

		public override void Invoke(Bot bot)
		{
			bot.MoveByDirection(_direction);
			GamePlay.PlayerMovementManager playerMovementManager = GamePlay.PlayerMovementManager.Get();
			float num = playerMovementManager.AmountByAngle(bot.CurrentAngle);
			// Stops once the amount passes the target in the chosen direction.
			if ((_direction == MoveData.Direction.Left && num >= _target) || (_direction == MoveData.Direction.Right && num <= _target))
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
