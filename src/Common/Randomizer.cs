/*
 * Hands out the distinct items of a list in shuffled rounds, returning each item once per round
 * before the order is reshuffled. After a reshuffle, the new first item is kept different from the
 * item returned last, so no item comes out twice in a row.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;

namespace Common
{
    public sealed class Randomizer<T> where T : class
    {
        private readonly List<T> _innerSequence;
        private int _currentElementIndex;

        public Randomizer(IList<T> sequence)
        {
            // A null sequence leaves _innerSequence null, so GetRandom returns null on every call.
            if (sequence == null)
            {
                return;
            }

            // Duplicates are removed here, which the no-repeat check at the round boundary relies
            // on.
            _innerSequence = sequence.Distinct().Shuffle();
            _currentElementIndex = -1;
        }

        public T GetRandom()
        {
            if (_innerSequence == null)
                return null;

            int size = _innerSequence.Count;

            if (size == 0)
                return null;

            if (size == 1)
                return _innerSequence[0];

            _currentElementIndex++;

            if (_currentElementIndex >= size)
            {
                var previousIndex = size - 1;
                var previousValue = _innerSequence[previousIndex];

                _innerSequence.ShuffleInPlace();

                // With distinct items, swapping positions 0 and size-1 moves the previous item to
                // the end, so the new round cannot start with it.
                if (previousValue == _innerSequence[0])
                {
                    _innerSequence.SwapElement(0, previousIndex);
                }

                _currentElementIndex = 0;
            }

            return _innerSequence[_currentElementIndex];
        }
    }
}
