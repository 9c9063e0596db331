/*
 * Applies the serialized fog settings while enabled, and restores the fog captured at enable time
 * when disabled.
 */
using UnityEngine;

namespace UI
{
    public class FogEnabler : MonoBehaviour
    {
        [SerializeField] private FogParams _fog;
        private FogParams _prevFog;

        private void OnEnable()
        {
            _prevFog.FillFromSettings();
            _fog.Apply();
        }

        private void OnDisable()
        {
            _prevFog.Apply();
        }
    }
}
