/*
 * Carries the unit along the path. The remaining time from GetTime counts down, and progress is 1
 * minus the remaining fraction of Duration. An optional acceleration curve reshapes that progress
 * for the position only. On arrival the held slot advances and the state changes to RunOutState.
 */
using UI;
using UnityEngine;
using static MapPoint;
using static Network.MoveData;
using static Network.Client.Movement.MovementController;

namespace Network.Client.Movement
{
	public class RunState : BaseState
	{
		private float _timer;
		
		public RunState(MovementController controller) : base(controller) { }

		public override void Enter()
		{
			_controller.AnimatorSetRunning(true);
			// Resuming a partly finished move takes only the remaining time.
			_timer = _controller.GetTime();
		}

		public override void Exit()
		{
			_controller.AnimatorSetRunning(false);
		}

		public override void UpdateLogic()
		{
			var context = _controller.Context;
			
			var unit = context.CurrentUnit;
			var tr = unit.transform;

			_timer -= ServerSide.Time.GameTime.DeltaTime;
			// Example: Duration 2 with 0.5 seconds left gives t = 0.75. A duration near zero gives
			// 1 immediately.
			float t = context.Duration > Mathf.Epsilon ? 1f - Mathf.Clamp01(_timer / context.Duration) : 1f;

			// Amount is stored before the curve is applied, so it stays a linear time fraction for
			// GetTime.
			_controller.UpdateAmount(t);
			if (context.Acceleration != null)
			{
				t = context.Acceleration.Evaluate(t);
			}

			tr.position = _controller.GetPosition(Mathf.Clamp01(t));

			if (context.Strafe)
			{
				var opponent = _controller.GetOpponent();

				if (_controller.IsPlayer())
				{
					_controller.UpdatePlayerAnimatorOrientation(t);
				}
				else if (opponent != null && opponent.CurrentUnit != null)
				{
					tr.LookAt(opponent.CurrentUnit.transform.position);
				}
			}
			else
			{
				var fromRotation = tr.rotation;
				var position = tr.position + _controller.GetDirection(t);
				tr.LookAt(position);
				// Slerp at 0.4 smooths the turn toward the path direction.
				tr.rotation = Quaternion.Slerp(fromRotation, tr.rotation, 0.4f);
			}

			_controller.NormilizeRotation();

			if (_timer <= 0f)
			{
				if (context.NextSlot != null)
				{
					if (context.CurrentSlot != context.NextSlot)
					{
						// Releases the slot being left, unless it is the same slot as the
						// destination.
						context.CurrentSlot.FreeSlot();
					}

					context.CurrentSlot = context.NextSlot;
					context.NextSlot = null;
				}

				_controller.ChangeState<RunOutState>();
			}
			else if (_timer <= unit.BrakeDuration)
			{
				// Braking stops the running animation once the remaining time is within the unit's
				// BrakeDuration. Exit clears it again.
				_controller.AnimatorSetRunning(false);
			}
		}

		public override void Stop()
		{
			_controller.ChangeState<RunOutState>();
		}

		public override MovementStates GetMovementState()
		{
			return MovementStates.Run;
		}
	}
}
