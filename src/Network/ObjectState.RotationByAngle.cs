/*
 * Tracks which parts of an object's transform are present, using bit flags in _flag (1 for
 * position, 2 for rotation), and moves that state between peers. Diff builds a delta against a
 * reference state that keeps only the components that changed. Compute rebuilds a full transform
 * by filling absent components from a reference. Write and Read put the flag byte first and then
 * only the flagged components in compressed form, so GetSize, Write and Read must all follow the
 * same flag-driven layout.
 */
using System;
using System.Runtime.InteropServices;
using GamePlay.Sync;
using UnityEngine;

namespace Network
{
    public partial struct ObjectState
    {
        /// <summary>
        /// The result copies this transform but starts with no flags. A component is marked only
        /// when it is present here and is either missing from main or differs from it beyond
        /// tolerance.
        /// </summary>
        public ObjectState Diff(ObjectState main)
        {
            ObjectState states;
            states = new ObjectState();
            states._transformState = _transformState;
            
            if (Check(1))
            {
                if (!main.Check(1) || !Approximately(main.GetPosition(), GetPosition()))
                {
                    states.SetFlag(1);
                }
            }

            if (Check(2))
            {
                if (!main.Check(2) || !Approximately(main.GetRotation(), GetRotation()))
                {
                    states.SetFlag(2);
                }
            }
            
            return states;
        }

        /// <summary>
        /// Positions closer than 0.001 units count as unchanged, so they are not flagged in Diff.
        /// </summary>
        private bool Approximately(Vector3 left, Vector3 right)
        {
            return Vector3.Distance(left, right) < 0.001f;
        }

        /// <summary>
        /// Rotations that differ by less than one degree count as unchanged, so small turns are not
        /// resent.
        /// </summary>
        private bool Approximately(Quaternion left, Quaternion right)
        {
            return Quaternion.Angle(left, right) < 1f;
        }

        public ObjectState Compute(ObjectState main)
        {
            ComputeTransform(main);
            
            return this;
        }

        /// <summary>
        /// Each component comes from this state when its flag is set and from main otherwise.
        /// SetTransformState then sets both flags, so the result carries a full transform.
        /// </summary>
        private void ComputeTransform(ObjectState main)
        {
            if (HasTransform() || main.HasTransform())
            {
                Vector3 position = Check(1) ? GetPosition() : main.GetPosition();
                Quaternion rotation = Check(2) ? GetRotation() : main.GetRotation();

                SetTransformState(
                    new TransformState(position, rotation)
                );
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

        public TransformState? GetTransformState(float timestamp)
        {
            // Passing 3 tests both bits, so a copy stamped with the given timestamp is returned
            // when either position or rotation is flagged.
            if (Check(3))
            {
                var state = _transformState.Value;
                return new TransformState(timestamp, state.Position, state.Rotation);
            }
            
            return null;
        }
        
        public int GetSize()
        {
            return GetSize(typeof(byte)) + GetTransformSize();
        }

        public int Write(byte[] bytes, int offset)
        {
            offset = ByteArray.Write(bytes, offset, GetFlag());
            offset = WriteTransform(bytes, offset);

            return offset;
        }
        
        public int Read(byte[] bytes, int offset)
        {
            // Clearing the flags first keeps bits from an earlier read from surviving. The flag
            // byte must be read first because it decides which components follow.
            _flag = 0;
            
            offset = ByteArray.Read(bytes, offset, ref _flag);
            offset = ReadTransform(bytes, offset);

            return offset;
        }

        /// <summary>
        /// Position costs three shorts and rotation one uint. With both flags set, GetSize gives 1
        /// + 6 + 4 = 11 bytes; with only rotation set, it gives 1 + 4 = 5.
        /// </summary>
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
                    // Position is encoded relative to WorldCenter.Position, and ReadTransform
                    // decodes it against the same center.
                    offset = new CompressedVector(_transformState.Value.Position, WorldCenter.Position).Write(bytes, offset);
                }

                if (Check(2))
                {
                    offset = new CompressedQuaternion(_transformState.Value.Rotation).Write(bytes, offset);
                }
            }

            return offset;
        }
        
        private int ReadTransform(byte[] bytes, int offset)
        {
            // A component absent from the flags falls back to the origin or the identity rotation,
            // and the timestamp is set to zero.
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;
            
            if (Check(1))
            {
                CompressedVector compressedVector;
                compressedVector = new CompressedVector();
                
                offset = compressedVector.Read(bytes, offset);
                
                position = compressedVector.GetPosition(WorldCenter.Position);
            }

            if (Check(2))
            {
                CompressedQuaternion compressedQuaternion;
                compressedQuaternion = new CompressedQuaternion();
                
                offset = compressedQuaternion.Read(bytes, offset);

                rotation = compressedQuaternion.GetRotation();
            }
            
            _transformState = new TransformState(0f, position, rotation);

            return offset;
        }

        public override bool Equals(object other)
        {
            if (other is ObjectState)
            {
                var data = (ObjectState)other;

                // Equality compares only the flag bits, not the position or rotation values.
                return _flag == data._flag;
            }

            return false;
        }
        
        public override string ToString()
        {
            string output = string.Format("[Flag: {0}]", _flag);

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
        
        private int GetSize(Type type)
        {
            return Marshal.SizeOf(type);
        }
    }
}
