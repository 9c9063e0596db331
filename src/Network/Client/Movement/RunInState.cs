/*
 * Opens a move. It turns the unit from its current facing toward the path direction, or toward the
 * opponent when strafing. It then waits the context's WaitTime and moves on to WaitingState if a
 * prepare time is set, otherwise to RunState. Stop releases the reserved slot and goes to
 * RunOutState.
 */
using UnityEngine;
using static Assets.Scripts.Common.Utils;

namespace Network.Client.Movement
{
	public class RunInState : BaseState
	{
		private float _timer;
		private float _waitTime;

		private Quaternion _startRotation;
		private Quaternion _endRotation;
		
		private float _duration;

		public RunInState(MovementController controller) : base(controller) { }

		public override void Enter()
		{
			MovementContext context = _controller.Context;

			// The progress along the path is recorded, so RunState's timer covers only the part
			// that remains.
			_controller.UpdateAmount(_controller.GetAmount());

			Transform tr = context.CurrentUnit.transform;

			_startRotation = tr.rotation;
			// The target rotation is found with LookAt, and the start rotation is then restored.
			// Facing changes happen in UpdateLogic.
			tr.LookAt(tr.position + _controller.GetDirection(ServerSide.Time.GameTime.DeltaTime));
			_endRotation = tr.rotation;

			tr.rotation = _startRotation;
			// With an Epsilon duration, t is 0 on the first update and reaches 1 once the timer
			// has been decremented, so the turn completes almost at once.
			_duration = Mathf.Epsilon;
			
			_waitTime = context.WaitTime;
			_timer = _duration + _waitTime;
		}

		public override void UpdateLogic()
		{
			MovementContext context = _controller.Context;
			// The timer covers both the turn and the wait. Only the part above _waitTime drives t.
			float t = Mathf.Clamp01(1 - ((_timer - _waitTime) / _duration));
			
			Unit unit = context.CurrentUnit;
			Transform tr = unit.transform;
			
			if (context.Strafe)
			{
				var opponent = _controller.GetOpponent();
				if (opponent != null && opponent.CurrentUnit != null)
				{
					tr.LookAt(opponent.CurrentUnit.transform.position);
				}
			}
			else
			{
				tr.rotation = Quaternion.Lerp(_startRotation, _endRotation, t);
			}
			
			_controller.NormilizeRotation();

			// wait, then start move
			if (_timer <= 0f)
			{
				// if has prepare time than change state to waiting state.
				// else change state to running state.
				if (context.MovementPrepareTime > 0f)
				{
					_controller.ChangeState<WaitingState>();
					// Init follows ChangeState so the WaitingState receives Run as its next state
					// and the prepare time as its timer.
					_controller.Init(WrapToContext(MovementStates.Run, context.MovementPrepareTime));
				}
				else
				{
					_controller.ChangeState<RunState>();
				}
			}
			else
			{
				_timer -= ServerSide.Time.GameTime.DeltaTime;
			}
		}

		public override void Stop()
		{
			_controller.FreeNextSlot();
			_controller.ChangeState<RunOutState>();
		}

		public override MovementStates GetMovementState()
		{
			return MovementStates.RunIn;
		}
	}
}
