using System.Collections.Generic;

namespace Network.AI
{
    /// <summary>
    /// Keeps released objects for reuse, so the AI does not allocate them every frame.
    /// </summary>
    public class ObjectPool<T> where T : class, new()
    {
        private readonly Stack<T> _free;

        public ObjectPool(int capacity)
        {
            _free = new Stack<T>(capacity);
        }

        public T Get()
        {
            return _free.Count > 0 ? _free.Pop() : new T();
        }

        public void Release(T item)
        {
            _free.Push(item);
        }
    }
}
