/*
 * Carries a network object's transform as a flag byte plus an optional TransformState, where bit 1
 * marks the position as present and bit 2 the rotation. Diff keeps only the parts that differ from
 * a base state. Compute merges such a delta back onto a base. Write and Read move the flag byte
 * followed by the flagged parts in compressed form. Check tests with a mask, so Check(3) holds
 * when either bit is set.
 */
using System.Runtime.InteropServices;
using GamePlay.Sync;
using UnityEngine;

namespace Network
{
    public partial struct ObjectState
    {
        private byte _flag;
        private TransformState? _transformState;

        /// <summary>
        /// Keeps this state's transform but sets a bit only for a part that this state has and that
        /// the base lacks or holds differently, so an unchanged state yields flag 0.
        /// </summary>
        public ObjectState Diff(ObjectState main)
        {
            var diff = new ObjectState();
            diff._transformState = _transformState;

            if (Check(1))
            {
                if (!main.Check(1) || !Approximately(main.GetPosition(), GetPosition()))
                {
                    diff.SetFlag(1);
                }
            }

            if (Check(2))
            {
                if (!main.Check(2) || !Approximately(main.GetRotation(), GetRotation()))
                {
                    diff.SetFlag(2);
                }
            }

            return diff;
        }

        /// <summary>
        /// Positions count as equal when they are under 0.001 units apart, so positions 0.0005
        /// apart set no bit in Diff.
        /// </summary>
        private bool Approximately(Vector3 left, Vector3 right)
        {
            return Vector3.Distance(left, right) < 0.001f;
        }

        /// <summary>
        /// Rotations count as equal when their compressed forms match, so a change lost in
        /// compression is not sent.
        /// </summary>
        private bool Approximately(Quaternion left, Quaternion right)
        {
            return CompressedQuaternion.Equals(new CompressedQuaternion(left), new CompressedQuaternion(right));
        }

        /// <summary>
        /// Changes this value in place and also returns it.
        /// </summary>
        public ObjectState Compute(ObjectState main)
        {
            ComputeTransform(main);
            return this;
        }

        private void ComputeTransform(ObjectState main)
        {
            // Skipped when neither side has a part. Otherwise the merged state gets timestamp 0,
            // zero velocity and both bits, through SetTransformState.
            if (HasTransform() || main.HasTransform())
            {
                Vector3 position = Check(1) ? GetPosition() : main.GetPosition();
                Quaternion rotation = Check(2) ? GetRotation() : main.GetRotation();
                SetTransformState(new TransformState(position, rotation));
            }
        }

        private bool HasTransform()
        {
            return Check(1) | Check(2);
        }

        private byte GetFlag()
        {
            return _flag;
        }

        private Vector3 GetPosition()
        {
            return _transformState.Value.Position;
        }

        private Quaternion GetRotation()
        {
            return _transformState.Value.Rotation;
        }

        public void SetTransformState(TransformState state)
        {
            _transformState = state;
            SetFlag(1);
            SetFlag(2);
        }

        private void SetFlag(byte flag)
        {
            _flag |= flag;
        }

        public TransformState? GetTransformState()
        {
            return _transformState;
        }

        /// <summary>
        /// With either bit set, returns a copy stamped with the given timestamp; with neither,
        /// returns null.
        /// </summary>
        public TransformState? GetTransformState(float timestamp)
        {
            if (Check(3))
            {
                var state = _transformState.Value;
                return (TransformState?)new TransformState(timestamp, state.Position, state.Rotation);
            }
            return null;
        }

        /// <summary>
        /// Counts one flag byte, plus three 2-byte shorts for a position and a 4-byte uint for a
        /// rotation, so both bits give 1 + 6 + 4 = 11 bytes.
        /// </summary>
        public int GetSize()
        {
            return GetSize(typeof(byte)) + GetTransformSize();
        }

        /// <summary>
        /// The flag byte goes first so the reader knows which parts follow; returns the offset just
        /// past the last byte written.
        /// </summary>
        public int Write(byte[] bytes, int offset)
        {
            offset = ByteArray.Write(bytes, offset, GetFlag());
            offset = WriteTransform(bytes, offset);
            return offset;
        }

        /// <summary>
        /// Reads in the same order Write uses: flag, then position, then rotation.
        /// </summary>
        public int Read(byte[] bytes, int offset)
        {
            _flag = 0;
            offset = ByteArray.Read(bytes, offset, ref _flag);
            offset = ReadTransform(bytes, offset);
            return offset;
        }

        private int GetTransformSize()
        {
            return 3 * GetSize<short>(1) + GetSize<uint>(2);
        }

        private int GetSize<T>(int flag)
        {
            return Check(flag) ? GetSize(typeof(T)) : 0;
        }

        private int WriteTransform(byte[] bytes, int offset)
        {
            if (_transformState.HasValue)
            {
                if (Check(1))
                {
                    offset = new CompressedVector(_transformState.Value.Position, WorldCenter.Position).Write(bytes,
                        offset);
                }

                if (Check(2))
                {
                    offset = new CompressedQuaternion(_transformState.Value.Rotation).Write(bytes, offset);
                }
            }
            return offset;
        }

        /// <summary>
        /// A part whose bit is clear stays at zero or identity, and the rebuilt state always has
        /// timestamp 0.
        /// </summary>
        private int ReadTransform(byte[] bytes, int offset)
        {
            var position = Vector3.zero;
            var rotation = Quaternion.identity;

            if (Check(1))
            {
                var cvec = new CompressedVector();
                offset = cvec.Read(bytes, offset);
                position = cvec.GetPosition(WorldCenter.Position);
            }

            if (Check(2))
            {
                var cquat = new CompressedQuaternion();
                offset = cquat.Read(bytes, offset);
                rotation = cquat.GetRotation();
            }

            _transformState = new TransformState(0, position, rotation);

            return offset;
        }

        /// <summary>
        /// Compares only the flag bytes, not the transform values.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other is ObjectState)
            {
                var state = (ObjectState)other;
                return _flag == state._flag;
            }
            return false;
        }

        public override string ToString()
        {
            var output = string.Format("[Flag: {0}]", _flag);
            if (_transformState.HasValue)
            {
                output += _transformState.ToString();
            }
            return output;
        }

        private bool Check(int value)
        {
            return (_flag & value) != 0;
        }

        private int GetSize(System.Type type)
        {
            return Marshal.SizeOf(type);
        }
    }
}
