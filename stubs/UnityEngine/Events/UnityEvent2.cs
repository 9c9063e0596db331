// Stand-in for the engine's UnityEngine.Events.UnityEvent<T0, T1> (with 2 arguments).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate listener in Listeners())
            {
                ((UnityAction<T0, T1>)listener)(arg0, arg1);
            }
        }
    }
}
