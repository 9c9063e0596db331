/*
 * Wraps a List<T> and, after each change, sends a command with the affected items through one
 * UnitySubject that all subscribers share. Every mutator changes _items first and notifies
 * afterwards, so a subscriber that reads the list during its callback sees the new contents.
 * Read-only members go straight to _items and send nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Yarx.Subjects
{
    /// <summary>
    /// A list that tells its subscribers what changed: a new subscriber first gets NewList with the
    /// whole contents, then Add/AddRange with the added items, Remove/Clear with the removed ones
    /// and NewList again after Sort.
    /// </summary>
    public class ReactiveList<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> _items = new List<T>();
        private readonly UnitySubject<KeyValuePair<ReactiveListCommand, T[]>> _subject =
            new UnitySubject<KeyValuePair<ReactiveListCommand, T[]>>();

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
            set
            {
                _items[index] = value;
                // Only the new value is sent; the item it replaced and its index are not reported.
                Notify(ReactiveListCommand.NewElements, new[] { value });
            }
        }

        public IDisposable Subscribe(Action<ReactiveListCommand, T[]> observer)
        {
            var subscription = _subject.Subscribe(pair => observer(pair.Key, pair.Value));
            // The NewList snapshot goes only to this new observer, and as a copy, so later changes
            // do not alter the array it received.
            observer(ReactiveListCommand.NewList, _items.ToArray());
            return subscription;
        }

        public void Add(T item)
        {
            _items.Add(item);
            Notify(ReactiveListCommand.Add, new[] { item });
        }

        public void AddRange(IEnumerable<T> items)
        {
            // Copying into an array first means items is enumerated only once, and the same array
            // is both added and sent.
            var added = new List<T>(items).ToArray();
            _items.AddRange(added);
            Notify(ReactiveListCommand.AddRange, added);
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            // Insert reports Add, just as Add does, so subscribers cannot learn the position from
            // the command.
            Notify(ReactiveListCommand.Add, new[] { item });
        }

        public bool Remove(T item)
        {
            // List.Remove takes only the first equal item; when nothing matches, no command is
            // sent.
            if (!_items.Remove(item))
                return false;

            Notify(ReactiveListCommand.Remove, new[] { item });
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            Notify(ReactiveListCommand.Remove, new[] { item });
        }

        /// <summary>
        /// True when anything was removed.
        /// </summary>
        public bool RemoveAll(Predicate<T> match)
        {
            // FindAll runs before RemoveAll so the command can carry the removed items; as a
            // result the predicate is called twice for each item.
            var removed = _items.FindAll(match).ToArray();
            if (removed.Length == 0)
                return false;

            _items.RemoveAll(match);
            Notify(ReactiveListCommand.Remove, removed);
            return true;
        }

        public void Clear()
        {
            var removed = _items.ToArray();
            _items.Clear();
            // Unlike RemoveAll, Clear notifies even when the list is already empty, sending an
            // empty array.
            Notify(ReactiveListCommand.Clear, removed);
        }

        public void Sort()
        {
            // Sort uses the default comparer, which throws InvalidOperationException when T has
            // none. On success, subscribers receive the whole sorted list as NewList.
            _items.Sort();
            Notify(ReactiveListCommand.NewList, _items.ToArray());
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        public T Find(Predicate<T> match)
        {
            return _items.Find(match);
        }

        public List<T> FindAll(Predicate<T> match)
        {
            return _items.FindAll(match);
        }

        public T[] ToArray()
        {
            return _items.ToArray();
        }

        public List<T> ToList()
        {
            return new List<T>(_items);
        }

        /// <summary>
        /// Drops every subscriber; the items stay.
        /// </summary>
        public void Dispose()
        {
            _subject.Dispose();
        }

        /// <summary>
        /// Returning the struct enumerator lets foreach run without boxing; like any List
        /// enumerator, it throws if the list changes during the loop.
        /// </summary>
        public List<T>.Enumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        private void Notify(ReactiveListCommand command, T[] items)
        {
            _subject.OnNext(new KeyValuePair<ReactiveListCommand, T[]>(command, items));
        }
    }
}
