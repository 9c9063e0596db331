/*
 * Places the object at target plus offset in LateUpdate, after targets have moved; target must be
 * set.
 */
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public class FollowTarget : MonoBehaviour
    {
        public Transform target;
        public Vector3 offset = new Vector3(0f, 7.5f, 0f);

        private void LateUpdate()
        {
            transform.position = target.position + offset;
        }
    }
}
