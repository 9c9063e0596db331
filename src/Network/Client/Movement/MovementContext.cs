using UnityEngine;

namespace Network.Client.Movement
{
	/// <summary>
	/// What the movement states share: the unit, the slots it moves between, the path and how it
	/// is run.
	/// </summary>
	public class MovementContext
	{
		public MovementContext()
		{
			UpdateRotation = true;
		}

		public Unit CurrentUnit { get; set; }
		public MapPoint.SlotData CurrentSlot { get; set; }
		public MapPoint.SlotData NextSlot { get; set; }

		/// <summary>
		/// Path between the slots; null for a straight line.
		/// </summary>
		public SplineMovementData Spline { get; set; }

		public MoveType Type { get; set; }
		public float Velocity { get; set; }

		/// <summary>
		/// Run time; with FixedVelocity it follows from the path length.
		/// </summary>
		public float Duration { get; set; }

		/// <summary>
		/// Progress of the run, from 0 to 1.
		/// </summary>
		public float Amount { get; set; }

		public AnimationCurve Acceleration { get; set; }
		public float WaitTime { get; set; }
		public float MovementPrepareTime { get; set; }
		public float MovementExitTime { get; set; }
		public bool Strafe { get; set; }
		public bool UpdateRotation { get; set; }
		public bool IsRunOut { get; set; }
		public bool IgnorExitDuration { get; set; }
		public bool EnableDashTrigger { get; set; }
		public MoveData.Direction Direction { get; set; }
		public OrientationType OrientationMode { get; set; }
	}
}
