/*
 * Restores a cached local position and scale onto this object's transform when asked, and exposes
 * an auto-scale flag set in the inspector.
 */
using UnityEngine;

namespace UI.Screens.PsiCapsule
{
    public partial class HolographicModelPositionHolder : MonoBehaviour
    {
        [SerializeField]
        private bool _useAutoScale;

        public bool UseAutoScale
        {
            get{ return _useAutoScale; } 
        }

        public string PrefabPath { private get; set; }

        public HolographicModelPositionHolder()
        {
            // The scale cache starts at Vector3.one, so ApplyScale before any caching leaves a
            // normal size.
            _cachedLocalScale = Vector3.one;
        }

        public void ApplyPosition()
        {
            transform.localPosition = _cachedLocalPosition;
        }

        public void ApplyScale()
        {
            transform.localScale = _cachedLocalScale;
        }
    }
}
