using GamePlay.Bezier;

namespace Network.Client.Movement
{
	/// <summary>
	/// The unit stands on its slot. A run starts from here: to a slot along the path between the
	/// points, or along a given spline.
	/// </summary>
	public class IdleState : BaseState
	{
		public IdleState(MovementController controller) : base(controller) { }

		public override void Enter()
		{
			var context = _controller.Context;
			// The controller enters this state once before it has a unit; nothing has moved then.
			if (context != null && context.CurrentUnit != null)
			{
				CommandsStreams.Server.OnNext(MovementController.EVENT_STOP_MOVEMENT, context.CurrentUnit, context);
			}
		}

		public override void Run(MapPoint.SlotData slot)
		{
			var context = _controller.Context;
			context.NextSlot = slot;
			context.Amount = 0f;
			_controller.UpdateSpline();
			StartRun();
		}

		public override void Run(BezierSpline spline)
		{
			_controller.Context.Amount = 0f;
			_controller.SetSpline(spline);
			StartRun();
		}

		private void StartRun()
		{
			var context = _controller.Context;
			_controller.StartMove();
			_controller.ChangeState<RunInState>();
			CommandsStreams.Server.OnNext(MovementController.EVENT_START_MOVEMENT, context.CurrentUnit, context);
		}

		public override MovementStates GetMovementState()
		{
			return MovementStates.Idle;
		}
	}
}
