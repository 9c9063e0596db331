/*
 * Publishes rim direction, multiplier and colour as global shader values while enabled, and turns
 * the global rim flag off when the last enabled container is disabled.
 */
using UnityEngine;


namespace GamePlay
{
    public class RimSettingsContainer : MonoBehaviour
    {
        [SerializeField]
        private Vector4 _directionAndMul;

        [SerializeField]
        private Color _color;

        /// <summary>
        /// Shared by all instances; with several enabled, the values of the one enabled most
        /// recently stay in effect.
        /// </summary>
        private static int _enabledContainersCount;

        private void OnEnable()
        {
            Shader.SetGlobalVector("_ArtRimDirAndMul", _directionAndMul);
            Shader.SetGlobalColor("_ArtRimColor", _color);
            Shader.SetGlobalFloat("_GlobalRimColorEnabled", 1f);

            _enabledContainersCount++;
        }

        private void OnDisable()
        {
            _enabledContainersCount--;
            if (_enabledContainersCount == 0)
            {
                Shader.SetGlobalVector("_ArtRimDirAndMul", Vector4.zero);
                Shader.SetGlobalFloat("_GlobalRimColorEnabled", 0f);
            }
        }
    }
}
