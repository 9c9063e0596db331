/*
 * Moves a camera to a point over a curve's duration while turning it to face the point. IsMoving
 * stays true until the move ends, and PveDefeatGameOverController holds back a new zoom while it
 * is set.
 */
using System.Collections;
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay.GameOver
{
    public class MoveCameraToPoint : MonoBehaviour
    {
        [SerializeField] 
        private Camera _camera;
        private GameOverCameraManager _cameraManager;
        
        [SerializeField]
        private AnimationCurve _zoomCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(5, 1));
        
        [SerializeField] 
        private float _rotationCameraTime = 0.5f;

        public bool IsMoving { get; set; }

        public void StartMove(Vector3 destination)
        {
            StartCoroutine(StartMove(_camera, destination, _zoomCurve));
        }

        private IEnumerator StartMove(Camera camera, Vector3 destination, AnimationCurve zoomCurve)
        {
            IsMoving = true;
            var startRotation = camera.transform.rotation;
            var startPosition = camera.transform.position;
            // The target rotation comes from looking at the destination and then restoring the
            // start rotation, so the turn can be blended.
            camera.transform.LookAt(destination);
            var finalRotation = camera.transform.rotation;
            camera.transform.rotation = startRotation;
            var currentTime = 0.0f;
            var duration = zoomCurve.GetDuration();
            while (currentTime < duration)
            {
                yield return null;
                // Time advances by the server game-time delta, not Unity's frame time.
                currentTime += ServerSide.Time.GameTime.DeltaTime;
                var progress = zoomCurve.Evaluate(currentTime);
                camera.transform.position = Vector3.Lerp(startPosition, destination, progress);
                // Turning ends after _rotationCameraTime: with 0.5 s, after a quarter second the
                // camera is halfway turned, while its position follows the curve's value.
                var rotationProgress = Mathf.Clamp01(currentTime / _rotationCameraTime);
                camera.transform.rotation = Quaternion.Slerp(startRotation, finalRotation, rotationProgress);
            }
            IsMoving = false;
        }
        
    }
}
