/*
 * Singleton that tests whether a world point lies inside a widened viewport box of the camera
 * given to SetCamera. Until a camera is set, every point counts as visible.
 */
using UnityEngine;

namespace GamePlay.Cameras
{
    public class CameraCulling : Singleton<CameraCulling>
    {
        /// <summary>
        /// The box spans viewport x and y from -0.2 to 1.2, a 20% margin on each side. Because the
        /// point is cast to Vector2, its z is 0, so depth is ignored.
        /// </summary>
        private readonly Bounds _viewBounds = new Bounds(new Vector3(0.5f, 0.5f, 0.0f), new Vector3(1.4f, 1.4f, 1.0f));

        private Camera _mainCamera;

        public void SetCamera(Camera mainCamera)
        {
            _mainCamera = mainCamera;
        }

        public bool InViewBounds(Vector3 position)
        {
            if (_mainCamera == null)
                return true;

            Vector2 viewPortPoint = _mainCamera.WorldToViewportPoint(position);
            var result = _viewBounds.Contains(viewPortPoint);

            return result;
        }
    }
}
