/*
 * Holds the unit for a timer set through Init, then enters RunState or stops to idle. Init reads
 * the timer and then the next state from parameters that the other states pack with WrapToContext,
 * in that order. The running animation is on only while waiting to run.
 */
using Assets.Scripts.Common;
using UI;
using ServerSide.Time;
using static Assets.Scripts.Common.Utils;

namespace Network.Client.Movement
{
	public class WaitingState : BaseState
	{
		private float _timer;
		private MovementStates _nextState;

		public WaitingState(MovementController controller) : base(controller) { }

		public override void Init(object prarams)
		{
			prarams.GetFromContext(ref _timer);
			prarams.GetFromContext(ref _nextState);

			_controller.AnimatorSetRunning(_nextState == MovementStates.Run);
		}

		public override void UpdateLogic()
		{
			// The check comes before the decrement, so a timer of zero or less leaves on the first
			// update.
			if(_timer <= 0f)
			{
				if (_nextState == MovementStates.Run)
				{
					_controller.ChangeState<RunState>();
				}
				else
				{
					_controller.StopMove();
				}	
			}
			
			_timer -= GameTime.DeltaTime;
		}

		public override void Stop()
		{
			_controller.FreeNextSlot();
			_controller.ChangeState<RunOutState>();
		}

		public override MovementStates GetMovementState()
		{
			return MovementStates.Waiting;
		}
	}
}
