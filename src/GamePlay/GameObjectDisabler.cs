using System.Collections;
using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// Disables specified game object after given amount of time.
    /// Used for effects.
    /// </summary>
    public class GameObjectDisabler : MonoBehaviour
    {
        public void Disable(float delay)
        {
            StartCoroutine(DisableCoroutine(delay));
        }

        /// <summary>
        /// The coroutine stops if this object is disabled first, and each call starts its own
        /// timer.
        /// </summary>
        IEnumerator DisableCoroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            gameObject.SetActive(false);
        }
    }
}
