/*
 * Hides a body part by shrinking its bone and attaches a pooled effect at a chosen parent; Restore
 * sets the bone back to unit scale and lets the effect go. IsDetached stops a second Detach, and
 * with no bone set Restore only clears the flag while Detach does nothing.
 */
using UnityEngine;

namespace GamePlay
{
    [RequireComponent(typeof(Exploder))]
    public class BodyPartDetacher : MonoBehaviour
    {
        [SerializeField] private GameObject _shrinkBone;
        [SerializeField] private Transform _fxParent;
        [SerializeField] private GameObject _fxPrefab;
        private GameObject _fxInstance;

        public GameObject ShrinkBone { get { return _shrinkBone; } }
        public bool IsDetached { get; private set; }

        public void Restore()
        {
            IsDetached = false;
            if (_shrinkBone == null)
            {
                return;
            }
            _shrinkBone.transform.localScale = Vector3.one;

            ResetFx();
        }

        public void Detach()
        {
            if (_shrinkBone == null || IsDetached)
            {
                return;
            }

            IsDetached = true;
            // Scaling to 0.001 rather than removing the bone also shrinks everything parented
            // under it.
            _shrinkBone.transform.localScale = Vector3.one * 0.001f;

            if (_fxParent != null && _fxPrefab != null)
            {
                // A previous effect is dropped first, so at most one is held.
                ResetFx();

                _fxInstance = Singleton<SharedPool>.Instance.Get(_fxPrefab);
                _fxInstance.transform.SetParent(_fxParent);
                _fxInstance.transform.localPosition = Vector3.zero;
                _fxInstance.transform.localRotation = Quaternion.identity;
            }
        }

        private void ResetFx()
        {
            if (_fxInstance == null)
            {
                return;
            }
            _fxInstance.SetActive(false);
            _fxInstance.transform.SetParent(null);
            _fxInstance = null;
        }
    }
}
