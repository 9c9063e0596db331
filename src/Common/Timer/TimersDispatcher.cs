/*
 * Creates, on first use of the class, one component on a GameObject kept across scene loads, and
 * assigns it as the coroutine runner of every timer passed to RegisterDispatchableTimer.
 */
using UnityEngine;

namespace Common.Timer
{
    public class TimersDispatcher : MonoBehaviour
    {
        private static readonly TimersDispatcher _dispatcherCore;

        static TimersDispatcher()
        {
            var holderGameObject = new GameObject("TimersDispatcher");
            DontDestroyOnLoad(holderGameObject);
            _dispatcherCore = holderGameObject.AddComponent<TimersDispatcher>();
        }

        
        public static void RegisterDispatchableTimer(IDispatchable timer)
        {
            timer.CoroutinesRunner = _dispatcherCore;
        }
    }
}
