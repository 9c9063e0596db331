/*
 * Moves a unit from one map slot to the next, either in a straight line or along a Bezier spline.
 * It is a state machine built from five states, and Init, Run, UpdateLogic and Stop are all
 * forwarded to the current state. The states share one MovementContext with the controller. They
 * call back into the controller for geometry (position, direction and progress amount), for
 * animation and for state switches. The constructor starts in the first listed state and
 * subscribes two command-stream queries, which answer only for the context's current unit. Dispose
 * releases those subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay;
using GamePlay.Bezier;
using Network.AI;
using static Network.Server;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using static MapPoint;
using static Network.MoveData;
using Bot = Network.AI.Bot;

namespace Network.Client.Movement
{
	public class MovementController : BaseState, System.IDisposable
	{
		public const string EVENT_START_MOVEMENT = "movementController.StartMovement";
		public const string EVENT_STOP_MOVEMENT = "movementController.EndMovement";

		public const string EVENT_GET_CONTEXT = "movementController.getContext";
		public const string EVENT_GET_AMOUNT = "movementController.getAmount";

		protected BaseState _current;
		protected List<BaseState> _states;

		public MovementContext Context { get; private set; }

		public Storage Storage { get; private set; }

		private Player _player;

		private CompositeDisposable _subscriptions;

		/// <summary>
		/// One sample buffer, created once. The same array instance is passed to every
		/// SplineMovementData this controller builds.
		/// </summary>
		private SplineSample[] _splineSamples = new SplineSample[65];

		public MovementController(Player player)
		{
			// The constructor enters the first entry of this list, so IdleState must stay first.
			// GetState returns the first instance of a given type, so each state type should
			// appear once.
			_states = new List<BaseState>
			{
				new IdleState(this),
				new RunInState(this),
				new RunState(this),
				new RunOutState(this),
				new WaitingState(this)
			};
			Storage = Storage.GetStorage();
			_player = player;
			// The controller is itself a BaseState, so the inherited back-reference is pointed at
			// itself.
			_controller = this;
			Context = new MovementContext();
			// Both handlers reply only when the queried unit is this context's CurrentUnit.
			// Several controllers can listen on the same stream, and only the owner of the unit
			// answers.
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Server.Subscribe<Unit, System.Action<MovementContext>>(EVENT_GET_CONTEXT, OnGetContext),
				CommandsStreams.Main.Subscribe<Unit, System.Action<float>>(EVENT_GET_AMOUNT, OnGetAmount)
			};

			// If the list were empty, FirstOrDefault would give null. ChangeState(null) returns at
			// once while _current is still null.
			ChangeState(_states.FirstOrDefault());
		}

		public void InitializeDefaultDirection()
		{
			Context.Direction = Direction.None;
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		/// <summary>
		/// The callback is not invoked for a null unit or a foreign unit, so the caller receives no
		/// reply at all.
		/// </summary>
		private void OnGetContext(Unit unit, System.Action<MovementContext> callback)
		{
			if (unit != null && unit == Context.CurrentUnit)
			{
				callback(Context);
			}
		}

		private void OnGetAmount(Unit unit, System.Action<float> callback)
		{
			if (unit != null && unit == Context.CurrentUnit)
			{
				callback(Context.Amount);
			}
		}

		public void ChangeState<T>() where T : BaseState
		{
			ChangeState(GetState<T>());
		}

		/// <summary>
		/// Asking for the state that is already current does nothing, so its Enter is not rerun and
		/// its timers are not restarted. Otherwise the old state's Exit runs before the new state's
		/// Enter. A null state exits the current one and leaves no state active.
		/// </summary>
		private void ChangeState(BaseState state)
		{
			if (_current == state)
			{
				return;
			}
			
			if (_current != null)
			{
				_current.Exit();
			}

			_current = state;

			if (_current != null)
			{
				_current.Enter();
			}
		}

		private T GetState<T>() where T : BaseState
		{
			// Returns null when no state of type T is in the list. ChangeState then exits the
			// current state without entering another.
			return _states.Find(IsState<T>) as T;
		}

		private bool IsState<T>(BaseState state)
		{
			return state is T;
		}

		/// <summary>
		/// States call this right after ChangeState. That order delivers the parameters to the new
		/// state, for example WaitingState's timer and next state.
		/// </summary>
		public override void Init(object prarams)
		{
			if (_current != null)
			{
				_current.Init(prarams);
			}
		}

		public override void Run(MapPoint.SlotData slot)
		{
			if (_current != null)
			{
				_current.Run(slot);
			}
		}

		public override void Run(BezierSpline spline)
		{
			if (_current != null)
			{
				_current.Run(spline);
			}
		}

		public override void UpdateLogic()
		{
			if (_current != null)
			{
				_current.UpdateLogic();
			}
		}

		public override void Stop()
		{
			if (_current != null)
			{
				_current.Stop();
			}
		}

		public override MovementStates GetMovementState()
		{
			return _current.GetMovementState();
		}

		public void StartMove()
		{
			// Does nothing for a null player, which is how PlayerMovementController constructs it.
			// It also does nothing while the player is in its intro state.
			if (_player != null && _player.CurrentState != _player.IntroState)
			{
				_player.ChangeState(_player.MoveState);
			}
		}

		public void StopMove()
		{
			// Broadcasts the stop for the current unit before returning to idle.
			CommandsStreams.Server.OnNext("Unit.StopMove", Context.CurrentUnit);
			ChangeState<IdleState>();
		}

		public Player GetOpponent()
		{
			var botContoller = _player as Bot;
			return botContoller != null ? botContoller.GetOpponent() : null;
		}

		public bool IsPlayer()
		{
			return _player != null && _player.Type == Player.PlayerType.Player;
		}

		public void FreeNextSlot()
		{
			// The reserved next slot is released only for bots or in PVP mode. It is skipped when
			// it is the slot the unit already holds, and it is cleared afterwards so it is not
			// released twice.
			var isBot = _player is Bot || _player.CurrentGame.Mode == GameMode.PVP;

			if (Context.NextSlot != null && Context.NextSlot != Context.CurrentSlot && isBot)
			{
				Context.NextSlot.FreeSlot();
				Context.NextSlot = null;
			}
		}

		public Vector3 GetDirection(float t)
		{
			// With rotation updates disabled, the unit keeps its current facing.
			if (!Context.UpdateRotation)
			{
				return Context.CurrentUnit.transform.forward;
			}

			Vector3 result;

			var spline = Context.Spline;
			if (spline != null)
			{
				// Uses the spline tangent at t.
				result = spline.GetDirection(t);
			}
			else
			{
				var lastSlot = Context.CurrentSlot;
				var nextSlot = Context.NextSlot;

				// if is running out
				if (Context.IsRunOut)
				{
					var lastSlotForward = lastSlot.Transform.rotation * Vector3.forward;
					var nextSlotForward = nextSlot.Transform.rotation * Vector3.forward;
					// During run-out the facing blends from the current slot's forward to the next
					// slot's forward. At t = 0.5 the result is halfway between them.
					result = Vector3.Lerp(lastSlotForward, nextSlotForward, t);
				}
				else
				{
					// On a straight move the result is the raw, unnormalized vector from the
					// current slot to the next one, and it is the same for every t.
					result = nextSlot.Transform.position - lastSlot.Transform.position;
				}
			}

			return result;
		}

		public void UpdateAmount(float value)
		{
			Context.Amount = value;
		}

		public void UpdateOrientation(Quaternion rotation)
		{
			if (!Context.UpdateRotation)
			{
				return;
			}

			var unit = Context.CurrentUnit;

			// A standing or aiming unit takes the given rotation as is. Otherwise it faces the
			// current slot's rotation, turned +90° for Right or -90° for Left. The turn is 0°
			// while a next slot exists or the direction is None.
			if (unit.CurrentPose == Pose.Stand || unit.IsConsumableAiming)
			{
				unit.SetRotation(rotation);
			}
			else if (Context.CurrentSlot != null)
			{
				var slotPoint = Context.CurrentSlot.Point;
				var angle = Context.Direction == Direction.Right ? 90f : -90f;
				if (Context.NextSlot != null || Context.Direction == Direction.None)
				{
					angle = 0f;
				}
				var targetRotation = (Quaternion.AngleAxis(angle, Vector3.up)) * slotPoint.transform.rotation;
				// Slerp at 0.5 covers half of the remaining angle on each call, so repeated calls
				// converge on the target rotation.
				unit.transform.rotation = Quaternion.Slerp(unit.transform.rotation, targetRotation, 0.5f);
			}
		}

		public void NormilizeRotation()
		{
			if (Context.OrientationMode == OrientationType.UpDir)
			{
				Transform tr = Context.CurrentUnit.transform;
				// Keeps only the yaw, so the unit stays upright.
				Vector3 euler = tr.rotation.eulerAngles.ChangeX(0).ChangeZ(0);
				tr.rotation = Quaternion.Euler(euler);
			}
		}

		public void UpdateSpline()
		{
			// The spline is cleared first. A missing slot or a missing spline between the two
			// points therefore leaves straight-line movement. The early return skips recomputing
			// the duration.
			Context.Spline = null;

			var currentSlot = Context.CurrentSlot;
			var nextSlot = Context.NextSlot;

			if (currentSlot == null || nextSlot == null)
			{
				return;
			}
			
			var spline = currentSlot.Point.GetSpline(nextSlot.Point);
			if (spline)
			{
				SetSpline(spline, currentSlot.Transform.position, nextSlot.Transform.position);
			}

			UpdateMoveParameters();
		}

		private void SetSpline(BezierSpline spline, Vector3 start, Vector3 end)
		{
			// The spline is cloned so the shared spline is not changed. Its first and last control
			// points are then pinned to the actual slot positions.
			var controlPoints = spline.GetMath().BuildClone();
			controlPoints.SetControlPoint(0, start);
			controlPoints.SetControlPoint(controlPoints.ControlPointCount - 1, end);
			Context.Spline = new SplineMovementData(controlPoints, _splineSamples);
		}

		public void SetSpline(BezierSpline spline)
		{
			Context.Spline = new SplineMovementData(spline.GetMath().BuildClone(), _splineSamples);
			UpdateMoveParameters();
		}

		private void UpdateMoveParameters()
		{
			if (Context.Type == MoveType.FixedVelocity)
			{
				// Epsilon keeps a zero velocity from dividing by zero. Example: a path 6 units
				// long at velocity 3 gives a Duration of 2 seconds. Other move types keep whatever
				// Duration is already set.
				Context.Duration = CalculateDistance() / Mathf.Max(Mathf.Epsilon, Context.Velocity);
			}
		}

		public float CalculateDistance()
		{
			if (Context.Spline == null)
			{
				var current = Context.CurrentSlot;
				var next = Context.NextSlot;
				return Vector3.Distance(current.Transform.position, next.Transform.position);
			}

			return Context.Spline.GetLength();
		}

		public void AnimatorSetRunning(bool value)
		{
			var unit = Context.CurrentUnit;

			// The running flag is always cleared first. Passing true then either sets running
			// again for fixed-velocity moves or fires the Dash trigger when that trigger is
			// enabled.
			unit.SetIsRunning(false);
			
			if (!value)
			{
				return;
			}
			
			if (Context.Type == MoveType.FixedVelocity)
			{
				unit.SetIsRunning(true);
			}
			else if (Context.EnableDashTrigger)
			{
				unit.SetAnimatorTrigger("Dash");
			}
		}

		// return pos on spline for the player pos
		public float GetAmount()
		{
			var spline = Context.Spline;
			var playerPos = Context.CurrentUnit.transform.position;

			if (spline != null)
			{
				// On a spline, the result is the time of the sample nearest to the unit.
				return BezierSpline.GetTimeForNearPoint(playerPos, spline.Samples);
			}

			var slot = Context.CurrentSlot.Transform.position;
			var nextSlot = Context.NextSlot.Transform.position;
			var slotDir = (nextSlot - slot);
			var slotdirNorm = slotDir.normalized;

			// On a straight move, the unit's offset is projected onto the slot segment. Example:
			// with slots 10 apart and the unit 4 along, amount is 4 and the result is 0.4. A unit
			// behind the start gives 0, and one past the end is clamped to 1.
			var amount = Vector3.Dot(slotdirNorm, playerPos - slot);
			if (amount <= 0)
			{
				return 0;
			}

			return Mathf.Clamp01(amount / slotDir.magnitude);
		}

		public Vector3 GetPosition(float t)
		{
			Vector3 position;

			var spline = Context.Spline;
			if (spline != null)
			{
				position = spline.GetPosition(t);
			}
			else
			{
				var currentSlot = Context.CurrentSlot.Transform.position;
				var nextSlot = Context.NextSlot.Transform.position;
				position = Vector3.Lerp(currentSlot, nextSlot, t);
			}

			return position;
		}

		public float GetTime()
		{
			// Gives the time remaining. Example: Duration 2 and Amount 0.25 give 1.5 seconds.
			// RunState uses this as its timer, so a move resumed partway takes only the
			// proportional time.
			return Context.Duration * (1f - Context.Amount);
		}

		public void SetAnimatorOrientation(int direction)
		{
			Context.CurrentUnit.SetAnimatorOrientation(direction); 
		}

		public void UpdatePlayerAnimatorOrientation(float amount)
		{
			var transform = Context.CurrentUnit.transform;
			// The dot product of the unit's facing and the path direction is turned into 1 -
			// max(0, dot). That is 0 when the unit faces along the path and 1 when it faces
			// perpendicular or backward. Example: 60° off the path gives dot 0.5 and an
			// orientation of 0.5.
			var dot = Vector3.Dot((transform.rotation * Vector3.forward).normalized, GetDirection(amount).normalized);

			dot = 1 - Mathf.Max(0f, dot);

			float sign = Context.Direction == Direction.Left ? -1f : 1f;
			
			// multiply orientation on -1 if left direction, equal to 1 in otherwise
			Context.CurrentUnit.SetAnimatorFloat("Orientation" , dot * sign);
		}
	}
}
