/*
 * Moves a bot sideways along the movement path until its path amount reaches a target, then sets
 * its slot to index 0 or 1 and stops the action. BeginInvoke chooses direction and target, Invoke
 * moves and turns the bot each call, and LastInvoke halts movement.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;

namespace Network.AI
{
	[Serializable]
	public class AllyMoveAction: ActionBase 
	{
		public bool Strafe;
		public float CoverThreshold = 0.1f;
		private float _target;

		private MoveData.Direction _direction;

		public override float BeginInvoke(Bot bot)
		{
		    var amountByAngle = GamePlay.PlayerMovementManager.Get().AmountByAngle(bot.CurrentAngle);
			_direction = GetRandomDirection(amountByAngle);
			return float.PositiveInfinity;
		}

		private MoveData.Direction GetRandomDirection(float angle)
		{
			var doubleThresh = 2f*CoverThreshold;
			// With CoverThreshold 0.1 an amount at or below -0.8 goes Left to 0.05 and one at or
			// above 0.8 goes Right to -0.05; between them a coin flip sends the bot to 1 or -1.
			if (angle <= (-1 + doubleThresh))
			{
				_target = CoverThreshold*0.5f;
				return MoveData.Direction.Left;
			}

			if (angle >= (1 - doubleThresh))
			{
				_target = -CoverThreshold*0.5f;
				return MoveData.Direction.Right;
			}

			return UnityEngine.Random.value > 0.5 ? Left() : Right();
		}

		private MoveData.Direction Right()
		{
		    _target = -1;
		    return MoveData.Direction.Right;
		}

		private MoveData.Direction Left()
		{
		    _target = 1;

		    return MoveData.Direction.Left;
		}


        public override void Invoke(Bot bot)
		{
			bot.MoveByDirection(_direction);
			var pathProxy = GamePlay.PlayerMovementManager.Get();
			var botTransform = bot.CurrentUnit.transform;
			// Strafing faces the opponent and sets animator orientation 1 for left, -1 for right;
			// otherwise the bot turns 90 degrees off the path rotation, keeping only yaw.
			if (Strafe)
			{
				var opponent = bot.GetOpponent();
				if (opponent != null && opponent.CurrentUnit != null)
				{
					botTransform.LookAt(opponent.CurrentUnit.transform.position);
				}
				bot.CurrentUnit.SetAnimatorOrientation(_direction == MoveData.Direction.Left ? 1 : -1);
			}
			else
			{
				var q = pathProxy.GetRotation(bot.CurrentAngle);
				q = Quaternion.Euler(0, _direction == MoveData.Direction.Left ? -90f : 90f, 0) * q;
				var euler = q.eulerAngles.ChangeX(0).ChangeZ(0);
				botTransform.rotation = Quaternion.Euler(euler);
			}

			var amount = pathProxy.AmountByAngle(bot.CurrentAngle);
			if (_direction == MoveData.Direction.Left && amount >= _target)
			{
				bot.CurrentSlot = bot.CurrentSlot.Point.GetSlotByIndex(0);
				bot.StopAction();
			}
			else if (_direction == MoveData.Direction.Right && amount <= _target)
			{
				bot.CurrentSlot = bot.CurrentSlot.Point.GetSlotByIndex(1);
				bot.StopAction();
			}
		}

		public override void LastInvoke(Bot bot)
		{
			bot.MoveByDirection(MoveData.Direction.None);
		}
	}
}
