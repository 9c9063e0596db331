// Stand-in for the engine's UnityEngine.Events.UnityEvent<T0, T1, T2> (with 3 arguments).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate listener in Listeners())
            {
                ((UnityAction<T0, T1, T2>)listener)(arg0, arg1, arg2);
            }
        }
    }
}
