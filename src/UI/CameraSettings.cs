/*
 * Serializable snapshot of a camera's field of view, local position and local euler rotation that
 * can be copied from one camera and applied to another.
 */
using UnityEngine;

namespace UI
{
    [System.Serializable]
    public partial class CameraSettings
    {
        [Range(1, 179)]
        public float Fov;

        public CameraSettings()
        {
            Fov = 45;
            CameraPosition = new Vector3(404.75f, 209.35f, -284.7f);
            LocalRotation = new Vector3(14.016f, 180, 0);
        }

        public void GetFromCamera(Camera camera)
        {
            Fov = camera.fieldOfView;
            CameraPosition = camera.transform.localPosition;
            LocalRotation = camera.transform.localRotation.eulerAngles;
        }

        public void ApplyToCamera(Camera camera)
        {
            // Unity's bool conversion treats both null and destroyed cameras as false, so either
            // is ignored.
            if (camera == false)
                return;
        
            camera.transform.localPosition = CameraPosition;
            camera.fieldOfView = Fov;
            camera.transform.localRotation = Quaternion.Euler(LocalRotation);      
        }
    }
}
