/*
 * Adds _directionalLightRotation, a Vector3 serialized so it can be set in the editor.
 */
using UnityEngine;

namespace UI
{
    public partial class GraphicsSettingsCustomizer
    {
        [SerializeField] private Vector3 _directionalLightRotation;
    }
}
