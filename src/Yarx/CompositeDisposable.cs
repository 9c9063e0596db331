/*
 * Collects IDisposable subscriptions so they can be ended together, and supports collection
 * initializer syntax through Add and IEnumerable. Once disposed, it stays disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Yarx
{
    /// <summary>
    /// Holds a group of disposables and disposes them together. A disposable added after Dispose
    /// is disposed at once.
    /// </summary>
    public class CompositeDisposable : IDisposable, IEnumerable<IDisposable>
    {
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private bool _disposed;

        public CompositeDisposable()
        {
        }

        public CompositeDisposable(params IDisposable[] disposables)
        {
            foreach (var disposable in disposables)
            {
                Add(disposable);
            }
        }

        public void Add(IDisposable disposable)
        {
            // Null entries are skipped, so an initializer may contain calls that return null.
            if (disposable == null)
                return;

            if (_disposed)
            {
                disposable.Dispose();
                return;
            }

            _disposables.Add(disposable);
        }

        /// <summary>
        /// Disposes everything held so far; the group stays usable.
        /// </summary>
        public void Clear()
        {
            // Copies and empties the list before disposing, so a Dispose that adds to or clears
            // this group does not disturb the loop, and no item is disposed twice.
            var disposables = _disposables.ToArray();
            _disposables.Clear();

            foreach (var disposable in disposables)
            {
                disposable.Dispose();
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // Set before Clear, so anything added while items are being disposed is disposed at
            // once instead of being kept.
            _disposed = true;
            Clear();
        }

        public IEnumerator<IDisposable> GetEnumerator()
        {
            return _disposables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
