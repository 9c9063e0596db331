// Stand-in for Cinemachine's CinemachineVirtualCamera: holds its follow and look-at targets; moves nothing.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform m_LookAt;

        public Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        public Transform Follow { get; set; }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            return GetComponentInChildren<T>();
        }
    }
}
