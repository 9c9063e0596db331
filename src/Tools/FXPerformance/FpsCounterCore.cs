/*
 * Counts frames over each second of unscaled time and pushes each count into a fixed ring buffer
 * of 100 entries, newest first. The nested Stack keeps its values in an array whose head index
 * moves backward on every push, so logical index 0 is always the latest value. OnPush listeners
 * receive each value as it lands. MinMax scans the raw array and reports internal indices, which
 * callers map through ToInternalIndex.
 */
using System;
using ServerSide;
using ServerSide.Time;
using UnityEngine;

namespace Tools.FXPerformance
{
    public class FpsCounterCore : MonoBehaviour
    {
        public class Stack
        {
            readonly int[] _values;
            int _headIdx;

            public event Action<int> OnPush;

            public Stack(int capacity)
            {
                Capacity = capacity;
                // The head starts at Capacity, which wraps to slot 0 on reads, so an unfilled
                // buffer reads all zeros; the first Push moves the head to Capacity - 1.
                _headIdx = Capacity;
                _values = new int[capacity];
            }

            public int Capacity { get; private set; }

            public int this[int index]
            {
                get
                {
                    var internalIndex = ToInternalIndex(index);
                    return _values[internalIndex];
                }
            }

            public int ToInternalIndex(int index)
            {
                // Example with capacity 100 and head 97: logical 0 maps to 97 and logical 3 maps
                // to 0, so older entries sit at higher logical indices.
                return (index + _headIdx) % Capacity;
            }

            public void Push(int value)
            {
                _headIdx--;
                if (_headIdx < 0)
                {
                    _headIdx = Capacity - 1;
                }
                _values[_headIdx] = value;
                if (OnPush != null)
                {
                    OnPush(value);
                }
            }

            public int Peek()
            {
                return _values[_headIdx % Capacity];
            }

            public void MinMax(out int minValue, out int minIdx, out int maxValue, out int maxIdx)
            {
                // Zeros count as empty slots and are skipped for the minimum. If every slot is 0,
                // the minimum stays Int32.MaxValue, the maximum stays 0, and both indices stay at
                // Capacity - 1.
                minValue = Int32.MaxValue;
                minIdx = Capacity - 1;
                maxValue = 0;
                maxIdx = Capacity - 1;
                // Scanning from the top down with strict comparisons keeps the highest internal
                // index when values tie.
                for (var i = Capacity - 1; i >= 0; i--)
                {
                    var value = _values[i];
                    if (value < minValue && value > 0)
                    {
                        minIdx = i;
                        minValue = value;
                    }
                    if (value > maxValue)
                    {
                        maxIdx = i;
                        maxValue = value;
                    }
                }
            }

            public void Clear()
            {
                // Only the values are zeroed; the head stays where it is.
                for (var i = 0; i < Capacity; i++)
                {
                    _values[i] = 0;
                }
            }
        }

        private float _deltaTime;
        private Int32 _frames;
        private readonly Stack _framerates = new Stack(100);

	    public Stack Framerates { get { return _framerates; } }

        void Update()
        {
            _deltaTime += UnityEngine.Time.unscaledDeltaTime;
            // Frames are counted until more than a second has built up, and the frame that crosses
            // the mark is not counted. Subtracting one second, rather than zeroing, carries the
            // leftover time into the next window.
            if (_deltaTime <= 1.0f)
            {
                _frames++;
                return;
            }

            _framerates.Push(_frames);
            _frames = 0;
            _deltaTime--;
        }
    }
}
