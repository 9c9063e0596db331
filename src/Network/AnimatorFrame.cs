using System.Collections.Generic;
using GamePlay.Sync;

namespace Network
{
    /// <summary>
    /// Animator parameter changes of one tick, grouped by the net id of their unit.
    /// </summary>
    public class AnimatorFrame
    {
        private readonly Dictionary<uint, List<AnimatorState>> _states = new Dictionary<uint, List<AnimatorState>>();
        private int _size;

        public float Timestamp;

        /// <summary>
        /// Number of parameter states held.
        /// </summary>
        public int Size
        {
            get { return _size; }
        }

        public void Add(uint id, AnimatorState state)
        {
            List<AnimatorState> states;
            if (!_states.TryGetValue(id, out states))
            {
                states = new List<AnimatorState>();
                _states.Add(id, states);
            }
            states.Add(state);
            _size++;
        }

        public void Clear()
        {
            _states.Clear();
            _size = 0;
        }

        /// <summary>
        /// Hands every state to the unit views.
        /// </summary>
        public void Apply()
        {
            foreach (var pair in _states)
            {
                foreach (var state in pair.Value)
                {
                    CommandsStreams.Main.OnNext(StateManager.EVENT_SEND_ANIMATOR, pair.Key, state);
                }
            }
        }

        public int CalculateBufferSize()
        {
            var size = ByteArray.GetPackedSize((uint)_states.Count);
            foreach (var pair in _states)
            {
                size += ByteArray.GetPackedSize(pair.Key);
                foreach (var state in pair.Value)
                {
                    size += state.GetSize();
                }
            }
            return size;
        }

        /// <summary>
        /// Writes the states from the start of bytes, growing it when it is too small; size
        /// receives the byte count written. Each unit's states end with the one written by
        /// WriteEnd.
        /// </summary>
        public void ToBytes(ref byte[] bytes, ref int size)
        {
            var needed = CalculateBufferSize();
            if (bytes.Length < needed)
            {
                System.Array.Resize(ref bytes, needed);
            }

            var offset = ByteArray.WritePacked(bytes, 0, (uint)_states.Count);
            foreach (var pair in _states)
            {
                offset = ByteArray.WritePacked(bytes, offset, pair.Key);
                var states = pair.Value;
                for (var i = 0; i < states.Count; ++i)
                {
                    var state = states[i];
                    offset = i < states.Count - 1 ? state.Write(bytes, offset) : state.WriteEnd(bytes, offset);
                }
            }
            size = offset;
        }

        public void FromBytes(byte[] bytes)
        {
            Clear();

            uint count = 0;
            var offset = ByteArray.ReadPacked(bytes, 0, ref count);
            for (var i = 0; i < count; ++i)
            {
                uint id = 0;
                offset = ByteArray.ReadPacked(bytes, offset, ref id);
                AnimatorState state;
                do
                {
                    state = new AnimatorState();
                    offset = state.Read(bytes, offset);
                    Add(id, state);
                }
                while (state.HasNextValue());
            }
        }
    }
}
