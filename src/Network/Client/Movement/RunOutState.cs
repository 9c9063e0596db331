/*
 * Settles the unit after a run. It counts down 0.2 seconds, or nothing when the context asks to
 * skip this. It then waits MovementExitTime in WaitingState before going idle, or stops straight
 * away if no exit time is set. Stop is ignored here.
 */
using Assets.Scripts.Common;
using GamePlay.Bezier;
using UnityEngine;

namespace Network.Client.Movement
{
	public class RunOutState : BaseState
	{
		public const float DURATION = 0.2f;

		private float _timer;
		
		public RunOutState(MovementController controller) : base(controller) { }

		public override void Enter()
		{
			var context = _controller.Context;
			
			_timer = context.IgnorExitDuration ? 0f : DURATION;
			// Set on entry, so GetDirection uses the slot-to-slot facing blend rather than the
			// path direction.
			context.IsRunOut = true;
			// The skip flag applies to one run-out only and is cleared as soon as it is read.
			context.IgnorExitDuration = false;
		}

		public override void UpdateLogic()
		{
			_timer -= ServerSide.Time.GameTime.DeltaTime;
			if (_timer <= 0)
			{
				var context = _controller.Context;
				if (context.MovementExitTime > 0)
				{
					_controller.ChangeState<WaitingState>();
					_controller.Init(Utils.WrapToContext(MovementStates.Idle, context.MovementExitTime));
				}
				else
				{
					_controller.StopMove();
				}
			}
		}

		public override void Stop()
		{ }

		public override MovementStates GetMovementState()
		{
			return MovementStates.RunOut;
		}
	}
}
