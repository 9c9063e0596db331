/*
 * Base class whose constructor registers every instance with TimersDispatcher, which assigns its
 * CoroutinesRunner.
 */
using UnityEngine;

namespace Common.Timer
{
    public abstract class Dispatchable : IDispatchable
    {
        protected Dispatchable()
        {
            TimersDispatcher.RegisterDispatchableTimer(this);
        }

        public MonoBehaviour CoroutinesRunner { protected get; set; }
    }
}
