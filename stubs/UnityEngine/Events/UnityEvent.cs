// Stand-in for the engine's UnityEngine.Events.UnityEvent (without arguments).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveDelegate(call);
        }

        public void Invoke()
        {
            foreach (Delegate listener in Listeners())
            {
                ((UnityAction)listener)();
            }
        }
    }
}
