/*
 * Base for detectors that skip the first _enablesIgnoreCounter enables and call
 * OnNotIgnorableEnable on every later one.
 */
using UnityEngine;

namespace GamePlay.Audio
{
    public abstract class IgnoreEnableByCounterMonoBehaviour : MonoBehaviour
    {
        [SerializeField]
        private int _enablesIgnoreCounter = 1;

        private void OnEnable()
        {
            // With the default of 1, the first enable drops the counter to 0 and returns; the
            // second fires.
            if (_enablesIgnoreCounter-- > 0)
            {
                return;
            }
            OnNotIgnorableEnable();
        }
        protected abstract void OnNotIgnorableEnable();
    }
}
