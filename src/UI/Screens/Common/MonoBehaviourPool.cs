/*
 * Reuses instances of a prefab component instead of destroying them. Take hands out an active
 * instance, while Release and ReleaseAll hide instances and move them back to a free stack. Every
 * instance is created under one parent, and the pool never destroys any of them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace UI.Screens.Common
{
    /// <summary>
    /// Pool of prefab copies under one parent. Take activates a free copy (or makes a new one),
    /// Release deactivates it; UsedItems lists the taken copies in taking order.
    /// </summary>
    public class MonoBehaviourPool<T> where T : Component
    {
        private readonly T _prefab;
        private readonly Transform _parent;
        private readonly List<T> _usedItems = new List<T>();
        /// <summary>
        /// Last in, first out, so the most recently released copy is the next one taken.
        /// </summary>
        private readonly Stack<T> _freeItems = new Stack<T>();

        public MonoBehaviourPool(T prefab, Transform parent, int initialSize = 0)
        {
            _prefab = prefab;
            _parent = parent;
            for (int i = 0; i < initialSize; i++)
            {
                _freeItems.Push(Create());
            }
        }

        public ReadOnlyCollection<T> UsedItems
        {
            get { return _usedItems.AsReadOnly(); }
        }

        public T Take()
        {
            T item = _freeItems.Count > 0 ? _freeItems.Pop() : Create();
            item.gameObject.SetActive(true);
            // Moves the item to the end of the parent's children, so the active children keep the
            // same order as UsedItems.
            item.transform.SetAsLastSibling();
            _usedItems.Add(item);
            return item;
        }

        public void Release(T item)
        {
            // An item that was not taken from this pool, or that is released twice, is ignored.
            if (_usedItems.Remove(item))
            {
                item.gameObject.SetActive(false);
                _freeItems.Push(item);
            }
        }

        public void Release(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Release(item);
            }
        }

        public void ReleaseAll()
        {
            // Iterates first and clears afterwards, since removing items from the list inside the
            // loop would throw.
            foreach (T item in _usedItems)
            {
                item.gameObject.SetActive(false);
                _freeItems.Push(item);
            }
            _usedItems.Clear();
        }

        private T Create()
        {
            // Passing false keeps the prefab's local transform values under the parent instead of
            // preserving its world position.
            T item = Object.Instantiate(_prefab, _parent, false);
            item.gameObject.SetActive(false);
            return item;
        }
    }
}
