// Stand-in for the engine's UnityEngine.Events.UnityEvent<T0> (with 1 argument).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in Listeners())
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }
}
