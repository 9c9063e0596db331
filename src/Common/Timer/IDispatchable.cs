/*
 * Declares a write-only MonoBehaviour property for whatever object will run coroutines.
 */
using UnityEngine;

namespace Common.Timer
{
    public interface IDispatchable
    {
        MonoBehaviour CoroutinesRunner { set; }
    }
}
