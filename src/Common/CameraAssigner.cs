using UnityEngine;

namespace Common
{
    /// <summary>
    /// Names the camera that the objects below it face or draw for.
    /// </summary>
    public class CameraAssigner : MonoBehaviour
    {
        [SerializeField]
        private Camera _camera;

        public Camera GetCamera()
        {
            return _camera;
        }
    }
}
