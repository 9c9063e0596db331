/*
 * Copies a target transform's position onto this object in LateUpdate. It holds still while the
 * target is unset or inactive in the hierarchy.
 */
using UnityEngine;

namespace GamePlay
{
    public class ObjectFollower : MonoBehaviour
    {
        public Transform FollowingTransform;

        private void LateUpdate()
        {
            if (FollowingTransform != null && FollowingTransform.gameObject.activeInHierarchy)
            {
                transform.position = FollowingTransform.transform.position;
            }
        }
    }
}
