/*
 * Holds a network object's state as a flag byte plus an optional position and rotation, with bit 1
 * marking position and bit 2 marking rotation. Diff builds a delta that flags only the parts that
 * changed against a reference state, and Compute fills the parts a delta lacks from a reference
 * state. Write and Read move the flag byte and then the flagged compressed parts through a byte
 * array, so both must keep the same order: flag, then position, then rotation.
 */
using GamePlay.Sync;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Network
{
	public partial struct ObjectState
	{
		/// <summary>
		/// Starts from a zero flag but keeps this state's transform. A part is flagged when this
		/// state has it and either main lacks it or the two values differ beyond the tolerances
		/// below. main's value is read only when main has that flag.
		/// </summary>
		public ObjectState Diff(ObjectState main)
		{
			ObjectState result = new ObjectState();
			result._transformState = this._transformState;
			if (this.Check(1))
			{
				if (!main.Check(1) || !this.Approximately(main.GetPosition(), this.GetPosition()))
				{
					result.SetFlag(1);
				}
			}
			if (this.Check(2))
			{
				if (!main.Check(2) || !this.Approximately(main.GetRotation(), this.GetRotation()))
				{
					result.SetFlag(2);
				}
			}
			return result;
		}

		private bool Approximately(Vector3 left, Vector3 right)
		{
			return Vector3.Distance(left, right) < 0.001f;
		}

		/// <summary>
		/// Rotations less than 1 degree apart count as unchanged, so a turn of 0.5 degrees sets no
		/// rotation flag.
		/// </summary>
		private bool Approximately(Quaternion left, Quaternion right)
		{
			return Quaternion.Angle(left, right) < 1f;
		}

		public ObjectState Compute(ObjectState main)
		{
			this.ComputeTransform(main);
			return this;
		}

		/// <summary>
		/// Takes each part from this state when it is flagged, otherwise from main, and then sets
		/// both flags. A delta that holds only a position thus gains main's rotation. Whichever
		/// state a part is read from must hold a transform state, because the getters use Value.
		/// </summary>
		private void ComputeTransform(ObjectState main)
		{
			if (this.HasTransform() || main.HasTransform())
			{
				Vector3 position = (!this.Check(1)) ? main.GetPosition() : this.GetPosition();
				Quaternion rotation = (!this.Check(2)) ? main.GetRotation() : this.GetRotation();
				this.SetTransformState(new TransformState(position, rotation));
			}
		}

		private bool HasTransform()
		{
			return this.Check(1) | this.Check(2);
		}

		private byte GetFlag()
		{
			return this._flag;
		}

		private Vector3 GetPosition()
		{
			return this._transformState.Value.Position;
		}

		private Quaternion GetRotation()
		{
			return this._transformState.Value.Rotation;
		}

		public void SetTransformState(TransformState state)
		{
			this._transformState = state;
			this.SetFlag(1);
			this.SetFlag(2);
		}

		private void SetFlag(byte flag)
		{
			this._flag |= flag;
		}

		public TransformState? GetTransformState()
		{
			return this._transformState;
		}

		/// <summary>
		/// Check(3) is true when either bit is set, and the stored position and rotation are copied
		/// under the given timestamp.
		/// </summary>
		public TransformState? GetTransformState(float timestamp)
		{
			if (this.Check(3))
			{
				TransformState value = this._transformState.Value;
				return new TransformState?(new TransformState(timestamp, value.Position, value.Rotation));
			}
			return null;
		}

		public int GetSize()
		{
			return this.GetSize(typeof(byte)) + this.GetTransformSize();
		}

		public int Write(byte[] bytes, int offset)
		{
			offset = ByteArray.Write(bytes, offset, this.GetFlag());
			offset = this.WriteTransform(bytes, offset);
			return offset;
		}

		public int Read(byte[] bytes, int offset)
		{
			this._flag = 0;
			offset = ByteArray.Read(bytes, offset, ref this._flag);
			offset = this.ReadTransform(bytes, offset);
			return offset;
		}

		/// <summary>
		/// Counts three shorts for a flagged position and one uint for a flagged rotation. With
		/// both flags set, GetSize gives 1 + 6 + 4 = 11 bytes.
		/// </summary>
		private int GetTransformSize()
		{
			return 3 * this.GetSize<short>(1) + this.GetSize<uint>(2);
		}

		private int GetSize<T>(int flag)
		{
			return (!this.Check(flag)) ? 0 : this.GetSize(typeof(T));
		}

		private int WriteTransform(byte[] bytes, int offset)
		{
			if (this._transformState.HasValue)
			{
				if (this.Check(1))
				{
					CompressedVector compressedVector = new CompressedVector(this._transformState.Value.Position, WorldCenter.Position);
					offset = compressedVector.Write(bytes, offset);
				}
				if (this.Check(2))
				{
					CompressedQuaternion compressedQuaternion = new CompressedQuaternion(this._transformState.Value.Rotation);
					offset = compressedQuaternion.Write(bytes, offset);
				}
			}
			return offset;
		}

		/// <summary>
		/// A part absent from the flag stays at zero or identity, and the timestamp is 0.
		/// GetTransformState(timestamp) is needed to attach a time.
		/// </summary>
		private int ReadTransform(byte[] bytes, int offset)
		{
			Vector3 position = Vector3.zero;
			Quaternion rotation = Quaternion.identity;
			if (this.Check(1))
			{
				CompressedVector compressedVector = new CompressedVector();
				offset = compressedVector.Read(bytes, offset);
				position = compressedVector.GetPosition(WorldCenter.Position);
			}
			if (this.Check(2))
			{
				CompressedQuaternion compressedQuaternion = new CompressedQuaternion();
				offset = compressedQuaternion.Read(bytes, offset);
				rotation = compressedQuaternion.GetRotation();
			}
			this._transformState = new TransformState?(new TransformState(0f, position, rotation));
			return offset;
		}

		/// <summary>
		/// Only the flag byte is compared, so two states with the same flags but different
		/// transforms are equal.
		/// </summary>
		public override bool Equals(object other)
		{
			if (other is ObjectState)
			{
				ObjectState objectState = (ObjectState)other;
				return this._flag == objectState._flag;
			}
			return false;
		}

		public override string ToString()
		{
			string text = string.Format("[Flag: {0}]", this._flag);
			if (this._transformState != null)
			{
				text += this._transformState.ToString();
			}
			return text;
		}

		private bool Check(int value)
		{
			return (this._flag & value) != 0;
		}

		private int GetSize(Type type)
		{
			return Marshal.SizeOf(type);
		}
	}
}
