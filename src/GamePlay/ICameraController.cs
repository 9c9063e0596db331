/*
 * Declares an activity check and a camera update that takes a Camera and a holder Transform and
 * returns a bool.
 */
using UnityEngine;

namespace GamePlay
{
    public interface ICameraController
    {
        bool IsActive();

        bool UpdateCameraTransform(Camera camera, Transform cameraHolder);
    }
}
