/*
 * Keeps a list of registered items for subclasses. Registering ignores duplicates, unregistering
 * ignores unknown items, and UnregisterAll empties the list.
 */
using System.Collections.Generic;

namespace UI.Screens.KnowledgeDatabase
{
    public abstract class ItemsMediator<T>
    {
        protected readonly List<T> _items = new List<T>();

        public void Register(T item)
        {
            if (!_items.Contains(item))
            {
                _items.Add(item);
            }
        }

        public void Unregister(T item)
        {
            if (_items.Contains(item))
            {
                _items.Remove(item);
            }
        }

        public void Unregister(System.Collections.IEnumerable items)
        {
            // The foreach casts each element to T, so an element of another type throws
            // InvalidCastException.
            foreach (T item in items)
            {
                Unregister(item);
            }
        }

        public void UnregisterAll()
        {
            _items.Clear();
        }
    }
}
