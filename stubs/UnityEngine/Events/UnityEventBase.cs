// Stand-in for the engine's UnityEngine.Events.UnityEventBase: the listeners added from code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added from code are held and invoked; the engine's events also invoke
        /// listeners set up in the Inspector, which this stub never keeps.
        /// </summary>
        [NonSerialized]
        private readonly List<Delegate> _listeners = new List<Delegate>();

        internal void AddDelegate(Delegate call)
        {
            if (call != null)
            {
                _listeners.Add(call);
            }
        }

        internal void RemoveDelegate(Delegate call)
        {
            _listeners.RemoveAll(d => d.Equals(call));
        }

        internal Delegate[] Listeners()
        {
            return _listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }
    }
}
