using GamePlay.Bezier;

namespace Network.Client.Movement
{
	/// <summary>
	/// One state of the movement state machine. The defaults do nothing, so a state overrides
	/// only what it reacts to.
	/// </summary>
	public abstract class BaseState
	{
		protected MovementController _controller;

		protected BaseState()
		{
		}

		protected BaseState(MovementController controller)
		{
			_controller = controller;
		}

		public virtual void Enter()
		{
		}

		public virtual void Exit()
		{
		}

		/// <summary>
		/// Takes the state's parameters, packed with Utils.WrapToContext.
		/// </summary>
		public virtual void Init(object prarams)
		{
		}

		public virtual void Run(MapPoint.SlotData slot)
		{
		}

		public virtual void Run(BezierSpline spline)
		{
		}

		public virtual void UpdateLogic()
		{
		}

		public virtual void Stop()
		{
		}

		public abstract MovementStates GetMovementState();
	}
}
