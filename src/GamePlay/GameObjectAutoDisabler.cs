using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// Disables specified game object after given amount of time.
    /// Used for effects.
    /// </summary>
    public class GameObjectAutoDisabler : GameObjectDisabler
    {
        [SerializeField]
        float
            _delay;

        /// <summary>
        /// Starts a new timer on every enable, so pooled effects hide themselves again after reuse.
        /// </summary>
        void OnEnable()
        {
            Disable(_delay);
        }
    }
}
