using System.Collections.Generic;
using GamePlay.Sync;

namespace Network
{
    /// <summary>
    /// One tick of object states of a game layer, keyed by net id. The server sends a frame as a
    /// diff against the last frame the player confirmed (MainIndex); the client rebuilds the full
    /// frame with Compute.
    /// </summary>
    public class Frame
    {
        private readonly Dictionary<uint, ObjectState> _states = new Dictionary<uint, ObjectState>();

        public short Index;
        public short MainIndex = -1;
        public float Timestamp;
        public float ServerTimestamp;

        public void Clear()
        {
            _states.Clear();
            Index = 0;
            MainIndex = -1;
            Timestamp = 0;
            ServerTimestamp = 0;
        }

        public void SetTransformState(uint id, TransformState state)
        {
            var objectState = new ObjectState();
            objectState.SetTransformState(state);
            _states[id] = objectState;
        }

        /// <summary>
        /// Writes into result what changed against main; objects main lacks go whole.
        /// </summary>
        public Frame Diff(Frame main, Frame result)
        {
            result.Clear();
            result.Index = Index;
            result.MainIndex = MainIndex;
            result.Timestamp = Timestamp;
            result.ServerTimestamp = ServerTimestamp;

            foreach (var pair in _states)
            {
                ObjectState mainState;
                result._states[pair.Key] = main._states.TryGetValue(pair.Key, out mainState)
                    ? pair.Value.Diff(mainState)
                    : pair.Value;
            }
            return result;
        }

        /// <summary>
        /// Rebuilds in result the full frame from this diff and the frame it was made against.
        /// </summary>
        public Frame Compute(Frame main, Frame result)
        {
            result.Clear();
            result.Index = Index;
            result.MainIndex = -1;
            result.Timestamp = Timestamp;
            result.ServerTimestamp = ServerTimestamp;

            foreach (var pair in _states)
            {
                var state = pair.Value;
                ObjectState mainState;
                if (main._states.TryGetValue(pair.Key, out mainState))
                {
                    state = state.Compute(mainState);
                }
                result._states[pair.Key] = state;
            }
            return result;
        }

        /// <summary>
        /// Hands every transform of the frame to the client views.
        /// </summary>
        public void Apply(float timestamp)
        {
            foreach (var pair in _states)
            {
                var state = pair.Value.GetTransformState(timestamp);
                if (state.HasValue)
                {
                    CommandsStreams.Main.OnNext(StateManager.EVENT_SEND_TRANSFROM, pair.Key, state.Value);
                }
            }
        }

        /// <summary>
        /// Moves the server objects to where they stood at timestamp, between this frame and
        /// after, and lists the ids it moved.
        /// </summary>
        public void Rewind(Frame after, List<uint> networkIds, float timestamp)
        {
            var duration = after.Timestamp - Timestamp;
            var t = duration > 0 ? (timestamp - Timestamp) / duration : 0f;

            foreach (var pair in _states)
            {
                var before = pair.Value.GetTransformState();
                if (!before.HasValue)
                {
                    continue;
                }

                var state = before.Value;
                ObjectState afterState;
                if (after._states.TryGetValue(pair.Key, out afterState) && afterState.GetTransformState().HasValue)
                {
                    state = TransformState.Lerp(state, afterState.GetTransformState().Value, t);
                }

                networkIds.Add(pair.Key);
                CommandsStreams.Server.OnNext(StateManager.EVENT_REWIND_TRANSFROM, pair.Key, state);
            }
        }

        public int CalculateBufferSize()
        {
            var size = sizeof(short) * 2 + ByteArray.GetPackedSize((uint)_states.Count);
            foreach (var pair in _states)
            {
                size += ByteArray.GetPackedSize(pair.Key) + pair.Value.GetSize();
            }
            return size;
        }

        /// <summary>
        /// Writes the frame from the start of bytes, growing it when it is too small; size
        /// receives the byte count written.
        /// </summary>
        public void ToBytes(ref byte[] bytes, ref int size)
        {
            var needed = CalculateBufferSize();
            if (bytes.Length < needed)
            {
                System.Array.Resize(ref bytes, needed);
            }

            var offset = 0;
            offset = ByteArray.Write(bytes, offset, Index);
            offset = ByteArray.Write(bytes, offset, MainIndex);
            offset = ByteArray.WritePacked(bytes, offset, (uint)_states.Count);
            foreach (var pair in _states)
            {
                offset = ByteArray.WritePacked(bytes, offset, pair.Key);
                offset = pair.Value.Write(bytes, offset);
            }
            size = offset;
        }

        public void FromBytes(byte[] bytes)
        {
            _states.Clear();

            var offset = 0;
            offset = ByteArray.Read(bytes, offset, ref Index);
            offset = ByteArray.Read(bytes, offset, ref MainIndex);
            uint count = 0;
            offset = ByteArray.ReadPacked(bytes, offset, ref count);
            for (var i = 0; i < count; ++i)
            {
                uint id = 0;
                offset = ByteArray.ReadPacked(bytes, offset, ref id);
                var state = new ObjectState();
                offset = state.Read(bytes, offset);
                _states[id] = state;
            }
        }
    }
}
