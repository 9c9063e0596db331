/*
 * Adds serialized cached local position and scale values to the partial class.
 */
using UnityEngine;

namespace UI.Screens.PsiCapsule
{
    public partial class HolographicModelPositionHolder
    {
        [SerializeField] private Vector3 _cachedLocalPosition;
        [SerializeField] private Vector3 _cachedLocalScale;
    }
}
